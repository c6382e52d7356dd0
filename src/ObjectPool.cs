using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps inactive copies of the template objects for reuse; an object's template is found by
/// its name.
/// </summary>
public class ObjectPool : MonoBehaviour {
	public static ObjectPool instance;
	public GameObject[] objectPrefabs; // inactive templates in the scene
	public int[] amountToBuffer; // copies made in Start, one count per template
	private List<GameObject>[] pooledObjects;

	// The lists exist from Awake so the pool can be used before Start.
	void Awake () {
		instance = this;
		pooledObjects = new List<GameObject>[objectPrefabs.Length];
		for (int i = 0; i < objectPrefabs.Length; i++) {
			pooledObjects[i] = new List<GameObject>();
		}
	}

	// Runs once SpawnPeopleScript has set the counts and enabled the pool.
	void Start () {
		for (int i = 0; i < objectPrefabs.Length && i < amountToBuffer.Length; i++) {
			for (int n = 0; n < amountToBuffer[i]; n++) {
				PoolObject(Create(i));
			}
		}
	}

	/// <summary>
	/// A pooled copy of the template named objectType, active and out of the pool. When none is
	/// pooled: null if onlyPooled, else a new copy.
	/// </summary>
	public GameObject GetObjectForType (string objectType, bool onlyPooled) {
		int i = TemplateIndex(objectType);
		if (i < 0) {
			return null;
		}
		List<GameObject> pooled = pooledObjects[i];
		GameObject obj;
		if (pooled.Count > 0) {
			obj = pooled[pooled.Count - 1];
			pooled.RemoveAt(pooled.Count - 1);
			obj.transform.SetParent(null, false);
		} else if (onlyPooled) {
			return null;
		} else {
			obj = Create(i);
		}
		obj.SetActive(true);
		return obj;
	}

	/// <summary>
	/// Hides the object under the pool for reuse; objects of no template are left alone.
	/// </summary>
	public void PoolObject (GameObject obj) {
		int i = obj == null ? -1 : TemplateIndex(obj.name);
		if (i < 0) {
			return;
		}
		obj.SetActive(false);
		obj.transform.SetParent(transform, false);
		if (!pooledObjects[i].Contains(obj)) {
			pooledObjects[i].Add(obj);
		}
	}

	private GameObject Create (int i) {
		GameObject obj = (GameObject)Instantiate(objectPrefabs[i]);
		obj.name = objectPrefabs[i].name;
		return obj;
	}

	private int TemplateIndex (string objectType) {
		for (int i = 0; i < objectPrefabs.Length; i++) {
			if (objectPrefabs[i].name == objectType) {
				return i;
			}
		}
		return -1;
	}
}
