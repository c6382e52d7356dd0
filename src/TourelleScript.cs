using UnityEngine;

/// <summary>
/// Holds no logic yet; Start and Update are empty.
/// </summary>
public class TourelleScript : MonoBehaviour {
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
