// Stand-in for the AG library (the porting framework): AGPlatformManager, the per-platform services; Input tells whether the
// platform's controller button layout applies, which is the case on the console the framework ports to (Switch).
using UnityEngine;

public class AGPlatformManager : AGSingletonMonoBehaviour<AGPlatformManager>
{
    public AGPlatformInput Input { get; } = new AGPlatformInput();
}

public class AGPlatformInput
{
    public bool CanApplyLayout()
    {
        return AGShared.GetRuntimeTargetPlatform() == RuntimePlatform.Switch;
    }
}
