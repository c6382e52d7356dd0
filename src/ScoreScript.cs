/*
 * Displays a number or string as a row of pooled character sprites centred on transformCached.
 * SetString fetches one pooled object per character, then scales and measures each to get the
 * total width. It then parents and places them from left to right. Repool returns the previous
 * sprites, and SetScore runs it before SetString. In fullWidth mode a hyphen starts the best-score
 * part, which is drawn at fullWidthFactor size and spaced by fullWidthSpacing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreScript : MonoBehaviour
{


	public Transform transformCached; // Cache
	public float spacing;
	public float fullWidthSpacing;
	public float fullWidthFactor;
	public bool fullWidth; // To full width or not
	public float sizeMultiplicationFactor = 1;
	private int bestScoreIndex;
	private bool bestScore; // Is that the best score of the player
	
	private Vector3 realScale;

	private List<GameObject> scoreSprites;
	void Awake ()
	{
		if(scoreSprites == null)
			scoreSprites = new List<GameObject>();
		realScale = transformCached.localScale;
		Initialize ();
		bestScoreIndex = -1;
	}

	public void Initialize ()
	{
	}

	// Destroy the sprites
	public void Repool ()
	{
		if(scoreSprites == null)
			scoreSprites = new List<GameObject>();
		for (int i = scoreSprites.Count - 1; i >= 0; i--) {
			// The scale is reset before pooling because SetString multiplies the pooled object's
			// existing scale.
			scoreSprites [i].transform.localScale = Vector3.one;
			ObjectPool.instance.PoolObject (scoreSprites [i]);
		}

		scoreSprites.Clear ();
	}

	// Takes the score as number and turns to string. If fullWidth, shows also the highest score
	public void SetScore (int score)
	{
		transformCached.localScale = Vector3.one;
		Repool ();
		string text = score.ToString ();
		if (fullWidth) {
			text += "-" + PlayerPrefs.GetInt ("highscore", 0);
		}
		SetString (text);

		if(TutorialScript.instance == null || !TutorialScript.instance.learning)
			return;
		TutorialScript.instance.Happy();
	}

	// Takes the string and turns into a list of sprites to display the number
	public void SetString (string text)
	{
		bestScore = false;
		bestScoreIndex = -1;

		float width = 0;
		for (int j = 0; j < text.Length; j++) {
			GameObject scoreNumber = ObjectPool.instance.GetObjectForType (text [j].ToString (), false);
			// If the pool has no object for a character, the method stops early. Earlier sprites
			// stay in the list but are left unparented and unplaced until the next Repool.
			if (scoreNumber == null)
				return;

			if (fullWidth) {
				if(text[j].ToString () == "-"){
					bestScore = true;
					bestScoreIndex = j;
				}
				if (!bestScore) { // Are we inside the current score?
					scoreNumber.transform.localScale *= 1f;
				} else { // Now inside the highest score
					scoreNumber.transform.localScale *= fullWidthFactor;
				}
			}
			scoreNumber.transform.localScale *= sizeMultiplicationFactor;


			// Space the letters
			if (scoreSprites.Count > 0)
			{
				if (fullWidth && bestScore)
					width += fullWidthSpacing;
				else
					width += spacing;
			}

			// Total width is each sprite's scaled RectTransform width, plus one gap before every
			// sprite after the first. For example, three digits 40 wide at scale 1 with a spacing
			// of 5 give 40 * 3 + 5 * 2 = 130.
			width += scoreNumber.transform.localScale.x * scoreNumber.GetComponent<RectTransform> ().sizeDelta.x;

			scoreSprites.Add (scoreNumber);
		}

		float actualWidth = 0;
		for (int j = 0; j < scoreSprites.Count; j++) {
			Transform transformScoreNumber = scoreSprites [j].transform;
			transformScoreNumber.SetParent (transformCached, false);

			float bestScorePositionDelta = 0;
			if(j >= bestScoreIndex)
				bestScorePositionDelta = -0.2f;
			// Each sprite's centre is the left edge -width/2, plus half its own width, plus the
			// widths and gaps already placed. In the example above, the first digit sits at -65 +
			// 20 = -45.
			transformScoreNumber.localPosition = new Vector3 (
				-width / 2 + (transformScoreNumber.localScale.x * transformScoreNumber.GetComponent<RectTransform>().sizeDelta.x) / 2
				+ actualWidth, bestScorePositionDelta, transformCached.position.z);

			if(bestScoreIndex < 0 || j < bestScoreIndex - 1)
				actualWidth += spacing + transformScoreNumber.localScale.x * transformScoreNumber.GetComponent<RectTransform> ().sizeDelta.x;
			else
				actualWidth += fullWidthSpacing + transformScoreNumber.localScale.x * transformScoreNumber.GetComponent<RectTransform> ().sizeDelta.x;
		}
	}
}
