// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, RenderTexture, TextureFormat (pixels kept in memory).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        // Textures handed out through GetNativeTexturePtr, by handle.
        private static readonly Dictionary<IntPtr, Texture> nativeTextures = new Dictionary<IntPtr, Texture>();

        protected int textureWidth;
        protected int textureHeight;

        public int width => textureWidth;
        public int height => textureHeight;

        public IntPtr GetNativeTexturePtr()
        {
            foreach (KeyValuePair<IntPtr, Texture> entry in nativeTextures)
            {
                if (ReferenceEquals(entry.Value, this))
                {
                    return entry.Key;
                }
            }
            // Handles are small counters starting at 1, not the graphics API pointers Unity
            // returns.
            IntPtr handle = new IntPtr(nativeTextures.Count + 1);
            nativeTextures[handle] = this;
            return handle;
        }

        internal static Texture FromNativePtr(IntPtr nativeTex)
        {
            nativeTextures.TryGetValue(nativeTex, out Texture texture);
            return texture;
        }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            textureWidth = width;
            textureHeight = height;
            pixels = new Color[width * height];
        }

        // An external texture shows the memory of the native texture it is made from.
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            Texture2D texture = new Texture2D(width, height);
            if (FromNativePtr(nativeTex) is Texture2D source && source.pixels.Length == texture.pixels.Length)
            {
                texture.pixels = source.pixels;
            }
            return texture;
        }

        // Rows run bottom to top, as in Unity.
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > textureWidth || y + blockHeight > textureHeight)
            {
                throw new ArgumentException($"Texture rectangle is out of bounds ({x} + {blockWidth} > {textureWidth} or {y} + {blockHeight} > {textureHeight})");
            }
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * textureWidth + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            // A longer array is refused here, though Unity accepts one of at least width*height
            // colours.
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        // The pixels live in memory only: there is no graphics card to upload them to.
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            textureWidth = width;
            textureHeight = height;
        }
    }
}
