/*
 * A main-menu text button. It raises its text to full opacity while focused and restores the
 * original colour when focus ends. On selection it passes its button type to the main menu
 * manager, unless credits or set reordering are showing. The Continue and Quit buttons can hide
 * themselves at startup.
 */
using UnityEngine;

public class MenuCollider : WorldCollider
{
    public enum MenuButtonType
    {
        Continue,
        NewGame,
        Settings,
        Quit,
        Credits
    };

    public MenuButtonType menuButtonType;
    MainMenuManagers mainMenuManagers;
    string defaultText;
    Color focussedColour;
    Color unfocussedColour;
    
    void Awake()
    {
        base.Awake();
        defaultText = GetComponent<TMPro.TextMeshPro>().text;
        unfocussedColour = GetComponent<TMPro.TextMeshPro>().color;
        // The focused colour is the original colour with alpha forced to 1.
        focussedColour = unfocussedColour;
        focussedColour.a = 1f;
        
        // The manager registry must already be filled when this runs, or the lookup throws.
        mainMenuManagers = ManagerUtility.GetManager<MainMenuManagers>();

        if (menuButtonType == MenuButtonType.Continue)
        {
            // Continue is shown only when a save exists and the environment is not the demo.
            gameObject.SetActive(SaveUtility.SaveExists() && KkUtilities.EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.Demo);
        }

        // Quit is hidden on the Switch runtime platform.
        if (menuButtonType == MenuButtonType.Quit && AGShared.GetRuntimeTargetPlatform() == RuntimePlatform.Switch)
        {
            gameObject.SetActive(false);
        }
    }

    public override void HandleFocusStart()
    {
        base.HandleFocusStart();

        GetComponent<TMPro.TextMeshPro>().color = focussedColour;
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();

        GetComponent<TMPro.TextMeshPro>().color = (unfocussedColour);
    }
    
    public override void HandleSelection()
    {
        base.HandleSelection();

        // Selection is ignored while credits are showing or sets are being reordered; both
        // managers are looked up again on every selection.
        if (!ManagerUtility.GetManager<CreditsManager>().showingCredits && !ManagerUtility.GetManager<ReorderSetsManager>().reorderingSets)
        {
            mainMenuManagers.HandleButtonSelection(menuButtonType);
        }
    }
}
