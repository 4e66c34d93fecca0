/*
 * Builds one shared list of every MonoBehaviour on this object's parent and on everything beneath
 * it, so any script can fetch a manager by its exact type through GetManager. The list is only
 * filled in Awake, so GetManager works only after that Awake has run. A null component in the
 * collected set triggers an extra pass that logs which object holds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ManagerUtility : MonoBehaviour
{
    static List<MonoBehaviour> staticManagers;
    
    void Awake()
    {
        Transform parent = transform.parent;
        List<MonoBehaviour> managers = new List<MonoBehaviour>();
        // Collects the parent's own components first, then each direct child together with all of
        // that child's descendants.
        managers.AddRange(parent.GetComponents<MonoBehaviour>());

        foreach(Transform child in parent)
        {
            managers.AddRange(child.GetComponentsInChildren<MonoBehaviour>().ToList());
        }
        
        CheckIntegrityOfManagers(parent, managers);
        
        staticManagers = new List<MonoBehaviour>();
        staticManagers.AddRange(managers);
    }

    static void CheckIntegrityOfManagers(Transform parent, List<MonoBehaviour> managers)
    {
        // The per-object pass runs only when a null entry exists, so that the error log can name
        // the parent or the child that holds it.
        if (managers.Any(m => m == null))
        {
            if (parent.GetComponents<MonoBehaviour>().ToList().Any(m => m == null))
            {
                Debug.LogError("Null manager in parent managers");
            }
            
            foreach(Transform child in parent)
            {
                List<MonoBehaviour> childComponents = child.GetComponents<MonoBehaviour>().ToList();
                if (childComponents.Any(m => m == null))
                {
                    Debug.LogError("Null manager in " + child.gameObject.name);
                }
                managers.AddRange(childComponents);
            }
        }
    }

    public static T GetManager<T>()
    {
        // Compares exact runtime types, so a subclass of T is not matched, and the first match in
        // the list wins; when nothing matches, the exception below is thrown.
        T foo = (T)(object)staticManagers.Find(m => m.GetType() == typeof(T));

        if (foo == null)
        {
            throw new System.Exception("Couldnt find manager of type " + typeof(T));
        }
        
        return foo;
    }
}
