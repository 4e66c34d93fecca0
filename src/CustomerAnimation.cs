/*
 * Drives a customer's frame-by-frame sprite animation, picks its facing and walk or idle state
 * from waypoints, and adds rush-hour speed-up, foot dust and footstep sounds. Initialize runs from
 * Awake and must come before everything else, since it caches the managers, the renderer and the
 * material copy that later calls use. StartAnimation then records the default rotations that
 * SetSpriteDirectionAndAnimation flips from. Each Update adds scaled time to the frame timer, and
 * NextFrame runs once the timer passes timeToChangeFrame. Rushed customers add themselves to the
 * rush-hour manager's RushedCustomers list and remove themselves when effects end or the object is
 * disabled or destroyed.
 */
using System.Collections.Generic;
using KkUtilities;
using UnityEngine;

public class CustomerAnimation : MonoBehaviour {
    public AnimationType startingState = AnimationType.IdleForward;    

    public GameObject sprite;
    public GameObject spritePivot;
    public GameObject shadowSprite;

    Billboard billboard;

    Vector3 defaultRotation;
    Vector3 defaultShadowRotation;
    MeshRenderer mesh;

    public List<AnimationState> animationStates;
    public List<AnimationState> beachAnimationStates;

    AnimationState currentState;

    /// <summary>
    /// Index into CurrentState.frames. It is kept across state changes, so a new animation
    /// continues from the same frame number when that frame exists.
    /// </summary>
    int currentFrame;
    public float timeToChangeFrame;
    float frameTimer;    
    float frameSpeedModifier = 1;
    public float FrameSpeedModifier
    {
        get { return frameSpeedModifier; }
        set { frameSpeedModifier = value; }
    }

    const float rushHourFrameSpeedModifier = 1.5f;

    /// <summary>
    /// Reference texture size in pixels. Frame dimensions are divided by it to scale the sprite.
    /// </summary>
    float defaultSizeX = 128;
    float defaultSizeY = 128;

    /// <summary>
    /// Frame indices on which a walking animation plays a footstep sound and the size-increase
    /// curve.
    /// </summary>
    List<int> footstepFrames = new List<int>() { 1, 3 };

    AudioManager audioManager;
    AudioSource audioSource;
    CustomerElements customerElements;
    RushHourManager rushHourManager;

    public WorldObjectAnimate increaseSizeCurve;
    public WorldObjectAnimate decreaseSizeCurve;

    private string footstepSound = "Footstep";
    public string FootstepSound {
        get { return footstepSound; }
        set { footstepSound = value; }
    }

    bool rushed;

    public AnimationState CurrentState {
        get { return currentState; }
        set { currentState = value; }
    }

    void Awake() {
        Initialize();
    }

    void OnDestroy() {
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && rushed) {
            rushHourManager.RushedCustomers.Remove(this);
        }
    }

    void OnDisable() {
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && rushed) {
            rushHourManager.RushedCustomers.Remove(this);
        }
    }

    public void Initialize() {
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba) {
            rushHourManager = ManagerUtility.GetManager<RushHourManager>();
        }
        audioManager = ManagerUtility.GetManager<AudioManager>();
        audioSource = gameObject.AddComponent<AudioSource>();

        billboard = spritePivot.GetComponent<Billboard>();
        customerElements = GetComponent<CustomerElements>();

        mesh = sprite.GetComponent<MeshRenderer>();
        // Assigns this customer its own Material copy, so the texture swaps in SetAnimation and
        // NextFrame change only this renderer.
        Material newMat = new Material(mesh.material);
        mesh.material = newMat;

        if (SceneUtility.UseBeachAnimations() && beachAnimationStates?.Count != 0) {
            CurrentState = beachAnimationStates.Find(a => a.type == startingState);
        } else {
            CurrentState = animationStates.Find(a => a.type == startingState);
        }

        // Scales the sprite by the starting frame's size relative to 128. For example, a 256x128
        // frame doubles localScale.x and leaves z unchanged. Frame height maps onto the z axis.
        Vector3 scale = customerElements.sprite.transform.localScale;
        float xScale = CurrentState.frames[currentFrame].width / defaultSizeX;
        float yScale = CurrentState.frames[currentFrame].height / defaultSizeY;
        scale.x *= xScale;
        scale.z *= yScale;
        customerElements.sprite.transform.localScale = scale;
    }

    public void StartAnimation(AnimationType animation) {
        // Captures the current rotations as the unflipped defaults. SetSpriteDirectionAndAnimation
        // always starts from these, so they stay zero vectors until this method runs.
        defaultShadowRotation = shadowSprite.transform.localEulerAngles;
        defaultRotation = sprite.transform.localEulerAngles;

        SetAnimation(animation);

        mesh.material.mainTexture = CurrentState.frames[currentFrame];
    }

    public void SetAnimation(AnimationType animation) {
        // When beach animations are in use, states come from the beach list. Otherwise they come
        // from the regular list. The lookup is by type.
        if (SceneUtility.UseBeachAnimations() && beachAnimationStates?.Count != 0) {
            CurrentState = beachAnimationStates.Find(a => a.type == animation);
        } else {
            CurrentState = animationStates.Find(a => a.type == animation);
        }

        // Resets the frame only when the old index is beyond the new state's frame count. Walking
        // restarts on frame 1, which is a footstep frame, and other states restart on 0.
        if (currentFrame > CurrentState.frames.Count - 1) {
            if (animation == AnimationType.WalkingBackward || animation == AnimationType.WalkingForward) {
                currentFrame = 1;
            } else {
                currentFrame = 0;
            }
        }

        // Foot dust only plays for walking states while rush-hour effects are active in the cafe
        // scene. It is stopped in every other case.
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && rushHourManager.RushHourEffectsActive) {
            if (animation == AnimationType.WalkingBackward || animation == AnimationType.WalkingForward) {
                customerElements.footDust.Play();
            } else {
                customerElements.footDust.Stop();
            }
        } else {
            customerElements.footDust.Stop();
        }

        mesh.material.SetTexture("_BaseMap", CurrentState.frames[currentFrame]);
    }
    void Update() {
        if (SceneUtility.currentScene is SceneUtility.Scene.DialogueTest || GameStateManager.gameState == GameStateManager.GameState.Paused) {
            return;
        }
        // Time advances scaled by FrameSpeedModifier. Frames stop entirely in the dialogue test
        // scene and while the game is paused.
        frameTimer += Time.deltaTime * FrameSpeedModifier;

        RushHourUpdate();

        if (frameTimer > timeToChangeFrame) {
            NextFrame();
        }
    }

    /// <summary>
    /// Update for rush hour, if rush hour effects are active, adjust frame timer and add self to cache of rushed customers, 
    /// set flag such that we don't add ourselves to the cache multiple times and so on. 
    /// </summary>
    void RushHourUpdate() {
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba) {
            if (rushHourManager.RushHourEffectsActive) {
                // Multiplies the whole accumulated timer on every Update, so frames speed up
                // sharply rather than linearly. With deltaTime 0.05 and timeToChangeFrame 0.2, the
                // timer goes 0.075, 0.1875, then 0.356, so the frame changes on the third update
                // instead of the fifth.
                frameTimer *= rushHourFrameSpeedModifier;

                // make sure we only add ourselves once per rush hour
                if (!rushed) {
                    rushed = true;
                    rushHourManager.RushedCustomers.Add(this);
                }
            } else {
                if (rushed) {
                    rushed = false;
                    rushHourManager.RushedCustomers.Remove(this);
                }
            }
        }
    }

    public void NextFrame() {
        // The timer is cleared before the pause check, so while the turn is paused the frame holds
        // and the timer keeps restarting.
        frameTimer = 0;
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && ManagerUtility.GetManager<GameTurnManager>().GetPausedTime()) {
            return;
        }
        currentFrame++;

        // Wraps to frame 0 after the last frame. With four walking frames, the sequence 1
        // (footstep, grow), 2 (shrink), 3 (footstep, grow), 0 (shrink) repeats.
        if (currentFrame > CurrentState.frames.Count - 1) {
            currentFrame = 0;
        }
        mesh.material.SetTexture("_BaseMap", CurrentState.frames[currentFrame]);

        if (CurrentState.type == AnimationType.WalkingBackward || CurrentState.type == AnimationType.WalkingForward) {
            if (footstepFrames.Contains(currentFrame)) {
                audioManager.PlaySound(FootstepSound, audioSource);

                increaseSizeCurve.StartForwardAnimation();
            } else {
                decreaseSizeCurve.StartForwardAnimation();
            }
        } else {
            // Outside walking states, both size curves are finished so the sprite does not stay
            // mid-pulse.
            increaseSizeCurve.FinishAnimation();
            decreaseSizeCurve.FinishAnimation();
        }
    }

    public void SetAnimationStates(NPCUtility.AnimationStateParent _animationStates, float _frameSpeedModifier) {
        // The footstep sound is overridden only by a non-empty value. The new states replace only
        // the regular list, and beach states are left as they are.
        if (_animationStates.footstepSound != null && _animationStates.footstepSound != "") {
            FootstepSound = _animationStates.footstepSound;
        }

        animationStates = _animationStates.animationStates;
        FrameSpeedModifier = _frameSpeedModifier;
    }

    public void SetSpriteDirectionAndAnimation(Types.CustomerInStore customer, bool atGoal) {
        // Null when the customer or its next waypoint is missing. In that case, every lifted
        // comparison below is false and only the default rotation is applied.
        Vector3? nextPosition = customer?.nextWaypoint?.transform.position;
        Vector3 rotation = defaultRotation;
        Vector3 shadowRotation = defaultShadowRotation;
        // At the goal, the waypoint's idleLeft and idleForward flags decide the facing and the
        // idle direction, whatever the customer's routine.
        if (atGoal) {
            // flip based on waypoint
            if (customer.currentWaypoint.idleLeft) {
                rotation.y += 180;
                shadowRotation.y = defaultShadowRotation.y + 90;
            } else {
                rotation = defaultRotation;
                shadowRotation = defaultShadowRotation;
            }

            if (customer.currentWaypoint.idleForward) {
                SetAnimation(AnimationType.IdleForward);
            } else {
                SetAnimation(AnimationType.IdleBackward);
            }
        } else {
            // flip based on world position
            if (this.transform.position.x > nextPosition?.x) {
                rotation.y += 180;
                shadowRotation.y = defaultShadowRotation.y + 90;
            } else if (this.transform.position.x < nextPosition?.x) {
                rotation = defaultRotation;
                shadowRotation = defaultShadowRotation;
            }

            // A next waypoint with greater z means moving away from the camera, so the backward
            // states are used. When z is equal, the current animation is kept.
            if (nextPosition?.z > this.transform.position.z) {
                if (customer.Routine == Types.CustomerRoutine.Walking) {
                    SetAnimation(AnimationType.WalkingBackward);
                } else {
                    SetAnimation(AnimationType.IdleBackward);
                }
            } else if (nextPosition?.z < this.transform.position.z) {
                if (customer.Routine == Types.CustomerRoutine.Walking) {
                    SetAnimation(AnimationType.WalkingForward);
                } else {
                    SetAnimation(AnimationType.IdleForward);
                }
            }
        }

        sprite.transform.localEulerAngles = rotation;
        shadowSprite.transform.localEulerAngles = shadowRotation;
        // Re-applies the billboard after the rotation change.
        billboard.BillBoard();
    }

    #region Animation States
    [System.Serializable]
    public class AnimationState {
        public AnimationType type;
        public List<Texture> frames;
    }

    [System.Serializable]
    public enum AnimationType {
        WalkingForward,
        WalkingBackward,
        IdleForward,
        IdleBackward,
        Slimed
    }

    #endregion  Animation States
}
