// Stand-in for the Unity engine (UnityEngine): Renderer, MeshRenderer, SpriteRenderer (nothing is drawn; state is kept).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // The material each renderer made its own by reading .material; a clone of the renderer does not own it.
        private static readonly ConditionalWeakTable<Renderer, Material> ownMaterials = new ConditionalWeakTable<Renderer, Material>();

        internal bool rendererEnabled = true;
        internal Material rendererMaterial;
        [NonSerialized]
        internal MaterialPropertyBlock propertyBlock;

        public bool enabled
        {
            get => rendererEnabled;
            set => rendererEnabled = value;
        }

        public Material sharedMaterial
        {
            get => rendererMaterial;
            set
            {
                rendererMaterial = value;
                ownMaterials.Remove(this);
            }
        }

        // As in Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterials.TryGetValue(this, out Material own) || !ReferenceEquals(own, rendererMaterial))
                {
                    rendererMaterial = rendererMaterial == null ? new Material() : new Material(rendererMaterial);
                    ownMaterials.AddOrUpdate(this, rendererMaterial);
                }
                return rendererMaterial;
            }
            set
            {
                rendererMaterial = value;
                ownMaterials.AddOrUpdate(this, value);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = properties;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size;
    }
}
