/*
 * Makes this object trail a cursor object each frame, moving halfway to it and tilting about z in
 * proportion to the offset, eased from its starting angle.
 */
using UnityEngine;

public class LerpedCursorFollower : MonoBehaviour
{
    private float maxRotation = 0.3f;

    public GameObject cursor;
    private Vector3 startingRotation;

    private void Awake()
    {
        startingRotation = transform.localEulerAngles;
    }

    private void Update()
    {
        Vector3 trackPosition = cursor.transform.position;
        LerpRotation(trackPosition);
        LerpMovement(trackPosition);
    }

    private void LerpRotation(Vector3 toMove)
    {
        Vector3 positionDifference = transform.position - toMove;
        Vector3 euler = transform.localEulerAngles;

        // For example, an offset of x 2 and y 1 aims for the starting z plus 0.9 degrees.
        // LerpAngle moves seven percent of the way each frame and handles wrap-around.
        float toLerpTo = startingRotation.z + ((positionDifference.x + positionDifference.y) * maxRotation);
        euler.z = Mathf.LerpAngle(euler.z, toLerpTo, 0.07f);
        transform.localEulerAngles = euler;
    }

    private void LerpMovement(Vector3 toMove)
    {
        transform.position = Vector3.Lerp(transform.position, toMove, 0.5f);
    }
}
