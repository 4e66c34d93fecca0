/*
 * Plays texture-frame animations on this object's MeshRenderer, picking a frame list by
 * GuiseppeAnimationType. Update gathers time, skipping it while the game state is Paused, and
 * calls NextFrame once the state's interval has passed. NextFrame holds the current frame while
 * GameTurnManager reports paused time. SetAnimation switches state and keeps the frame index
 * unless asked to reset or the index is out of range.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuiseppeAnimator : MonoBehaviour
{
    public List<GuiseppeAnimationState> animationStates;

    [System.Serializable]
    public class GuiseppeAnimationState
    {
        public GuiseppeAnimationType type;
        public List<Texture> frames;
        public float timeToChangeFrame;
    }

    public enum GuiseppeAnimationType
    {
        Idle,
        IdleCrestUp,
        Flap,
        FlapCrestUp
    }

    private GuiseppeAnimationState currentState;
    private MeshRenderer mesh;
    private int currentFrame;
    private float frameTimer;
    private GameTurnManager gameTurnManager;

    void Start()
    {
        gameTurnManager = FindObjectOfType<GameTurnManager>();
        mesh = GetComponent<MeshRenderer>();
        SetAnimation(GuiseppeAnimationType.Idle, true);
    }

    void Update()
    {
        if (GameStateManager.gameState == GameStateManager.GameState.Paused)
            return;
        
        frameTimer += Time.deltaTime;
        if (frameTimer > currentState.timeToChangeFrame)
        {
            NextFrame();
        }
    }

    private void NextFrame()
    {
        frameTimer = 0;

        // The timer is already reset, so a paused turn holds the frame for another full interval.
        if (gameTurnManager.GetPausedTime())
            return;
        
        currentFrame += 1;
        if (currentFrame > currentState.frames.Count - 1) currentFrame = 0;
            
        mesh.material.SetTexture("_BaseMap", currentState.frames[currentFrame]);
    }

    /// <summary>
    /// Find returns null when no state has the requested type, and the frames access then throws.
    /// </summary>
    public void SetAnimation(GuiseppeAnimationType animation, bool resetAnimation)
    {
        currentState = animationStates.Find( (GuiseppeAnimationState a) => { return a.type == animation; } );

        if (resetAnimation || currentFrame > currentState.frames.Count - 1)
            currentFrame = 0;
        
        mesh.material.SetTexture("_BaseMap", currentState.frames[currentFrame]);
    }

    /// <summary>
    /// Length of one full cycle, for example 4 frames at 0.25 gives 1 second, whatever the current
    /// frame is.
    /// </summary>
    public float GetRemainingAnimationLength()
    {
        return currentState.frames.Count * currentState.timeToChangeFrame;
    }
}
