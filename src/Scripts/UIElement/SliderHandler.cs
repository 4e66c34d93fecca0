/*
 * A horizontal slider whose value comes from where the selector sits between the end point (0) and
 * the start point (1). Holding select while the slider has focus starts sliding. Each frame the
 * selector then follows the cursor's x within the two points until select is released.
 */
using UnityEngine;

namespace ZenneTix
{
    /// <summary>
    /// A slider. Move forward along it to return a value 0 to 1.
    /// </summary>
    public class SliderHandler : GenericUIButton
    {
        public float value = 0.5f; // return value between 0 and 1
        public GameObject selector;
        public GameObject startPoint;
        public GameObject endPoint;

        Vector3 selectorDefaultPosition;

        bool sliding;

        private void Start()
        {
            selectorDefaultPosition = selector.transform.position;
        }

        /// <summary>
        /// Sliding is checked in Update and not in the focus update, so the drag goes on even after
        /// the cursor leaves the slider, and ends only when select is released.
        /// </summary>
        private void Update()
        {
            base.Update();

            if (sliding == true)
            {
                Vector3 pos = cursorManager.cursorObject.transform.position;
                pos.y = selector.transform.position.y;
                // Mathf.Clamp takes the end point as its minimum, so this assumes the end point
                // lies to the left of the start point.
                pos.x = Mathf.Clamp(pos.x, endPoint.transform.position.x, startPoint.transform.position.x);
                selector.transform.position = pos;

                // For example, with the end point at x 100, the start point at x 300 and the
                // cursor at x 250, the value is 150 / 200 = 0.75.
                value = (selector.transform.position.x - endPoint.transform.position.x) / (startPoint.transform.position.x - endPoint.transform.position.x);
                value = Mathf.Clamp(value, 0.0f, 1.0f);

                if (inputManager.GetSelectionUnpressed())
                    sliding = false;
            }
        }

        public void SetValue(float toSet)
        {
            value = toSet;
            Vector3 pos = selector.transform.position;
            // This is the reverse of the Update formula: a value of 0.75 with the same points
            // places the selector at x 0.75 * 200 + 100 = 250.
            pos.x = (value * (startPoint.transform.position.x - endPoint.transform.position.x) + endPoint.transform.position.x);
            selector.transform.position = pos;
        }

        public override void HandleFocusUpdate()
        {
            if (inputManager.GetSelectionHold()) sliding = true;
        }
    }
}
