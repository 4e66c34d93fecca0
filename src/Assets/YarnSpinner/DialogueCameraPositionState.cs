using System;

namespace Yarn.Unity
{
    /// <summary>
    /// Which camera frames a scripted dialogue (a party area's dialogue is seen from its own side of the shop)
    /// </summary>
    [Serializable]
    public enum DialogueCameraPositionState
    {
        Default,
        Left,
        Centre,
        Right
    }
}
