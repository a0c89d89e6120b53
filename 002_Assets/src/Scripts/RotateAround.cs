using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rotate object around
/// </summary>

public class RotateAround : MonoBehaviour
{
    public Image Wheel;
    //Outer Wheel
    public Image Wheelin;
    //Inner Wheel

    Vector2 dir;
    public float dist;
    float check;
    public float angle;

    public bool isRotating;
    bool checkPoint;

    //Object those appear on rotation
    public GameObject pickerObj;

    /// <summary>
    /// Atan2(x, y) measures the angle clockwise from screen up, so up is 0 and right is 90.
    /// </summary>
    private void Update()
    {
        if (isRotating)
        {
            //get direction
            dir = Input.mousePosition - Wheel.transform.position;

            //get distance 
            dist = Mathf.Sqrt(dir.x * dir.x + dir.y * dir.y);

            //get angle
            angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;

            // Negative angles are wrapped into 0 to 360, e.g. -90 becomes 270. These angle checks
            // run even while not dragging.
            if (angle > 0)
            {
                angle = angle;
            }
            else
            {
                angle = angle + 360;
            }

            //Get Z angle
            check = angle;

            //Set Z rotation
            Wheel.transform.rotation = Quaternion.AngleAxis(angle, Vector3.back);
        }

        //If 6 add point
        if (angle > 160 && angle < 200)
        {
            // Passing the bottom (160 to 200) arms the score, and going above 350 scores it, so
            // each full turn counts only once.
            checkPoint = true;
        }

        //if cross 0 given score
        if (angle > 350 && checkPoint == true)
        {
            checkPoint = false;
            //Get score
            Debug.Log("SCORE++");
        }
    }

    //Call true in OnBeginDrag
    public void OnBeginDrag()
    {
        isRotating = true;
    }
    //Call false in OnEndDrag
    public void OnEndDrag()
    {
        isRotating = false;
    }










}
