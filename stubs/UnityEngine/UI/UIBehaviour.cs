// Stand-in for the Unity engine's UI (UnityEngine.EventSystems): UIBehaviour, the base of the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
