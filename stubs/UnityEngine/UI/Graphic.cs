// Stand-in for the Unity engine's UI (UnityEngine.UI): Graphic, Image, RawImage (nothing is drawn; state is kept).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
