using UnityEngine;

public class TriangleScript : MonoBehaviour {
	
	public Material meshMaterial;
	
	// Use this for initialization
	void Start () {
		
		//Ajour de la capacite de rendu et de physique
		gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		
		// The filter was just added, so this mesh is a new empty one owned by this object.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		
		// Base at x 0 from -0.25 to 0.25, tip at x 1: a triangle 1 unit long and 0.5 wide.
		mesh.vertices = new Vector3[] {
			
			new Vector3(0.0f, -0.25f, 0.0f),
			new Vector3(0.0f, 0.25f, 0.0f),
			new Vector3(1.0f, 0.0f, 0.0f)
			
		};
		
		mesh.uv = new Vector2[]{
			
			new Vector2(0.0f, -0.25f),
			new Vector2(0.0f, 0.25f),
			new Vector2(1.0f, 0.0f)
		};
		
		mesh.triangles = new int[] {0,1,2};
		
		// Added after the vertices are set so the collider takes its shape from the finished mesh.
		gameObject.AddComponent<MeshCollider>();
		
		meshRenderer.material = meshMaterial;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
