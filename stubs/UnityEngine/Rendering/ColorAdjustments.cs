// Stand-in for the Unity engine's Universal Render Pipeline (UnityEngine.Rendering.Universal): ColorAdjustments.
namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
