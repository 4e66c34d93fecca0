using UnityEngine;

// The languageSelect scene's manager: marks its scene as the current one, as each scene's manager does; the flags' select events choose the language.
public class FlagSelectManager : MonoBehaviour
{
    private void Awake()
    {
        SceneUtility.SetCurrentScene();
    }
}
