// Stand-in for the Unity engine (UnityEngine.Rendering): Volume, VolumeProfile, VolumeComponent, VolumeParameter (no post-processing; values are kept).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        // The profile's override of that type, added the first time it is asked for.
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent existing in components)
            {
                if (existing is T found)
                {
                    component = found;
                    return true;
                }
            }
            component = CreateInstance<T>();
            components.Add(component);
            return true;
        }
    }

    public abstract class VolumeComponent : ScriptableObject
    {
    }

    [Serializable]
    public abstract class VolumeParameter<T>
    {
        public T value;

        protected VolumeParameter(T value)
        {
            this.value = value;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value)
        {
        }
    }
}
