/*
 * On start, loads the "logos" scene through Addressables, replacing the scenes that are open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

internal class GameBootstrap : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return Addressables.LoadSceneAsync("logos", LoadSceneMode.Single);
    }
}
