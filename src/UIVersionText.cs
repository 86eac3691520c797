/*
 * Sets the attached SpriteText to "editor" in the editor, or to "v" followed by the application
 * version.
 */
using UnityEngine;

public class UIVersionText : MonoBehaviour {

	// Use this for initialization
	void Start () {
        if (Application.isEditor)
            GetComponent<SpriteText>().Text = "editor";
        else
            GetComponent<SpriteText>().Text = "v"+ GlobalSettings.GetApplicationVersion();
	}
}
