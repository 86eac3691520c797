using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// Helpers for the online features: the internet check with its alert, the review request, hashes
// and the platform the game runs on.
public static class OnlineUtility
{
	// the kind of device a player plays on (sent to the other players in multiplayer)
	public enum ePlatform
	{
		iPhone,
		iPad,
		PC,
		Android
	}

	// the title follows what needs the internet ("Getting more Zollars and Ziomonds " + title)
	public static LocalizedString m_InternetRequiredTitle = new LocalizedString("requires an internet connection");
	public static LocalizedString m_InternetRequiredMsg = new LocalizedString("Please connect to the internet and try again.");
	public static LocalizedString m_InternetRequiredOK = new LocalizedString("OK");
	public static LocalizedString m_InternetRequiredFeature = new LocalizedString("This feature ");

	public static LocalizedString m_ReviewTitle = new LocalizedString("Enjoying the game?");
	public static LocalizedString m_ReviewMsg = new LocalizedString("Please take a moment to rate it.");
	public static LocalizedString m_ReviewYes = new LocalizedString("Rate it");
	public static LocalizedString m_ReviewNo = new LocalizedString("No thanks");

	// the review is asked for once, at this many results screens left
	private const int REVIEW_AFTER = 3;
	private const string REVIEW_COUNT_KEY = "ReviewCount";

	public static ePlatform Platform
	{
		get { return ePlatform.Android; }
	}

	// the picture shown with the game's Facebook posts
	public static string WebImageURL
	{
		get { return EvvolorTransaction.BASE_URL + "/images/icon.png"; }
	}

	// true when online; otherwise tells the player the internet is needed
	public static bool CheckForRequiredOnline()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_InternetRequiredFeature.ToString() + m_InternetRequiredTitle,
				m_InternetRequiredMsg, m_InternetRequiredOK);
			return false;
		}
		return true;
	}

	// asks the player once to rate the game, the REVIEW_AFTER-th time it is called; "Rate it" opens the store page
	public static void AskForReview()
	{
		int count = PlayerPrefs.GetInt(REVIEW_COUNT_KEY, 0) + 1;
		if (count > REVIEW_AFTER)
		{
			return;
		}
		PlayerPrefs.SetInt(REVIEW_COUNT_KEY, count);
		if (count == REVIEW_AFTER)
		{
			JALVANEXEtceteraManager.alertButtonClickedEvent += ReviewButtonPressed;
			JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageAndTwoButtons(m_ReviewTitle, m_ReviewMsg, m_ReviewYes, m_ReviewNo);
		}
	}

	private static void ReviewButtonPressed(string button)
	{
		JALVANEXEtceteraManager.alertButtonClickedEvent -= ReviewButtonPressed;
		if (button == m_ReviewYes.ToString())
		{
			Application.OpenURL(EvvolorTransaction.REDIRECT_URL);
		}
	}

	// hex MD5 of the UTF-8 bytes
	public static string Md5Sum(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}
	}

	// hex SHA-1 of the UTF-8 bytes
	public static string SHASum(string text)
	{
		using (SHA1 sha = SHA1.Create())
		{
			return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}
	}

	private static string Hex(byte[] hash)
	{
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
