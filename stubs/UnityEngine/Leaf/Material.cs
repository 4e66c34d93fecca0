// Stand-in for the Unity engine (UnityEngine): Material and MaterialPropertyBlock (shader properties kept by name).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

        /// <summary>
        /// Unity builds a material from a shader or from another material; this stub also allows
        /// one with no shader and no properties.
        /// </summary>
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            floats = new Dictionary<string, float>(source.floats);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetTexture(string name, Texture value) => textures[name] = value;

        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture value) ? value : null;

        public void SetColor(string name, Color value) => colors[name] = value;

        /// <summary>
        /// A property never set reads back as a zero or null default, since there is no shader to
        /// supply its own defaults as Unity's materials have.
        /// </summary>
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default(Color);

        public void SetVector(string name, Vector4 value) => vectors[name] = value;

        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 value) ? value : default(Vector4);

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[name] = value;

        public Vector2 GetTextureOffset(string name) => textureOffsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;

        public void SetTextureScale(string name, Vector2 value) => textureScales[name] = value;

        public Vector2 GetTextureScale(string name) => textureScales.TryGetValue(name, out Vector2 value) ? value : new Vector2(1f, 1f);
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) => textures[name] = value;
    }
}
