/*
 * Keeps each render-texture source on only while something uses it. Every listener's object starts
 * inactive, is activated when a subscriber registers for its type, and is deactivated when the
 * last subscriber leaves. Each subscriber is counted once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RenderTextureManager : MonoBehaviour
{
    [System.Serializable]
    public enum RenderTextureType
    {
        ThreeDCard,
        FireParticles,
        Fireflies,
        RepParticles
    }

    [System.Serializable]
    public class RenderTextureListener
    {
        public RenderTextureType renderTextureType;
        public GameObject objectToEnable;
        public List<RenderTextureSubscriber> subscribedGameobjects = new List<RenderTextureSubscriber>();
    }

    public List<RenderTextureListener> listeners;


    private void Awake()
    {
        foreach(RenderTextureListener listener in listeners)
        {
            listener.objectToEnable.SetActive(false);
        }
    }

    public void SubscribeToRenderTexture(RenderTextureType renderTextureType, RenderTextureSubscriber gameObjectToSubscribe)
    {
        // First throws if no listener is configured for the type, in both subscribe and
        // unsubscribe.
        RenderTextureListener listener = listeners.First(l => l.renderTextureType == renderTextureType);

        if (listener.subscribedGameobjects.Contains(gameObjectToSubscribe))
        {
            // Already subscribed
            return;
        }

        listener.subscribedGameobjects.Add(gameObjectToSubscribe);

        listener.objectToEnable.SetActive(true);
    }

    public void UnsubscribeFromRenderTexture(RenderTextureType renderTextureType, RenderTextureSubscriber gameObjectToSubscribe)
    {
        RenderTextureListener listener = listeners.First(l => l.renderTextureType == renderTextureType);

        if (listener.subscribedGameobjects.Contains(gameObjectToSubscribe))
        {
            listener.subscribedGameobjects.Remove(gameObjectToSubscribe);
        }

        // Unity's overloaded null check also skips an objectToEnable that has already been
        // destroyed, such as during scene unload.
        if(listener.subscribedGameobjects.Count == 0 && listener.objectToEnable != null)
        {
            listener.objectToEnable.SetActive(false);
        }
    }
}
