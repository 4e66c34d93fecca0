// Stand-in for the AG library (the porting framework): AGShared, the platform the game runs on (a desktop player here).
using System;
using UnityEngine;

public static class AGShared
{
    public static RuntimePlatform GetRuntimeTargetPlatform()
    {
        if (OperatingSystem.IsWindows())
        {
            return RuntimePlatform.WindowsPlayer;
        }
        if (OperatingSystem.IsMacOS())
        {
            return RuntimePlatform.OSXPlayer;
        }
        return RuntimePlatform.LinuxPlayer;
    }
}
