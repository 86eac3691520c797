/*
 * Keeps the names of the units chosen for a level in a singleton that survives scene loads and
 * resolves them through InfectedObjectCatalogue when asked. Names rather than object references
 * are stored, so a selection can be rebuilt as prefabs or as catalogue info.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level_UnitSelection : MonoBehaviour {
	static Level_UnitSelection ms_instance;
	public string[] m_unitNames;
	
	public static Level_UnitSelection Instance { get { return ms_instance; } }

	public bool HasUnitsSelected { get { return m_unitNames != null && m_unitNames.Length > 0; } }

	/// <summary>
	/// The instance is recorded at once, and Start records it again and marks its object to survive
	/// scene loads.
	/// </summary>
	public static void CreateInstance() {
		if( ms_instance == null ) {
			GameObject goInstance = new GameObject("__Level_UnitSelection");
			ms_instance = goInstance.AddComponent<Level_UnitSelection>();
		}
	}

	void Start() {
		ms_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void SetUnits(HumanBase[] units) {
		m_unitNames = new string[units.Length];
		for( int i=0; i<units.Length; i++ ) {
			// Null or unnamed entries become empty strings, so positions match the input array.
			if( units[i] != null && units[i].name != string.Empty )
				m_unitNames[i] = units[i].name;
			else
				m_unitNames[i] = string.Empty;
		}
	}

	public void SetUnits(GameObject[] units) {
		m_unitNames = new string[units.Length];
		for( int i=0; i<units.Length; i++ ) {
			if( units[i] != null && units[i].name != string.Empty )
				m_unitNames[i] = units[i].name;
			else
				m_unitNames[i] = string.Empty;
		}
	}

	public void ClearUnits() {
		m_unitNames = null;
	}

	/// <summary>
	/// Names whose prefab lookup returns null are dropped, so the result can be shorter than
	/// m_unitNames.
	/// </summary>
	public GameObject[] GetUnitList() {
		List<GameObject> units = new List<GameObject>();
		if( m_unitNames != null )
		foreach( string unitName in m_unitNames ) {
			GameObject unit = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(unitName);
			if( unit != null )
				units.Add(unit);
		}
		return units.ToArray();
	}
	
	public InfectedObjectCatalogue.ObjectInfoBase[] GetUnitInfoList() {
		List<InfectedObjectCatalogue.ObjectInfoBase> outList = new List<InfectedObjectCatalogue.ObjectInfoBase>();
		if( m_unitNames != null ) {
			foreach( string unitName in m_unitNames ) {
				// Every entry is added, even a null one, so positions match m_unitNames.
				InfectedObjectCatalogue.ObjectInfoBase info = SingletonResource<InfectedObjectCatalogue>.Instance.GetInfo(unitName);
				outList.Add(info);
			}
		}
		return outList.ToArray();
	}

	/// <summary>
	/// Picks up to six items: available units first, in catalogue order, then available attacks for
	/// the remaining slots. With four units available, at most two attacks are added.
	/// </summary>
	public void SelectRandomUnits() {
		int max = 6;
		List<GameObject> selected = new List<GameObject>();
		foreach( InfectedObjectCatalogue.UnitInfo unit in SingletonResource<InfectedObjectCatalogue>.Instance.m_units ) {
			if( unit.IsAvailable(false) ) {
				selected.Add(unit.unit.gameObject);
				max--;
				if( max == 0 )
					break;
			}
		}
		if( max > 0 ) {
			foreach( InfectedObjectCatalogue.MPAttackInfo attack in SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks ) {
				if( attack.IsAvailable(false) ) {
					selected.Add(attack.attack.gameObject);
					max--;
					if( max == 0 )
						break;
				}
			}
		}
		SetUnits(selected.ToArray());
	}
}
