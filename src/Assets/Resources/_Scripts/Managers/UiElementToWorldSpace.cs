/*
 * During gameplay, shifts this object each frame by the camera's movement that frame, with camera
 * x and z mapped to local x and y and scaled per axis by baseFactor.
 */
using UnityEngine;

public class UiElementToWorldSpace : MonoBehaviour
{
    public Vector2 baseFactor;
    CursorManager cursorManager;

    void OnEnable()
    {
        cursorManager = ManagerUtility.GetManager<CursorManager>();
    }

    void Update()
    {
        if (GameStateManager.gameState != GameStateManager.GameState.Gameplay)
        {
            return;
        }

        Vector3 moveAmount = cursorManager.CameraMovementThisFrame;
        Vector3 finalFactor = new Vector3(moveAmount.x, moveAmount.z, 0) * baseFactor;
        Vector3 pos = transform.localPosition;
        pos += finalFactor;
        transform.localPosition = pos;
    }
}
