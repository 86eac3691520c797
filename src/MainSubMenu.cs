using UnityEngine;

// Sits on the root of a sub-menu scene loaded next to the main menu and hands that root to MainMenu,
// which shows it only in its own state.
public class MainSubMenu : MonoBehaviour
{
	public MainMenu.eState m_subMenu;

	void Start()
	{
		MainMenu menu = MainMenu.Instance;
		if (menu == null)
		{
			menu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
		}
		if (menu != null)
		{
			menu.AddSubMenu(this);
		}
	}
}
