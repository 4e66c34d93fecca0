// Stand-in for TextMeshPro (TMPro): TMP_InputField (the Player types into it; the inspector's end-of-edit listeners then run).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_InputField : UIBehaviour
    {
        public string text = "";
        public UnityEvent onEndEdit = new UnityEvent();
    }
}
