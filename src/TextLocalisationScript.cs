using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only French gets textFr; every other system language, regional French included, shows
/// textDefault.
/// </summary>
public class TextLocalisationScript : MonoBehaviour {
	
	public Text textComponent;
	public string textFr;
	public string textDefault;
	
	
	// Use this for initialization
	void Start () {
		
		//On recupere la langue du systeme
		if(Application.systemLanguage == SystemLanguage.French){
			
			// On affiche la traduction du text
			textComponent.text = textFr;
		} else {
			
			// On affiche le text par defaut
			textComponent.text = textDefault;
		}
	}
}
