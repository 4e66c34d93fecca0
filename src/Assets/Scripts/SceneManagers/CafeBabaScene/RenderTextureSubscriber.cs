/*
 * Awake fetches the manager before Unity's first OnEnable. Enabling registers this component for
 * its chosen type, and disabling or destroying unregisters it; the second removal after a disable
 * finds nothing to remove.
 */
using UnityEngine;

// Used to subscribe to render textures on enable and disable

public class RenderTextureSubscriber : MonoBehaviour
{
    public RenderTextureManager.RenderTextureType typeToSubscribeTo;

    private RenderTextureManager manager;

    private void Awake()
    {
        manager = ManagerUtility.GetManager<RenderTextureManager>();
    }

    private void OnEnable()
    {
        manager.SubscribeToRenderTexture(typeToSubscribeTo, this);
    }

    private void OnDisable()
    {
        manager.UnsubscribeFromRenderTexture(typeToSubscribeTo, this);
    }

    private void OnDestroy()
    {
        manager.UnsubscribeFromRenderTexture(typeToSubscribeTo, this);
    }
}
