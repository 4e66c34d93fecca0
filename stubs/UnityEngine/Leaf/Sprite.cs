// Stand-in for the Unity engine (UnityEngine): Sprite.
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;

        // A sprite with no art (a placeholder) shows a blank 1x1 texture.
        private Sprite()
        {
            spriteTexture = new Texture2D(1, 1);
            spriteRect = new Rect(0f, 0f, 1f, 1f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { spriteTexture = texture, spriteRect = rect };
        }

        public Texture2D texture => spriteTexture;

        public Rect rect => spriteRect;

        // Not packed in an atlas: the sprite covers its own rectangle of its texture.
        public Rect textureRect => spriteRect;
    }
}
