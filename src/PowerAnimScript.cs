/*
 * Pulses a transform's x and y scale in cycles of two durationAnim halves, growing linearly from
 * targetHiddenScale to targetVisibleScale and then shrinking back. SetVisible and SetActive only
 * set the targets and reset the timer. Update does the scaling, and only while isVisible is true.
 * An active pulse runs once, then falls back to the visible pulse or hides, depending on
 * disableAfterActive.
 */
using UnityEngine;
using DG.Tweening;

public class PowerAnimScript : MonoBehaviour {

	public float hiddenScale;
	public float visibleScale;
	public float activeScale;
	public bool isVisible;
	public bool isActive;
	public Transform transformCached;
	public float durationAnim;
	public bool disableAfterActive;

	private float timeElapsed;
	private float targetVisibleScale;
	private float targetHiddenScale;


	void Start () {
		targetVisibleScale = 0;
		targetHiddenScale = 0;
		transformCached.localScale = new Vector3(targetHiddenScale,targetHiddenScale,1);
	}

	public void SetVisible(bool visible){
		isVisible = visible;
		timeElapsed = 0;
		
		if(isVisible){
			targetVisibleScale = visibleScale;
		}else{
			targetVisibleScale = 0;
			targetHiddenScale = 0;
		}
	}

	public void SetActive(bool active){
		isActive = active;

		// SetActive(true) leaves isVisible as it is, so the active pulse only plays if the object
		// is already visible.
		if(isActive){
			timeElapsed = 0;
			targetVisibleScale = activeScale;
			targetHiddenScale = 0;
		}else{
			SetVisible(isActive);
		}
	}
	




	void Update () {
		// Inactive on home
		if(!isVisible)
			return;

		timeElapsed += Time.deltaTime;



		// After animation ends, the target is the original scale
		if(timeElapsed > durationAnim ){
			
			if(isActive){
				targetHiddenScale = 0;
			}else{
				targetHiddenScale = hiddenScale;
				targetVisibleScale = visibleScale;
			}
		}

		// Restarts the animation cycle
		if(timeElapsed > 2 * durationAnim){
			timeElapsed -= 2*durationAnim;

			if(isActive){
				isActive = false;
				if(disableAfterActive)
					SetVisible(false);
				else
					SetVisible(true);
			}
			
			return;
		}

		float newScale;

		// If in the end of the animation cycle, animate in reverse
		if(timeElapsed > durationAnim ){
			// The second half mirrors the first: with durationAnim 1, hiddenScale 0.8 and
			// visibleScale 1, elapsed 0.5 gives 0.9 while growing and elapsed 1.5 gives 1 - 0.5 *
			// 0.2 = 0.9 while shrinking.
			newScale = targetVisibleScale - (timeElapsed - durationAnim)/durationAnim * (targetVisibleScale - targetHiddenScale);
		}else{// Normal animation
			newScale = targetHiddenScale + timeElapsed/durationAnim * (targetVisibleScale - targetHiddenScale);
		}

		transformCached.localScale = new Vector3(newScale,newScale,1);

	}







}
