// Stand-in for the Unity engine (UnityEngine): Camera (a perspective projection onto the screen; nothing is drawn).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public RenderTexture targetTexture { get; set; }

        // The first enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.gameObjects)
                {
                    if (go.CompareTag("MainCamera") && !go.destroyed && go.activeInHierarchy && !go.IsAsset)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        public int scaledPixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int scaledPixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float aspect = (float)scaledPixelWidth / scaledPixelHeight;
            float x = local.x / (local.z * tan * aspect);
            float y = local.y / (local.z * tan);
            return new Vector3((x + 1f) / 2f * scaledPixelWidth, (y + 1f) / 2f * scaledPixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float aspect = (float)scaledPixelWidth / scaledPixelHeight;
            Vector3 local = new Vector3((position.x / scaledPixelWidth * 2f - 1f) * tan * aspect, (position.y / scaledPixelHeight * 2f - 1f) * tan, 1f);
            // The ray starts at the camera position here, while Unity starts it on the near clip
            // plane; its direction uses the same vertical fieldOfView as WorldToScreenPoint.
            return new Ray(transform.position, transform.rotation * local);
        }

        // Nothing is drawn: rendering has no output here, the target texture keeps its pixels.
        public void Render()
        {
        }
    }
}
