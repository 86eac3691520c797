/*
 * Holds one civilian's saved record, the stats for their level and their icon sprite. LevelUp
 * raises the saved level, capped at CiviliansManager's maximum. KillInPool removes the record from
 * the manager's pool and saves the pool straight away.
 */
using System;
using UnityEngine;

public class CivilianIdentity : MonoBehaviour {

	public SaveData m_saveData;
	
	public LevelStats m_levelStats;

	public SpriteRoot m_IconSprite;

	[Serializable]
    public class LevelStats
    {
		public float m_health;
        public int	 m_zollarsValue;
    };

	public class SaveData
	{
		public int m_level;   
// indicates whether this civ is one of 'my' facebook friends or just one that I picked at random from the civ pool
		public bool m_bRealFriend;
        public long m_fbOrFakeId;
	};
	
    private void OnDestroy()
    {
        m_saveData = null;
        m_levelStats = null;
        m_IconSprite = null;
    }
    
    // Use this for initialization
	void Start () {
	}	

	public void LevelUp()
	{
		// Calls at or above MaxCivilianLevel do nothing. m_levelStats is not changed here in
		// either case.
		if(m_saveData.m_level >= Singleton<CiviliansManager>.Instance.MaxCivilianLevel)
			return;
		
		m_saveData.m_level++;
	}

	public void KillInPool()
	{
		Singleton<CiviliansManager>.Instance.RemoveFromPool( m_saveData );
		Singleton<CiviliansManager>.Instance.Save();
	}

}
