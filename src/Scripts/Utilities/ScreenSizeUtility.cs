/*
 * A MonoBehaviour that refreshes a static cached screen size about once a second from the
 * CursorManager's current camera. GetScreenSize fills the cache itself while the width is still
 * zero.
 */
using UnityEngine;

public class ScreenSizeUtility : MonoBehaviour
{
    private static Vector2 screenSize;

    private float timerInterval = 1;
    private float timer;

    private void Update()
    {
        timer += Time.deltaTime;

        if (timer > timerInterval)
        {
            SetScreenSize();
            timer = 0;
        }
    }

    public Vector2 GetScreenSize()
    {
        if (screenSize.x == 0)
            SetScreenSize();

        return screenSize;
    }

    public static void SetScreenSize()
    {
        // Returns early during the opening logos or when no camera is available, which leaves the
        // previous cached size in place.
        if (SceneUtility.currentScene == SceneUtility.Scene.OpeningLogos)
            return;

        if (ManagerUtility.GetManager<CursorManager>()?.CurrentCamera == null)
            return;

        screenSize = new Vector2(ManagerUtility.GetManager<CursorManager>().CurrentCamera.scaledPixelWidth, ManagerUtility.GetManager<CursorManager>().CurrentCamera.scaledPixelHeight);
    }
}
