using UnityEngine;

/// <summary>
/// Holds relevant info for the specialItemsManager for our items per panel implementation.
/// </summary>
public class SpecialItem : MonoBehaviour {

    public string itemName;
    public string unlockRequirement;
    public Texture2D itemIcon;
    public string itemType;
    public SpecialItemsManager manager;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
