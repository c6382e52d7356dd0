using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Grows to the starting scale over 3 s, holds 1 s, shrinks to 70% over 3 s, and repeats forever,
/// so one cycle lasts 7 s after the first delay.
/// </summary>
public class StarScript : MonoBehaviour {
	public float delay;
	
	/// <summary>
	/// Filled in Start; the coroutines read it, so none may run before Start.
	/// </summary>
	private Transform transformCached;
	private Vector3 scaleStart;
	
	// Use this for initialization
	void Start () {
		transformCached = transform;
		
		// On memorise l'echelle initiale
		scaleStart = transformCached.localScale;
		
		StartCoroutine("Delay");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	IEnumerator Delay(){
		
		// A delay of zero or less lets the first growth begin on the next frame.
		yield return new WaitForSeconds(delay);
		
		StartCoroutine("Show");
	}
	
	IEnumerator Show(){
		
		// Temps en secondes de l'animation d'apparition
		float showTime = 3f;
		
		// On aggrandit l'objet
		transformCached.DOScale(scaleStart*1, showTime);
		
		// On attend le temps d'affichage avant de le faire disparaitre avec la coroutine Hide
		yield return new WaitForSeconds(showTime+1);
		// Show and Hide start each other in turn, so the loop never ends while the object stays
		// active.
		StartCoroutine("Hide");
	}
	
	IEnumerator Hide(){
		
		// Temps en secondes de l'animation de disparition
		float hideTime = 3f;
		
		// On redimensionne l'objet plus petit que sa taille d'origine
		transformCached.DOScale(scaleStart*0.7f, hideTime);
		
		yield return new WaitForSeconds(hideTime);
		
		// On lance la coroutine pour affiler l'objet de nouveau
		StartCoroutine("Show");
	}
}
