using UnityEngine;

// Stands in the menu scene and tells the player that a feature needs a login (or a Facebook login),
// offering to log in to Facebook.
public class MustBeLoggedInScreen : MonoBehaviour
{
	public static MustBeLoggedInScreen Instance { get; private set; }

	public LocalizedString m_title = new LocalizedString("Not logged in");
	public LocalizedString m_loginText = new LocalizedString("Please log in to play online.");
	public LocalizedString m_facebookText = new LocalizedString("Please log in to Facebook to see your friends.");
	public LocalizedString m_loginButton = new LocalizedString("Log in");
	public LocalizedString m_cancelButton = new LocalizedString("Not now");

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		JALVANEXEtceteraManager.alertButtonClickedEvent -= LoginButtonPressed;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	// logged in to the game's server
	public bool IsLoggedIn()
	{
		return PlayerUser.Instance.Token.Length > 0;
	}

	public bool IsLoggedIntoFacebook()
	{
		return JALVANEXFacebook.Instance.IsLoggedIn();
	}

	public void DisplayNeedToLoginScreen(bool facebookRequired)
	{
		JALVANEXEtceteraManager.alertButtonClickedEvent -= LoginButtonPressed;
		JALVANEXEtceteraManager.alertButtonClickedEvent += LoginButtonPressed;
		JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageAndTwoButtons(m_title, facebookRequired ? m_facebookText : m_loginText,
			m_loginButton, m_cancelButton);
	}

	void LoginButtonPressed(string button)
	{
		JALVANEXEtceteraManager.alertButtonClickedEvent -= LoginButtonPressed;
		if (button == m_loginButton.ToString())
		{
			PlayerUser.Instance.FaceBookLogin();
		}
	}
}
