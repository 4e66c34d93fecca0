/*
 * Spins the object by rotationAmount degrees per second on each axis, but only while the game
 * state is Gameplay.
 */
using UnityEngine;


public class RotateOverTime : MonoBehaviour
{
    public Vector3 rotationAmount;

    // Update is called once per frame
    void Update()
    {
        if (GameStateManager.gameState == GameStateManager.GameState.Gameplay)
        {
            transform.Rotate(rotationAmount * Time.deltaTime);
        }
    }
}
