/*
 * Holds references to a highlight dot's mesh, shadow renderer and scale animation for other
 * components to use.
 */
using UnityEngine;

public class HighlightDotHandler : MonoBehaviour
{
    public GameObject dotMesh;
    public MeshRenderer shadowMesh;
    public BasicScaleAnimate dotAnimate;
}
