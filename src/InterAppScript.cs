using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class InterAppScript : MonoBehaviour {
	public string appStoreLink;
	public string googleStoreLink;

	private bool checkForImport;

	private int nbBallsFromAnotherGame;

	// Use this for initialization
	void Start () {
		checkForImport = false;
		nbBallsFromAnotherGame = PlayerPrefs.GetInt("importedBalls", 0);
		if (nbBallsFromAnotherGame > 0) {
			var game = PlayerPrefs.GetString("importedGame", string.Empty);
			Stats.Log("Imported "+nbBallsFromAnotherGame+" balls from "+game+".", "Inter-App");
			PlayerPrefs.SetString("importedGame", string.Empty);
			PlayerPrefs.SetInt("importedBalls", 0);
			PlayerPrefs.Save();
		}
	}

	void Update() {
		if (!checkForImport) {
			return;
		}

		nbBallsFromAnotherGame = PlayerPrefs.GetInt("importedBalls", 0);
		if (nbBallsFromAnotherGame == 0) {
			return;
		}

		checkForImport = false;
		var game = PlayerPrefs.GetString("importedGame", string.Empty);
		Stats.Log("Imported "+nbBallsFromAnotherGame+" balls from "+game+".", "Inter-App");
		PlayerPrefs.SetString("importedGame", string.Empty);
		PlayerPrefs.SetInt("importedBalls", 0);
		PlayerPrefs.Save();
	}

	public string link = "galaxyhero://getBalls?color=mars&game=redhero";

	public void GetBallsFromGalaxyHero() {
		Stats.Log("Ask Import from Galaxy Hero.", "Inter-App");

        bool userHave = false;
        
        {
            #if UNITY_ANDROID
			userHave = false;
            #endif
        }

		if (!userHave) {
			link = googleStoreLink;
		}

		if (userHave) {
			checkForImport = true;
		}

		Application.OpenURL(link);
	}

	[DllImport("__Internal", EntryPoint="_CanOpenURL")]
	private static extern bool _CanOpenURL(string url);

	public static bool CanOpenURL(string url) {
		using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
		using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
		using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent",
				intentClass.GetStatic<string>("ACTION_VIEW"), uriClass.CallStatic<AndroidJavaObject>("parse", url)))
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
		{
			if (intentObject == null)
				UnityEngine.Debug.Log(" intentObject  = NULL !");
			
			if (packageManager == null)
				UnityEngine.Debug.Log(" packageManager  = NULL !");

			AndroidJavaObject resolveInfo = packageManager.Call<AndroidJavaObject>("queryIntentActivities", intentObject, 0);
			bool isEmpty = resolveInfo.Call<bool>("isEmpty");
			if (!isEmpty)
			{
				 return true;
			}
			return false;
		}
	}
}
