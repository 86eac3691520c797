/*
 * Calls UIManager.BlockAllBut for m_uiManager with true while enabled and with false on disable.
 */
using UnityEngine;

public class UIManagerController : MonoBehaviour
{
	
	public UIManager m_uiManager;
	
	void OnEnable()
	{
		UIManager.BlockAllBut( m_uiManager, true );
	}
	
	void OnDisable()
	{
		UIManager.BlockAllBut( m_uiManager, false );
	}
	
}
