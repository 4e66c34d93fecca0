/*
 * Turns Scene enum values into Addressables scene loads and tracks the active scene. SwitchScene
 * clears pending timers and hands off to a singleton MonoBehaviour, whose coroutine loads the
 * target in Single mode without activating it. Activation happens at once, or only after
 * LetSceneActivate raises a shared static flag. SetCurrentScene maps the active scene's name back
 * to the enum, and UseBeachAnimations reads that value.
 */
using System;
using System.Collections;
using AG;
using AG.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public static class SceneUtility
{
    public enum Scene
    {
        MainMenu,
        CafeBaba,
        DevTools,
        Cutscene,
        DialogueTest,
        FlagSelect,
        OpeningLogos,
        CardGameIsland
    }

    internal const string cafeBabaName = "cafeBaba";
    internal const string devToolsSceneName = "devTools";
    internal const string menuSceneName = "mainMenu";
    internal const string cutsceneName = "cutscene";
    internal const string dialogueTestName = "dialogueTest";
    internal const string flagName = "languageSelect";
    internal const string openingLogosName = "logos";
    internal const string cardGameIslandName = "cardGameIsland";
    /// <summary>
    /// Null until SetCurrentScene runs. The switch coroutine and UseBeachAnimations read it.
    /// </summary>
    public static Scene? currentScene;

    public static void SwitchScene(Scene scene, bool canAutoActivate = true)
    {
        // Pending TimerUtility callbacks are dropped, so none of them run into the scene being
        // loaded.
        TimerUtility.ClearTimers();
        Debug.Log($"SwitchScene CALLED scene:{scene} canAutoActivate:{canAutoActivate}");
        // A static class cannot run coroutines, so the load is handed off to the singleton
        // MonoBehaviour.
        AGSingletonMonoBehaviour<SceneUtilityMonobehaviour>.Instance.SwitchScene(scene, canAutoActivate);
    }

    public static void LetSceneActivate()
    {
        AGSingletonMonoBehaviour<SceneUtilityMonobehaviour>.Instance.LetSceneActivate();
    }

    public static void SetCurrentScene()
    {
        var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        Debug.Log($"SetCurrentScene CALLED ActiveScene:{sceneName}");
        switch (sceneName)
        {
            case cafeBabaName:
                currentScene = Scene.CafeBaba;
                break;
            case devToolsSceneName:
                currentScene = Scene.DevTools;
                break;
            case menuSceneName:
                currentScene = Scene.MainMenu;
                break;
            case cutsceneName:
                currentScene = Scene.Cutscene;
                break;
            case dialogueTestName:
                currentScene = Scene.DialogueTest;
                break;
            case flagName:
                currentScene = Scene.FlagSelect;
                break;
            case openingLogosName:
                currentScene = Scene.OpeningLogos;
                break;
            case cardGameIslandName:
                currentScene = Scene.CardGameIsland;
                break;
            default:
                // Any active scene name without a matching constant throws, leaving currentScene
                // at its previous value.
                throw new Exception($"Scene name {sceneName} not known");
        }
    }
    
    public static bool UseBeachAnimations()
    {
        return SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland;
    }
}

internal class SceneUtilityMonobehaviour : AGSingletonMonoBehaviour<SceneUtilityMonobehaviour>
{
    static readonly AGLog<SceneUtilityMonobehaviour> Log = new AGLog<SceneUtilityMonobehaviour>();
    /// <summary>
    /// Static and shared by all switches. It is raised by LetSceneActivate and lowered after every
    /// activation.
    /// </summary>
    private static bool canActivate = false;

    public void LetSceneActivate()
    {
        Log.Debug($"{System.Reflection.MethodInfo.GetCurrentMethod().Name} zzz");
        canActivate = true;
    }
    
    public void SwitchScene(SceneUtility.Scene scene, bool canAutoActivate)
    {
        StartCoroutine(SwitchSceneInternal(scene, canAutoActivate));
    }

    private static IEnumerator SwitchSceneInternal(SceneUtility.Scene scene, bool canAutoActivate)
    {
        Log.Debug($"{System.Reflection.MethodInfo.GetCurrentMethod().Name} scene:{scene} canAutoActivate:{canAutoActivate} zzz");
        AsyncOperationHandle<SceneInstance> handle = default;
        // For an auto-activating switch between CafeBaba and CardGameIsland, in either direction,
        // the "EmptyScene" address is loaded in Single mode and awaited first. Only then does the
        // real target load.
        if (canAutoActivate && (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland && scene == SceneUtility.Scene.CafeBaba || SceneUtility.currentScene == SceneUtility.Scene.CafeBaba && scene == SceneUtility.Scene.CardGameIsland))
        {
            yield return Addressables.LoadSceneAsync("EmptyScene", LoadSceneMode.Single, true);
        }
        switch (scene)
        {
            case SceneUtility.Scene.MainMenu:
                // activateOnLoad is false in every case, so the loaded scene waits for the
                // explicit ActivateAsync call below.
                handle = Addressables.LoadSceneAsync(SceneUtility.menuSceneName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.CafeBaba:
                handle = Addressables.LoadSceneAsync(SceneUtility.cafeBabaName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.DevTools:
                handle = Addressables.LoadSceneAsync(SceneUtility.devToolsSceneName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.Cutscene:
                handle = Addressables.LoadSceneAsync(SceneUtility.cutsceneName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.DialogueTest:
                handle = Addressables.LoadSceneAsync(SceneUtility.dialogueTestName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.FlagSelect:
                handle = Addressables.LoadSceneAsync(SceneUtility.flagName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.OpeningLogos:
                handle = Addressables.LoadSceneAsync(SceneUtility.openingLogosName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
            case SceneUtility.Scene.CardGameIsland:
                handle = Addressables.LoadSceneAsync(SceneUtility.cardGameIslandName, UnityEngine.SceneManagement.LoadSceneMode.Single, false);
                break;
        }

        // Waits for the load to finish. A Scene value with no case leaves handle at its default.
        yield return handle;
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            SceneInstance sceneInstance = handle.Result;
            // With canAutoActivate false, the loaded scene waits frame by frame until
            // LetSceneActivate is called. A call made earlier in the load is already seen here, so
            // activation proceeds at once.
            while (!canAutoActivate && !canActivate)
            {
                yield return null;
            }
            // The flag is cleared even on auto-activating switches, so an earlier LetSceneActivate
            // call is used up by whichever switch reaches this line first.
            canActivate = false;
            
            yield return sceneInstance.ActivateAsync();
        }
        else
        {
            // A failed load throws from the coroutine and the scene is never activated.
            throw new Exception($"Scene not found! Address:{scene} Operation:{handle.DebugName}");
        }
    }

}
