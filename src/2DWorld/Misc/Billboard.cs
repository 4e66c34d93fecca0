/*
 * Turns an object to face the main camera at a jittered interval instead of every frame, and
 * registers it with CursorManager while it is enabled.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
    
    public Vector3 rotationOffset;
    public float billboardFreq = 0.5f;
    /// <summary>
    /// Starting at the maximum makes the first Update billboard straight away.
    /// </summary>
    private float billboardTimer = float.MaxValue;

    public bool lockX;
    private void Awake () {
        // Each instance gets an interval within ±20% of the set value, so many billboards don't
        // all turn on the same frame.
        billboardFreq *= RandomUtility.Range(0.8f,1.2f);
    }
    private void OnEnable() {
        ManagerUtility.GetManager<CursorManager>().AddBillboard(this);
    }

    private void OnDisable() {
        ManagerUtility.GetManager<CursorManager>().RemoveBillboard(this);
    }

    private void Update () {
        billboardTimer += Time.deltaTime;
        if (billboardTimer > billboardFreq) BillBoard ();
    }

    public void BillboardNextFrame () {
         // Sets the timer just below the threshold, so any positive deltaTime on the next Update
         // triggers a turn.
         billboardTimer = billboardFreq - 0.0001f;
    }

    public void BillBoard () {
        billboardTimer = 0;
        if (Camera.main != null) { 
            float triggerAngle = transform.eulerAngles.x;
            // Make Object look at Camera
            transform.LookAt (Camera.main.transform.position, Vector3.up);
            // Now add offset rotation
            transform.Rotate (rotationOffset, Space.Self);
            if (lockX) {
                // With lockX, the x angle from before the turn is put back, so only the y and z
                // angles follow the camera.
                transform.eulerAngles = new Vector3(triggerAngle, transform.eulerAngles.y, transform.eulerAngles.z);
            }
        }
    }
}
