/*
 * Holds serializable per-platform values. TryOverride runs the action with the data of each entry
 * whose platform matches the runtime target, in array order. With no match, or a null array, the
 * action is not called.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformPropertyOverrides<T>
{
    public PlatformOverride<T>[] PlatformOverrides;

    public void TryOverride(Action<T> action)
    {
        if (PlatformOverrides == null)
        {
            return;
        }
        
        foreach (var platformPropertyOverride in PlatformOverrides)
        {
            platformPropertyOverride.TryOverride(action);
        }
    }
}

[Serializable]
public class PlatformOverride<T>
{
    public RuntimePlatform Platform;
    public T overrideData;

    internal void TryOverride(Action<T> action)
    {
        if (AGShared.GetRuntimeTargetPlatform() == Platform)
        {
            action.Invoke(overrideData);
        }
    }
}
