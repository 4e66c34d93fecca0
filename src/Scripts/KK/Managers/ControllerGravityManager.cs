/*
 * Pulls the on-screen cursor toward registered world colliders while the UI is in the room state.
 * Colliders join and leave through ToggleColliderRegistration. Every registrationTimerMax seconds
 * their screen positions are recomputed from the current camera. Every frame the cursor gravity is
 * reset to zero and then set from a collider whose ring the cursor sits in. Both timers start at
 * 100, so the first Update already refreshes positions and can apply gravity.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllerGravityManager : MonoBehaviour
{
    /// <summary>
    /// One tracked collider: its WorldCollider settings, the Collider whose enabled flag gates it,
    /// and its last computed screen position.
    /// </summary>
    public class ColliderRegistration
    {
        public WorldCollider worldCollider;
        public Collider collider;
        public Vector3 screenPosition;
    }

    List<ColliderRegistration> activeColliders = new List<ColliderRegistration>();

    float registrationTimer = 100;
    float registrationTimerMax = 0.6f;

    float gravityTimer = 100;
    float gravityTimerMax = 0.1f;

    public float gravityWellSize;
    public float gravityWellMiddleSize;
    public float gravityMaxAmount;

    UIStateManager uiStateManager;
    CursorManager cursorManager;

    void Awake()
    {
        cursorManager = ManagerUtility.GetManager<CursorManager>();
        uiStateManager = ManagerUtility.GetManager<UIStateManager>();
    }

    /// <summary>
    /// Adding the same collider twice creates two entries, and removal drops every entry for it. A
    /// new entry sits at screen position zero until the next refresh.
    /// </summary>
    public void ToggleColliderRegistration(WorldCollider collider, bool toggle)
    {
        if (toggle == true)
        {
            activeColliders.Add(new ColliderRegistration() { worldCollider = collider, collider = collider.GetComponent<Collider>(), screenPosition = Vector3.zero });
        }
        else
        {
            activeColliders.RemoveAll(c => c.worldCollider == collider);
        }
    }


    private void Update()
    {
        UpdateGravityRegistrations();
        UpdateGravityAmount();
    }

    void UpdateGravityAmount()
    {   
        gravityTimer += Time.deltaTime;
        // Cleared every frame so the pull stops as soon as the cursor leaves every well or the UI
        // leaves the room state.
        cursorManager.cursorGravity = Vector3.zero;

        if (uiStateManager.CurrentState.type != UIStateManager.UIStateType.RoomState || uiStateManager.CanOpenSideMenus() == false)
        {
            return;
        }

        if (gravityTimer < gravityTimerMax)
        {
            return;
        }

        Vector3 cursorPos = cursorManager.cursorObject.transform.position;
        foreach (ColliderRegistration col in activeColliders)
        {
            if (col.collider.enabled == true)
            {
                // Vector2.Distance drops z, so only the distance in the screen plane counts.
                float distance = Vector2.Distance(col.screenPosition, cursorPos);

                // The well is a ring: inside the scaled outer radius but not closer than
                // gravityWellMiddleSize, so the cursor is no longer pulled once it is near the
                // centre.
                if (distance < gravityWellSize * col.worldCollider.gravityWellScale && distance >= gravityWellMiddleSize )
                {
                    // The strength depends only on the well's scaled size, not on distance; for
                    // example, size 100, scale 1 and max 0.5 give (1 - 0.01) * 0.5 = 0.495.
                    float amount = (1 - (1 / (gravityWellSize * col.worldCollider.gravityWellScale))) * gravityMaxAmount;
                    // Multiplying amount by its absolute value squares it but keeps its sign, so
                    // 0.495 gives about 0.245 times the vector from cursor to collider. When
                    // several wells match, the last one in the list wins.
                    Vector3 gravity = (amount * Mathf.Abs(amount)) * (col.screenPosition - cursorPos);
                    cursorManager.cursorGravity = gravity;
                }
            }
        }
    }
    
    void UpdateGravityRegistrations()
    {
        registrationTimer += Time.deltaTime;
        if (registrationTimer < registrationTimerMax)
        {
            return;
        }

        registrationTimer = 0;

        Camera cam = ManagerUtility.GetManager<CursorManager>().CurrentCamera;

        Vector2 currentScreenSize = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();

        //get the screen position of objects. if they match the cursor's screen position then gravity is applied
        foreach (ColliderRegistration col in activeColliders)
        {
            if (col.collider.enabled == true && col.worldCollider.worldFocussed == false)
            {
                // gravityCenterOffset is a fraction of the screen; for example, x 0.1 on a
                // 1920-wide screen shifts the centre 192 pixels.
                Vector3 offset = col.worldCollider.gravityCenterOffset;
                offset.x *= currentScreenSize.x;
                offset.y *= currentScreenSize.y;
                col.screenPosition = cam.WorldToScreenPoint(col.worldCollider.transform.position) + offset;
            }
        }       
    }
}
