/*
 * Runs the game's menu screens (home, pause, game over, reward, shop and pre-game) by fading
 * CanvasGroups with DOTween and switching interactable and blocksRaycasts so only the settled
 * screen takes input. The flags start, ended, pause and pausing record the game's phase: Pause
 * refuses to act while start or ended is set, and Update turns a pending pause request into a
 * fade. Play is stopped or restarted through SpawnPeopleScript's paused flag and Initialize. Shop
 * and PreGame remember which screen opened them so ShopEnd and PreGameBack can fade back to it.
 * Most transitions send a "view_presented" event to Mixpanel and Unity Analytics once their fade
 * completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Cloud.Analytics;

public class PauseScript : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it is only usable after this object has awoken.
	/// </summary>
	public static PauseScript instance;

	public GameObject scoreLong;
	public GameObject scoreDefault;

	public CanvasGroup pauseCanvasGroup;
	public CanvasGroup endCanvasGroup;
	public CanvasGroup startCanvasGroup;
	public CanvasGroup shopCanvasGroup;
	public CanvasGroup preGameCanvasGroup;
	public CanvasGroup rewardGroup;

	public Sprite happySprite;
	public Sprite sadSprite;
	public Image imageHeroEnd;

	public Sprite frenchCatchLineSprite;
	public Sprite englishCatchLineSprite;

	public Image imageCatchLine;


	/// <summary>
	/// True while the home screen is up; Awake and Home set it, and Tutorial and PreGamePlay clear
	/// it once their fade ends.
	/// </summary>
	public bool start = false;
	/// <summary>
	/// Set by End before its fade starts and cleared only when a replay fade completes, so Pause is
	/// refused for the whole game-over phase.
	/// </summary>
	public bool ended = false;
	/// <summary>
	/// A pause request that Update acts on; Update's fade clears it again when it completes.
	/// </summary>
	public bool pause = false;
	/// <summary>
	/// True while Update's pause fade is running, so Update does not restart the fade on every
	/// frame.
	/// </summary>
	public bool pausing = false;

	public GameObject tutorial;

	public GameObject[] everyplayButtons;
	public GameObject[] facebookButtons;

	public GameObject crosspromoGameObject;

	public Image adImage;

	public RectTransform adForRewardButtonHolder;
	public RectTransform[] adForRewardButtonElements;

	public CanvasGroup canvasShopOrigin;
	public CanvasGroup canvasPreGameOrigin;

	/// <summary>
	/// Captured in Awake as the on-screen x to slide back to. The holder's value is a world
	/// position, and the element values are anchored positions.
	/// </summary>
	public float adForRewardButtonHolderPosition;
	public float[] adForRewardButtonElementsPosition;

	void Awake()
	{
		instance = this;

		pauseCanvasGroup.gameObject.SetActive(false);
		endCanvasGroup.gameObject.SetActive(false);
		startCanvasGroup.gameObject.SetActive(false);

		pause = false;
		pausing = false;
		ended = false;
		start = true;

		// Any system language other than French gets the English catch line.
		if (UnityEngine.Application.systemLanguage == SystemLanguage.French)
		{
			imageCatchLine.sprite = frenchCatchLineSprite;
		}
		else
		{
			imageCatchLine.sprite = englishCatchLineSprite;
		}

		Everyplay.Initialize();
		// When recording is unsupported, the buttons are hidden and the ReadyForRecording handler
		// can show them again later.
		if (!Everyplay.IsSupported())
		{
			for (int i = 0; i < everyplayButtons.Length; i++)
			{
				everyplayButtons[i].SetActive(false);
			}

			Everyplay.ReadyForRecording += OnReadyForRecording;
		}

		// The positions must be read before HideAdForRewardButton moves everything off-screen. In
		// the other order, the off-screen x would be stored as the target.
		adForRewardButtonHolderPosition = adForRewardButtonHolder.position.x;
		adForRewardButtonElementsPosition = new float[adForRewardButtonElements.Length];

		for (int i = 0; i < adForRewardButtonElements.Length; i++)
		{
			adForRewardButtonElementsPosition[i] = adForRewardButtonElements[i].anchoredPosition.x;
		}

		HideAdForRewardButton();
	}

	/// <summary>
	/// Only ever shows the buttons; a false argument leaves them as they are.
	/// </summary>
	void OnReadyForRecording(bool enabled)
	{
		if (enabled)
		{
			for (int i = 0; i < everyplayButtons.Length; i++)
			{
				everyplayButtons[i].SetActive(true);
			}
		}
	}

	// Use this for initialization
	void Start()
	{
		startCanvasGroup.gameObject.SetActive(true);
		// Input stays off until the one-second fade completes, so the home screen cannot be
		// pressed while it is still appearing.
		startCanvasGroup.DOFade(1.0f, 1.0f).OnComplete(() => {
			pausing = false; 
			pause = false;
			startCanvasGroup.interactable = true;
			startCanvasGroup.blocksRaycasts = true;

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Home" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Home"}});
		});	
	}

	/// <summary>
	/// Ignored on the home screen and after game over; the two logs show which flag blocked it.
	/// </summary>
	public void Pause()
	{
		if (start || ended)
		{
			Debug.Log("start = " + (start ? "true" : "false"));
			Debug.Log("ended = " + (ended ? "true" : "false"));
			return;
		}
		else
		{
			// The screen is shown at full alpha immediately. On the next frame Update sees pause
			// with pausing false, runs its own fade to 1 and then clears pause.
			pause = true;

			SpawnPeopleScript.instance.paused = true;

			pauseCanvasGroup.interactable = true;
			pauseCanvasGroup.blocksRaycasts = true;
			pauseCanvasGroup.gameObject.SetActive(true);
			pauseCanvasGroup.alpha = 1.0f;
		}			
	}

	public void UnPause()
	{
		// Input is cut first so the pause menu cannot be pressed again during the one-second fade.
		// The spawner resumes only after the fade.
		pauseCanvasGroup.interactable = false;
		pauseCanvasGroup.blocksRaycasts = false;
		pauseCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(() => {
			pauseCanvasGroup.gameObject.SetActive(false); 
			pause = false;
			SpawnPeopleScript.instance.paused = false;

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Game" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Game"}});
		});
	}

	public void ReplayPause()
	{
		pauseCanvasGroup.gameObject.SetActive(true);
		pauseCanvasGroup.interactable = false;
		pauseCanvasGroup.blocksRaycasts = false;
		// The game restarts through Initialize rather than by clearing the spawner's paused flag.
		// Unlike UnPause, the pause screen object is not deactivated after it fades out.
		pauseCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(() => {
			pause = false;
			SpawnPeopleScript.instance.Initialize(); 
			ended = false;

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Game" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Game"}});
		});
	}

	public void ReplayEnd()
	{
		// Swaps back from the long score display to the default one and repools it. The ad button
		// is moved off-screen before the next game-over can slide it in.
		scoreLong.SetActive(false);
		scoreDefault.SetActive(true);
		ScoreScript scoreScript = scoreDefault.GetComponent<ScoreScript>();
		scoreScript.Repool();
		HideAdForRewardButton();

		endCanvasGroup.interactable = false;
		endCanvasGroup.blocksRaycasts = false;
		endCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(() => { 
			SpawnPeopleScript.instance.Initialize(); 
			ended = false;
			endCanvasGroup.gameObject.SetActive(false);

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Game" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Game"}});
		});
	}

	public void End()
	{
		// The happy hero is shown for a highscore or at least 100 saved. For example, 99 saved
		// without a highscore gives the sad one.
		if (SpawnPeopleScript.instance.highscore || ExitCubeScript.globalNbSaved >= 100)
		{
			imageHeroEnd.sprite = happySprite;
		}
		else
		{
			imageHeroEnd.sprite = sadSprite;
		}

		scoreDefault.SetActive(false);
		scoreLong.SetActive(true);
		ScoreScript scoreScript = scoreLong.GetComponent<ScoreScript>();
		scoreScript.SetScore(ExitCubeScript.globalNbSaved);

		endCanvasGroup.gameObject.SetActive(true);
		ended = true;
		endCanvasGroup.DOFade(1.0f, 1.0f).OnComplete(() => { 
			endCanvasGroup.interactable = true;
			endCanvasGroup.blocksRaycasts = true;

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "GameOver" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","GameOver"}});
		});

		// The game-over count defaults to 1 when the key is missing, so the first End stores 2.
		// The button appears when an ad is ready and the count exceeds 2, and the count is then
		// reset to 0. After that it shows on every third game-over (0→1, 1→2, 2→3) while ads are
		// ready. If no ad is ready, the count keeps growing, so the next End with a ready ad shows
		// it.
		int gameover = PlayerPrefs.GetInt("gameover", 1);
		gameover += 1;
		PlayerPrefs.SetInt("gameover", gameover);
		PlayerPrefs.Save();
		Debug.Log("gameover = " + gameover);

		//reward
		if (Advertisement.isReady("rewardedVideoZone"))
		{
			if (gameover > 2)
			{
				PlayerPrefs.SetInt("gameover", 0);
				PlayerPrefs.Save();
				StartCoroutine(ShowAdForRewardButton());

				Mixpanel.SendEvent("button_presented",
					new Dictionary<string,
						object>() { { "button_name", "AdForReward" } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","AdForReward"}});
			}
			else
			{
				Debug.Log("not waited enough");
			}
		}
		else
		{
			Debug.Log("no more ad");
		}
	}

	/// <summary>
	/// A coroutine that must be started with StartCoroutine, as End does. The holder slides in over
	/// 0.5 s, and 0.2 s later each element follows in array order, 0.1 s apart.
	/// </summary>
	public IEnumerator ShowAdForRewardButton()
	{
		adForRewardButtonHolder.DOMoveX(adForRewardButtonHolderPosition, 0.5f);
		yield return new WaitForSeconds(0.2f);
		for (int i = 0; i < adForRewardButtonElements.Length; i++)
		{
			adForRewardButtonElements[i].DOLocalMoveX(adForRewardButtonElementsPosition[i], 0.5f);
			yield return new WaitForSeconds(0.1f);
		}
	}

	public void HideAdForRewardButton()
	{
		// Places each item one screen width left of the origin in world space, keeping y. The
		// two-argument Vector3 sets z to 0.
		adForRewardButtonHolder.position = new Vector3(-Screen.width, adForRewardButtonHolder.position.y); 
		for (int i = 0; i < adForRewardButtonElements.Length; i++)
		{
			adForRewardButtonElements[i].position = new Vector3(-Screen.width, adForRewardButtonElements[i].position.y);
		}
	}

	public void ShowReward()
	{
		endCanvasGroup.interactable = false;
		endCanvasGroup.blocksRaycasts = false;
		// The fades are chained so the end screen is fully gone before the reward screen appears.
		// RefreshShop runs at once and does not wait for them.
		endCanvasGroup.DOFade(0.0f, 0.5f).OnComplete(() => {
			endCanvasGroup.gameObject.SetActive(false);

			rewardGroup.gameObject.SetActive(true);
			rewardGroup.DOFade(1.0f, 0.5f).OnComplete(() => {
				rewardGroup.interactable = true;
				rewardGroup.blocksRaycasts = true;
			});
		});

		ShopScript.instance.RefreshShop();
	}

	public void HideReward()
	{
		rewardGroup.interactable = false;
		rewardGroup.blocksRaycasts = false;
		// Reverses ShowReward: the reward screen fades out, then the end screen fades back in and
		// regains input.
		rewardGroup.DOFade(0.0f, 0.5f).OnComplete(() => {
			rewardGroup.gameObject.SetActive(false);

			endCanvasGroup.gameObject.SetActive(true);
			endCanvasGroup.DOFade(1.0f, 0.5f).OnComplete(() => {
				endCanvasGroup.interactable = true;
				endCanvasGroup.blocksRaycasts = true;
			});
		});
	}

	/// <summary>
	/// Fades out the home screen and starts a game through Initialize. PreGame calls it the first
	/// time it runs.
	/// </summary>
	public void Tutorial()
	{
		startCanvasGroup.interactable = false;
		startCanvasGroup.blocksRaycasts = false;

		startCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(() => {
			startCanvasGroup.gameObject.SetActive(false); 
			SpawnPeopleScript.instance.Initialize(); 
			ended = false;
			start = false;


			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Game" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Game"}});
		});
	}

	public void Home()
	{
		pauseCanvasGroup.interactable = false;
		pauseCanvasGroup.blocksRaycasts = false;

		pauseCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(() => {
			pauseCanvasGroup.gameObject.SetActive(false); 

			SpawnPeopleScript.instance.paused = false;

			// start is set before the home screen fades in, so any Pause call during that fade is
			// refused.
			start = true;
			startCanvasGroup.gameObject.SetActive(true);
			startCanvasGroup.DOFade(1.0f, 1.0f).OnComplete(() => {
				pausing = false; 
				pause = false;
				startCanvasGroup.interactable = true;
				startCanvasGroup.blocksRaycasts = true;

				Mixpanel.SendEvent("view_presented",
					new Dictionary<string,
						object>() { { "view_name", "Home" } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Home"}});
			});	
		});	
	}

	public void Shop()
	{
		ShopScript.instance.RefreshShop();

		// The origin is the first of the home, end or pre-game screens that is currently
		// interactable; a screen mid-fade has input off and is skipped. If none is interactable,
		// canvasShopOrigin keeps its previous value.
		if (startCanvasGroup.interactable)
		{
			canvasShopOrigin = startCanvasGroup;
		}
		else if (endCanvasGroup.interactable)
		{
			canvasShopOrigin = endCanvasGroup;
		}
		else if (preGameCanvasGroup.interactable)
		{
			canvasShopOrigin = preGameCanvasGroup;
		}

		canvasShopOrigin.interactable = false;
		canvasShopOrigin.blocksRaycasts = false;

		canvasShopOrigin.DOFade(0.0f, 0.5f).OnComplete(() => {
			canvasShopOrigin.gameObject.SetActive(false);

			shopCanvasGroup.gameObject.SetActive(true);
			shopCanvasGroup.DOFade(1.0f, 0.5f).OnComplete(() => {
				shopCanvasGroup.interactable = true;
				shopCanvasGroup.blocksRaycasts = true;

				Mixpanel.SendEvent("view_presented",
					new Dictionary<string,
						object>() { { "view_name", "Shop" } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Shop"}});
			});
		});
	}

	public void ShopEnd()
	{
		shopCanvasGroup.interactable = false;
		shopCanvasGroup.blocksRaycasts = false;
		shopCanvasGroup.DOFade(0.0f, 0.5f).OnComplete(() => {
			shopCanvasGroup.gameObject.SetActive(false);

			// PreGameShopScript is refreshed whichever screen is returned to. The analytics event
			// then uses the origin's GameObject name.
			PreGameShopScript.instance.RefreshShop();

			canvasShopOrigin.gameObject.SetActive(true);
			canvasShopOrigin.DOFade(1.0f, 0.5f).OnComplete(() => {
				canvasShopOrigin.interactable = true;
				canvasShopOrigin.blocksRaycasts = true;

				Mixpanel.SendEvent("view_presented",
					new Dictionary<string,
						object>() { { "view_name", canvasShopOrigin.name } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name",canvasShopOrigin.name}});
			});
		});
	}

	public void PreGame()
	{
		// The first call, with no "tutorialSeen" key, stores the key and goes straight into
		// Tutorial instead of showing the pre-game screen.
		if (!PlayerPrefs.HasKey("tutorialSeen"))
		{
			PlayerPrefs.SetInt("tutorialSeen", 1);
			PlayerPrefs.Save();

			Tutorial();
		}
		else
		{
			PreGameShopScript.instance.RefreshShop();

			// The origin is chosen in the same order as in Shop, and PreGameBack returns to it.
			if (startCanvasGroup.interactable)
			{
				canvasPreGameOrigin = startCanvasGroup;
			}
			else if (endCanvasGroup.interactable)
			{
				canvasPreGameOrigin = endCanvasGroup;
			}
			else if (preGameCanvasGroup.interactable)
			{
				canvasPreGameOrigin = preGameCanvasGroup;
			}

			canvasPreGameOrigin.interactable = false;
			canvasPreGameOrigin.blocksRaycasts = false;

			canvasPreGameOrigin.DOFade(0.0f, 0.5f).OnComplete(() => {
				canvasPreGameOrigin.gameObject.SetActive(false);

				preGameCanvasGroup.gameObject.SetActive(true);
				preGameCanvasGroup.DOFade(1.0f, 0.5f).OnComplete(() => {
					preGameCanvasGroup.interactable = true;
					preGameCanvasGroup.blocksRaycasts = true;

					Mixpanel.SendEvent("view_presented",
						new Dictionary<string,
							object>() { { "view_name", preGameCanvasGroup.name } });

					UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name",preGameCanvasGroup.name}});
				});
			});
		}
	}

	public void PreGamePlay()
	{
		// Resets the score display and the ad button as ReplayEnd does, then starts a game from
		// the pre-game screen after its fade.
		scoreLong.SetActive(false);
		scoreDefault.SetActive(true);
		ScoreScript scoreScript = scoreDefault.GetComponent<ScoreScript>();
		scoreScript.Repool();
		HideAdForRewardButton();

		preGameCanvasGroup.interactable = false;
		preGameCanvasGroup.blocksRaycasts = false;
		preGameCanvasGroup.DOFade(0.0f, 0.5f).OnComplete(() => {
			preGameCanvasGroup.gameObject.SetActive(false);


			start = false;
			SpawnPeopleScript.instance.Initialize(); 
			ended = false;

			Mixpanel.SendEvent("view_presented",
				new Dictionary<string,
					object>() { { "view_name", "Game" } });

			UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name","Game"}});
		});
	}

	public void PreGameBack()
	{
		preGameCanvasGroup.interactable = false;
		preGameCanvasGroup.blocksRaycasts = false;

		preGameCanvasGroup.DOFade(0.0f, 0.5f).OnComplete(() => {
			preGameCanvasGroup.gameObject.SetActive(false);

			canvasPreGameOrigin.gameObject.SetActive(true);
			canvasPreGameOrigin.DOFade(1.0f, 0.5f).OnComplete(() => {
				canvasPreGameOrigin.interactable = true;
				canvasPreGameOrigin.blocksRaycasts = true;

				Mixpanel.SendEvent("view_presented",
					new Dictionary<string,
						object>() { { "view_name", canvasPreGameOrigin.name } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name",canvasPreGameOrigin.name}});
			});
		});


	}

	/// <summary>
	/// When the app is paused, Pause is called, which is still refused on home or game-over. When
	/// the app resumes, the difficulty is downloaded again if a DifficultyScript exists.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus == true)
		{
			Pause();
		}
		else
		{
			if (DifficultyScript.instance != null)
			{
				StartCoroutine(DifficultyScript.instance.DownloadDifficulty(false));
			}
		}
	}

	void Update()
	{
		if (pausing)
		{
			return;
		}

		if (pause)
		{
			pausing = true;

			SpawnPeopleScript.instance.paused = true;
			// Time.timeScale is forced to 1 here. A DOTween tween on scaled time does not advance
			// at 0, so the pause fade and its completion callback depend on this.
			Time.timeScale = 1.0f;

			pauseCanvasGroup.gameObject.SetActive(true);
			pauseCanvasGroup.DOFade(1.0f, 1.0f).OnComplete(() => { pausing = false; pause = false; pauseCanvasGroup.interactable = true; pauseCanvasGroup.blocksRaycasts = true;

				Mixpanel.SendEvent("view_presented",
					new Dictionary<string,
						object>() { { "view_name", pauseCanvasGroup.name } });

				UnityAnalytics.CustomEvent("view_presented", new Dictionary<string, object>(){{"view_name",pauseCanvasGroup.name}});
			});	
		}
	}
}
