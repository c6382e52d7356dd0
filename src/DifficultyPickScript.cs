using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A difficulty button: picking it colours it and chooses its difficulty.
/// </summary>
public class DifficultyPickScript : MonoBehaviour {
	public Image image;
	public int difficultyIndex;
	public Color pickedColor;

	void Start () {
		DifficultyScript.instance.difficultyPickScripts.Add(this);
	}

	public void Pick () {
		DifficultyScript.instance.DisableAllPickers();
		image.color = pickedColor;
		DifficultyScript.instance.PickDifficulty(difficultyIndex);
	}
}
