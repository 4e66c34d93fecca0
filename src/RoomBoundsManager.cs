/*
 * Records the left and right markers' x positions once in Awake and maps a world x onto that span:
 * 0 at left, 1 at right. For example, x 0 between -5 and 5 gives 0.5.
 */
using UnityEngine;

public class RoomBoundsManager : MonoBehaviour
{
    public GameObject top;
    public GameObject bottom;
    public GameObject left;
    public GameObject right;

    private float leftMostPoint;
    private float rightMostPoint;

    private void Awake()
    {
        leftMostPoint = left.transform.position.x;
        rightMostPoint = right.transform.position.x;
    }

    public float GetHorizontalProportion(Vector3 position)
    {
        return (position.x - leftMostPoint) / (rightMostPoint - leftMostPoint);
    }
}
