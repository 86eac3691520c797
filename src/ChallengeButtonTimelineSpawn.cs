/*
 * A timeline spawn button that records itself as the current selection and opens the zombie number
 * panel. It later receives the chosen count as text and applies it to its child
 * ChallengeTimelineSpawn.
 */
using UnityEngine;

public class ChallengeButtonTimelineSpawn : MonoBehaviour {

    public SpriteText m_numberText;

    // Use this for initialization
    void Start()
    {
        
    }
    
    // Update is called once per frame
    void Update()
    {
	    
    }

    public void OnClick()
    {
        GameObject.Find("zombieSelectedManager").GetComponent<zombieSelectedManager>().lastSelectedTimelineZombie = gameObject;

        GameObject.Find("popupPanelManager").GetComponent<UIPanelManager>().BringIn("zombieNumberPanel");
    }

    /// <summary>
    /// The label is set before parsing, so text that is not a whole number updates the label and
    /// then int.Parse throws, leaving m_count unchanged.
    /// </summary>
    public void UpdateCount(string val)
    {
        m_numberText.Text = val;
        ((ChallengeTimelineSpawn)(gameObject.GetComponentInChildren(typeof(ChallengeTimelineSpawn)) as ChallengeTimelineSpawn)).m_count = int.Parse(val); 
    }
}
