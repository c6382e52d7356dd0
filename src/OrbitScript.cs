/*
 * Spins its object each frame at per-axis speeds in degrees per second, keeping its first child's
 * forward axis pointed at world up.
 */
using UnityEngine;

public class OrbitScript : MonoBehaviour {
	public float xRotationSpeed;
	public float yRotationSpeed;
	public float zRotationSpeed;

	private Vector3 oldEulers;

	private Transform transformCached;
	private Transform transformChild;

	void Start () {
		transformCached = GetComponent<Transform>();
		Initialize();
	}
	
	void Update () {
		transformCached.Rotate(xRotationSpeed*Time.deltaTime, yRotationSpeed*Time.deltaTime, zRotationSpeed*Time.deltaTime);
		if (transformChild == null)
			return;
		var pos = transformChild.position;
		pos.y++;
		transformChild.LookAt(pos);
	}

	/// <summary>
	/// Turns toward the first child, then restores that child's world position, which the turn had
	/// moved.
	/// </summary>
	public void Initialize() {
		transformChild = transformCached.GetChild(0);
		var pos = transformChild.position;
		transformCached.LookAt(pos);
		transformChild.position = pos;
	}
}
