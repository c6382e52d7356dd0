/*
 * Turns touch or mouse input into path-drawing commands. A press raycasts into the scene; a hit
 * whose parent carries PeopleMovingScript starts drawing on that object. Release stops the drawing
 * and, for touch, calls Power on the ExitCubeScript hit by the press. The two public fields carry
 * this selection between frames. Release builds skip input while SpawnPeopleScript is missing or
 * paused.
 */
using UnityEngine;
using DG.Tweening;

public class PathDrawingScript : MonoBehaviour
{
    public static PathDrawingScript instance;

    public PeopleMovingScript peopleMovingScript;
    public ExitCubeScript exitCubeScript;

    // Use this for initialization
    void Start()
    {
        instance = this;

        // Sets up DOTween for this scene, logging errors only.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
    }

    // Update is called once per frame
    void Update()
    {
        if (Debug.isDebugBuild == false)
        {
            if (SpawnPeopleScript.instance == null || SpawnPeopleScript.instance.paused == true)
                return;
        }

        TapSelect();
    }

    void TapSelect()
    {
        // Any multi-touch cancels the current drawing and clears the selection.
        if (Input.touchCount > 1)
        {
            if(peopleMovingScript != null) {
                peopleMovingScript.StopDrawing();
                peopleMovingScript = null;
            }
            return;
        }

        bool checkDrag = false;
        Vector3 checkDragPos = Vector3.zero;

        if (Input.touchCount == 1)
        {
            Touch t = Input.touches[0];
            // A touch release stops drawing and powers the exit cube chosen at press time.
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                if (peopleMovingScript != null)
                {
                    peopleMovingScript.StopDrawing();
                    peopleMovingScript = null;
                }
                if (exitCubeScript != null)
                {
                    exitCubeScript.Power();
                }
                return;
            }
            else if (t.phase == TouchPhase.Began)
            {
                checkDrag = true;
                checkDragPos = t.position;

                // Clearing the cube here means a release only powers a cube hit by this same
                // press.
                exitCubeScript = null;
            }
        }

        // A mouse release stops drawing but never powers an exit cube.
        if (Input.GetMouseButtonUp(0))
        {
            if (peopleMovingScript != null)
            {
                peopleMovingScript.StopDrawing();
                peopleMovingScript = null;
            }
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            checkDragPos = Input.mousePosition;
            checkDrag = true;
        }

        // Only a frame with a fresh press goes on to raycast.
        if (checkDrag == false)
            return;
        if (peopleMovingScript != null && peopleMovingScript.drawingPath == true)
            return;

        //command based on inputs:
        Ray ray = Camera.main.ScreenPointToRay(checkDragPos);
        RaycastHit rayHit;
        // Hits are limited to 50 units and to layer 8 only.
        if (Physics.Raycast(ray, out rayHit, 50f, 1 << 8))
        {
            if (peopleMovingScript != null)
            {
                if (peopleMovingScript.drawingPath == true || peopleMovingScript.stopDrawingPath == false)
                    return;
            }

            //exit cubes always need rigidbody
            exitCubeScript = rayHit.transform.GetComponent<ExitCubeScript>();

            // A hit with no parent keeps its exit cube selected but starts no drawing.
            if (rayHit.transform.parent == null)
                return;

            peopleMovingScript = rayHit.transform.parent.GetComponent<PeopleMovingScript>();
            if (peopleMovingScript == null)
                return;

            //start to draw a new path based on the object we pressed on
            peopleMovingScript.StartDrawing();

            return;
        }
    }
}
