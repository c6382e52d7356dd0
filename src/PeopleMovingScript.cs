using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Vectrosity;
using Random = UnityEngine.Random;

/// <summary>
/// Moves one person along a queue of waypoints; path[0] is always the next target, and once the
/// queue runs out it bounces off the screen walls.
/// </summary>
public class PeopleMovingScript : MonoBehaviour
{

	public float speed;
	public float speedWithPath;
	public bool drawingPath;
	public bool stopDrawingPath;
	public bool anim;
	public List<Vector3> path;

	public float minMagnitude = 5f;

	public Material pathMaterial;
	public Material pathYellowMaterial;
	public Material pathBlueMaterial;
	public Material pathGreenMaterial;
	public Material pathRedMaterial;


	private VectorLine pathDrawn;
	private bool headingToWall;
	public bool firstWaypoint;

	public InfectionScript infectionScript;

	public ExitCubeScript[] exitCubeScripts;
	public float currentSpeed;

	/// <summary>
	/// Bit flags, so CreateRandomDirection can take several sides ORed together.
	/// </summary>
	public enum DirectionsAllowed : int
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		Up = Top,
		Down = Bottom,
		Straight = Left | Right,
		AllDiagonals = Top | Bottom | Left | Right,
	}

	//---- private cache
	private Transform transformCached;
	private Rect screenCanvas;
	private Vector3 oldMovement;
	//---/ cache

	void Awake()
	{
		anim = false;
		// Initializes the cache
		transformCached = GetComponent<Transform>();

		infectionScript = transformCached.GetChild(0).GetComponent<InfectionScript>();

		// Starts the path list
		path = new List<Vector3>();

		// this is assuming that the camera is orthographic
		float width = Camera.main.orthographicSize * Screen.width / Screen.height;
		// Half-extents of the orthographic view around the origin; with orthographicSize 5 on a
		// 16:9 screen this is x from -8.89 to 8.89 and y from -5 to 5.
		screenCanvas = new Rect(-width, -Camera.main.orthographicSize, 2 * width, 2 * Camera.main.orthographicSize);

		Initialize();
	}

	public void Initialize()
	{
		currentSpeed = speed;
		transformCached.localScale = Vector3.one;
	}

	// Called by touching one of the incoming people (by PathDrawingScript)
	public void StartDrawing()
	{
		// Refused while a path is already being drawn or while the person is being absorbed with
		// its collider off.
		if (drawingPath || !infectionScript.collider.enabled)
			return;
		ClearPath();
		drawingPath = true;
		headingToWall = false;
	}
	public void StopDrawing()
	{
		stopDrawingPath = true;
		PathDrawingScript.instance.peopleMovingScript = null;
	}

	// Clears the path
	public void ClearPath()
	{
		// A cleared path means the player is steering, so the person switches to the path speed.
		currentSpeed = speedWithPath;
		path.Clear();
		// VectorLine.Destroy needs the reference to drop the line's own objects; the field is
		// nulled so DrawPath builds a new line next time.
		VectorLine.Destroy(ref pathDrawn);
		pathDrawn = null;
	}

	// Generates a random direction inside the screen
	public void CreateRandomDirection(DirectionsAllowed directionsAllowed = DirectionsAllowed.Top | DirectionsAllowed.Bottom | DirectionsAllowed.Left | DirectionsAllowed.Right)
	{
		currentSpeed = speed;

		// A side that is not allowed clamps that range to the current coordinate, so the person
		// never moves toward it; allowed sides keep a 0.5 margin from the edge.
		float newPointX = Random.Range(
			(directionsAllowed & DirectionsAllowed.Left) == DirectionsAllowed.Left ? screenCanvas.x + 0.5f : transformCached.position.x,
			(directionsAllowed & DirectionsAllowed.Right) == DirectionsAllowed.Right ? screenCanvas.x + screenCanvas.width - 0.5f : transformCached.position.x);
		float newPointY = Random.Range(
			(directionsAllowed & DirectionsAllowed.Bottom) == DirectionsAllowed.Bottom ? screenCanvas.y + 0.5f : transformCached.position.y,
			(directionsAllowed & DirectionsAllowed.Top) == DirectionsAllowed.Top ? screenCanvas.y + screenCanvas.height - 0.5f : transformCached.position.y);
		Vector3 movement = new Vector3(newPointX, newPointY, 0);

		path.Add(movement);
	}





	// Here we copy some variables from the moving script that pushed this one
	// and the path they will take is more or less symmetric each other
	public void pushFrom(PeopleMovingScript peopleMovingScript, Transform healerTransform)
	{
		oldMovement = peopleMovingScript.oldMovement;
		currentSpeed = speed;
		headingToWall = false;

		float halfScreenWidth = screenCanvas.x + 0.5f;
		float halfScreenHeight = screenCanvas.y + 0.5f;
		// With no previous movement, the direction toward the current target stands in so the
		// mirror below has something to reflect.
		if (oldMovement.Equals(Vector3.zero) && path.Count > 0)
		{
			oldMovement = path[0] - transformCached.position;
		}
		if (path.Count == 0)
			return;

		Vector3 mirroredMovement;
		// A target on a vertical wall flips the x component and one on a horizontal wall flips y,
		// sending this person off roughly mirrored from the one that pushed it.
		if (path[0].x == halfScreenWidth || path[0].x == -halfScreenWidth)
		{
			// If the one to push is heading to the right or left
			mirroredMovement = new Vector3(-oldMovement.x, oldMovement.y, oldMovement.z);
		}
		else if (path[0].y == halfScreenHeight || path[0].y == -halfScreenHeight)
		{
			// If the one to push is heading to the top or bottom
			mirroredMovement = new Vector3(oldMovement.x, -oldMovement.y, oldMovement.z);
		}

		else
		{
			mirroredMovement = Vector3.zero;

		}
		Vector3 newPoint = mirroredMovement + path[0];
		ClearPath();
		path.Add(newPoint);
	}




	static int side = 0;


	// Add the position that the object will appear to the path
	public int SetRandomPosition()
	{



		// The upper bound of the int overload is exclusive, so only sides 0 to 7 come from here; 8
		// and the final branch are reached only through SetFixedPosition.
		side = Random.Range(0, 8);



		SetFixedPosition(side);
		return side;
	}



	/// <summary>
	/// Places the person just outside one edge and queues a first waypoint one unit inward, so it
	/// walks onto the screen.
	/// </summary>
	public Vector3 SetFixedPosition(int side)
	{
		float x;
		float y;
		Vector3 vector;
		if (side == 0)
		{
			x = -screenCanvas.x + 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.5f;
			vector = new Vector3(x - 1, y, 0);
		}
		else if (side == 1)
		{
			x = screenCanvas.x - 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.5f;
			vector = new Vector3(x + 1, y, 0);
		}
		else if (side == 2)
		{
			x = -screenCanvas.x + 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.75f;
			vector = new Vector3(x - 1, y, 0);
		}
		else if (side == 3)
		{
			x = screenCanvas.x - 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.75f;
			vector = new Vector3(x + 1, y, 0);
		}
		else if (side == 4)
		{
			x = -screenCanvas.x + 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.25f;
			vector = new Vector3(x - 1, y, 0);
		}
		else if (side == 5)
		{
			x = screenCanvas.x - 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.25f;
			vector = new Vector3(x + 1, y, 0);
		}
		else if (side == 6)
		{
			x = screenCanvas.x + screenCanvas.width * 0.5f;
			y = screenCanvas.y + screenCanvas.height + 0.5f;
			vector = new Vector3(x, y - 1, 0);
		}
		else if (side == 7)
		{
			x = screenCanvas.x + screenCanvas.width * 0.5f;
			y = screenCanvas.y - 0.5f;
			vector = new Vector3(x, y + 1, 0);
		}
		else if (side == 8)
		{
			x = screenCanvas.x - 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.4f;
			vector = new Vector3(x + 1, y, 0);
		}
		else
		{
			x = -screenCanvas.x + 0.5f;
			y = screenCanvas.y + screenCanvas.height * 0.6f;
			vector = new Vector3(x - 1, y, 0);
		}

		// While firstWaypoint is set, Update skips drawing the path until the entry waypoint is
		// used up.
		firstWaypoint = true;
		path.Add(vector);
		transformCached.position = new Vector3(x, y, 0);
		return transformCached.position;
	}




	public void getPathFromDot(PeopleMovingScript peopleMovingScript, Transform transformHealCube)
	{
		oldMovement = peopleMovingScript.oldMovement;
		currentSpeed = speed;
		List<Vector3> newPath = new List<Vector3>();
		// A copy, so later changes to either person's path leave the other's alone.
		newPath.AddRange(peopleMovingScript.path);
		path = newPath;
	}




	private void DrawPath()
	{
		if (path.Count == 0)
			return;

		// The array has path.Count + 1 slots: the current position goes last, and the waypoints
		// fill the rest in reverse, so the line runs from the final waypoint to the person.
		Vector3[] newPath = new Vector3[path.Count + 1];
		newPath[newPath.Length - 1] = transformCached.position;
		// z = 50 matches the depth used when converting touches to world space.
		newPath[newPath.Length - 1].z = 50f;
		for (int i = 0; i < path.Count; i++)
		{
			newPath[newPath.Length - 2 - i] = path[i];
			newPath[newPath.Length - 2 - i].z = 50f;
		}



		// Any infection value outside 0 to 3 keeps the material from the last call.
		if (infectionScript.infection == 0)
		{ //green
			pathMaterial = pathGreenMaterial;
		}

		else if (infectionScript.infection == 1)
		{ //yellow
			pathMaterial = pathYellowMaterial;
		}

		else if (infectionScript.infection == 2)
		{ //red
			pathMaterial = pathRedMaterial;
		}

		else if (infectionScript.infection == 3)
		{ //blue
			pathMaterial = pathBlueMaterial;
		}



		if (pathDrawn == null)
		{ //This is necessary since the ObjectPool can't pool this
			pathDrawn = new VectorLine("MyLine", newPath, pathMaterial, 5.0f, LineType.Continuous, Joins.Fill);
			pathDrawn.textureScale = 2.0f;
			pathDrawn.textureOffset = 0.0f;
		}
		else
		{
			// The existing line is reused and only its points are replaced.
			pathDrawn.points3.Clear();
			pathDrawn.points3.AddRange(newPath);
		}

		pathDrawn.Draw3D();
	}



	void Update()
	{
		if (SpawnPeopleScript.instance == null || SpawnPeopleScript.instance.paused)
			return;

		if (PauseScript.instance == null || PauseScript.instance.pause)
			return;

		if (drawingPath)
		{
			Vector3 mousePosition = Input.mousePosition;


			// A single touch overrides the mouse position; with several touches the mouse value is
			// kept.
			if (Input.touchCount == 1)
			{

				Touch touch = Input.touches[0];

				mousePosition = touch.position;

			}


			mousePosition.z = 50;
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(mousePosition);




			// If it extrapolates any wall, make the new point at wall (happens when the user goes through a corner)
			if (worldPosition.x < screenCanvas.x + 0.5f)
				worldPosition.x = screenCanvas.x + 0.5f;
			else if (worldPosition.x > -screenCanvas.x - 0.5f)
				worldPosition.x = -screenCanvas.x - 0.5f;
			if (worldPosition.y < screenCanvas.y + 0.5f)
				worldPosition.y = screenCanvas.y + 0.5f;
			else if (worldPosition.y > -screenCanvas.y - 0.5f)
				worldPosition.y = -screenCanvas.y - 0.5f;


			Vector3 newMovement = worldPosition - transformCached.position;
			float newSqrDistance = newMovement.sqrMagnitude;

			// A new waypoint is added only once the finger is more than 0.88 of the person's scale
			// away, which keeps the path from filling with tiny steps.
			float triggerSqrSize = transformCached.localScale.x * 0.88f * transformCached.localScale.x * 0.88f;
			//---/ Computes the distance and box trigger

			for (int i = 0; i < exitCubeScripts.Length; i++)
			{
				if (exitCubeScripts[i] == null)
				{
					continue;
				}
				// A touch inside 0.6 of the exit's scale ends drawing and makes the exit's centre
				// the last waypoint, in place of the touch point.
				float exitTriggerSqrSize = exitCubeScripts[i].transformCached.localScale.x * 0.6f;
				exitTriggerSqrSize *= exitTriggerSqrSize;
				if ((exitCubeScripts[i].transformCached.position - worldPosition).sqrMagnitude < exitTriggerSqrSize)
				{
					StopDrawing();
					path.Add(exitCubeScripts[i].transformCached.position);
					newSqrDistance = 0f;
				}
			}


			if (stopDrawingPath)
			{
				// Cleared here, after the exit check, so the same frame still adds the current
				// touch point below, unless an exit ended the path.
				drawingPath = stopDrawingPath = false;
			}
			// If big enough, we create a new target, adding it to the target queue
			if (newSqrDistance > triggerSqrSize)
				path.Add(worldPosition);
		}

		if (path.Count == 0)
		{
			// No wandering target is made while the player is drawing or while the person is being
			// absorbed.
			if (drawingPath || !infectionScript.collider.enabled)
				return;
			CreateRandomDirection();
		}

		float deltaDistance;
		Vector3 movement;
		float distance;

		deltaDistance = Time.deltaTime * currentSpeed;
		movement = path[0] - transformCached.position;
		distance = movement.magnitude;
		// Per-frame step: deltaDistance = speed * deltaTime is spread along the direction to
		// path[0].
		Vector3 deltaPosition = movement * deltaDistance / distance;

		// Leftover distance carries across waypoints, so fast movement or long frames never
		// overshoot a corner.
		while (deltaDistance >= distance)
		{
			if (path.Count < 2)
			{
				// Once the last waypoint is reached, the path is extended toward the wall along
				// the last direction; reaching that wall point sets headingToWall and adds a
				// mirrored point.
				if (drawingPath)
					break;
				else if (headingToWall)
				{
					currentSpeed = speed;
					headingToWall = false;
					float halfScreenWidth = screenCanvas.x + 0.5f;
					float halfScreenHeight = screenCanvas.y + 0.5f;
					if (oldMovement.Equals(Vector3.zero))
					{
						oldMovement = path[0] - transformCached.position;
					}

					if (path[0].x == halfScreenWidth || path[0].x == -halfScreenWidth)
					{
						// If it's parallel to X-axis, change the sign of x
						path.Add(new Vector3(-oldMovement.x, oldMovement.y, oldMovement.z) + path[0]);
					}
					else if (path[0].y == halfScreenHeight || path[0].y == -halfScreenHeight)
					{
						// If it's parallel to Y-axis, change the sign of y
						path.Add(new Vector3(oldMovement.x, -oldMovement.y, oldMovement.z) + path[0]);
					}
					else
					{
						path.Add(path[0]);
					}
				}
				else
				{
					headingToWall = true;
					currentSpeed = speed;

					float endX = screenCanvas.x + 0.5f;
					float endY = screenCanvas.y + 0.5f;

					if (oldMovement.Equals(Vector3.zero))
					{
						oldMovement = path[0] - transformCached.position;
					}
					if (oldMovement.x > 0) // Using the direction, we track it back to the wall
						endX = -screenCanvas.x - 0.5f;
					if (oldMovement.y > 0)
						endY = -screenCanvas.y - 0.5f;

					float posinX = endX;
					// Finds where the line of travel meets the vertical wall; if that point is
					// outside the screen height, the horizontal wall is tried instead.
					float posinY = transformCached.position.y + oldMovement.y / oldMovement.x * (posinX - transformCached.position.x);
					if (posinY < -screenCanvas.y && posinY > screenCanvas.y)
					{
						path.Add(new Vector3(posinX, posinY, 0));
					}
					else
					{
						posinY = endY;
						posinX = transformCached.position.x + oldMovement.x / oldMovement.y * (posinY - transformCached.position.y);
						if (posinX < -screenCanvas.x && posinX > screenCanvas.x)
						{
							path.Add(new Vector3(posinX, posinY, 0));
						}
						else
						{
							// With no valid intersection the person stops at its last point.
							break;
						}
					}
				}
				drawingPath = false;
			}

			deltaDistance -= distance;
			movement = path[1] - path[0];
			transformCached.position = path[0];
			distance = movement.magnitude;

			// A duplicate waypoint is dropped from index 1 so that path[0] keeps the position that
			// was just reached.
			if (path[0].Equals(path[1]))
			{
				path.RemoveAt(1);
			}
			else
			{
				path.RemoveAt(0);
			}
		}

		// Zero distance would divide by zero, so the person stays in place.
		if (distance == 0)
			deltaPosition = Vector3.zero;
		else
		{
			deltaPosition = movement * deltaDistance / distance;
			// The last non-zero direction is kept for the wall bounce and for pushFrom.
			oldMovement = movement;
		}
		transformCached.position += deltaPosition;

		if (firstWaypoint)
		{
			if (path.Count < 2)
				firstWaypoint = false;
			return;

		}
		// Draws the path
		DrawPath();
	}



	// Here all the colliders are disabled and the people moving script was set to kinematic
	// All the position it pops up is added to the path by the full orbit scripts and/or healer one
	// Then this object start moving
	public void Orbit(Transform transformToOrbit)
	{
		path.Clear();
		infectionScript.collider.enabled = false;
		infectionScript.rigidbody.isKinematic = true;
		infectionScript.rigidbody.detectCollisions = false;

		var collisionDetection = infectionScript.transform.parent.GetChild(1);
		collisionDetection.collider.enabled = false;
		collisionDetection.rigidbody.isKinematic = true;
		collisionDetection.rigidbody.detectCollisions = false;

		// StartCoroutine fails on an inactive object, so the shrink animation only runs while the
		// object is active.
		if (gameObject.activeSelf)
			StartCoroutine(Anim(transformToOrbit.position));
	}

	IEnumerator Anim(Vector3 destination)
	{
		anim = true;
		// If drawing, destroys drawing
		if (pathDrawn != null)
		{
			pathDrawn.points3.Clear();
			pathDrawn.Draw3D();
		}

		// Shrinks for 0.5 s, then moves to the target for 0.5 s; the waits match the tween
		// lengths.
		transformCached.DOScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
		
		yield return new WaitForSeconds(.5f);


		transformCached.DOMove(destination, .5f);

		yield return new WaitForSeconds(0.5f);

		// Delete this object (add to object pool)
		SpawnPeopleScript.instance.infections.Remove(infectionScript);
		ObjectPool.instance.PoolObject(gameObject);
		anim = false;
	}
}
