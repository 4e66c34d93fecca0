// Stand-in for Rewired (input plugin): Player, the value of each input action by name. No controller is read here:
// the program that runs the game feeds the actions through SetButton/SetAxis.
using System.Collections.Generic;

namespace Rewired
{
    public class Player
    {
        private readonly Dictionary<string, float> actionValues = new Dictionary<string, float>();

        public bool GetButton(string actionName)
        {
            return GetAxis(actionName) != 0f;
        }

        public float GetAxis(string actionName)
        {
            return actionValues.TryGetValue(actionName, out float value) ? value : 0f;
        }

        public bool GetAnyButton()
        {
            foreach (float value in actionValues.Values)
            {
                if (value != 0f)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetButton(string actionName, bool pressed)
        {
            actionValues[actionName] = pressed ? 1f : 0f;
        }

        public void SetAxis(string actionName, float value)
        {
            actionValues[actionName] = value;
        }
    }
}
