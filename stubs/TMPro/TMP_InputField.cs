// Stand-in for TextMeshPro (TMPro): TMP_InputField (the Player types into it).
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_InputField : UIBehaviour
    {
        public string text = "";
    }
}
