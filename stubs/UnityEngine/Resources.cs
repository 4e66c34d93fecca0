// Stand-in for the Unity engine (UnityEngine): Resources.FindObjectsOfTypeAll (scene objects, inactive ones too).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            // Assets such as materials and textures are not found here, unlike Unity.
            foreach (GameObject go in EngineLoop.SceneObjectsSnapshot())
            {
                if (go is T self)
                {
                    found.Add(self);
                }
                foreach (Component c in go.components)
                {
                    if (c is T match && !c.destroyed)
                    {
                        found.Add(match);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
