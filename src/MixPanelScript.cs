/*
 * On Awake, sets the Mixpanel token and adds super properties: platform, active quality level
 * name, fullscreen flag and resolution, such as 1920x1080.
 */
using UnityEngine;

public class MixPanelScript : MonoBehaviour {
	// Use this for initialization
	void Awake () {
		Mixpanel.Token = "YOUR_MIXPANEL_TOKEN";
		Mixpanel.SuperProperties.Add("platform", Application.platform.ToString());
		Mixpanel.SuperProperties.Add("quality", QualitySettings.names[QualitySettings.GetQualityLevel()]);
		Mixpanel.SuperProperties.Add("fullscreen", Screen.fullScreen);
		Mixpanel.SuperProperties.Add("resolution", Screen.width+"x"+Screen.height);
	}
}
