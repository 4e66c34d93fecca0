// Stand-in for the Unity engine's UI (UnityEngine.UI): Button and Slider (only named by the game).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour
    {
    }

    public class Slider : UIBehaviour
    {
    }
}
