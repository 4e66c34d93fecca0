// Stand-in for the AG library (the porting framework): AGSingletonMonoBehaviour, a MonoBehaviour with one live instance that
// lives across scene loads. Instance is the registered one, else one found in the scene, else a new one on its own GameObject.
using UnityEngine;

public abstract class AGSingletonMonoBehaviour<T> : MonoBehaviour where T : AGSingletonMonoBehaviour<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }
}
