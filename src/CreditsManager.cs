/*
 * Builds one rich-text credits string at startup from the serialized title and name entries, then
 * shows or hides the credits panel on request. While the panel is open, LateUpdate closes it on a
 * select or back press, which also returns to the main menu. The showingCredits flag is cleared
 * through a 0.2 second timer rather than at once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CreditsManager : MonoBehaviour
{
    [Serializable]
    public class CreditsEntry
    {
        public string title;
        public List<string> names;
    }
    
    public UIElementAnimate textAnimate;
    public GameObject creditsParent;
    public bool showingCredits;
    public List<CreditsEntry> creditsEntries;
    public TextMeshProUGUI creditsText;
    public GameObject continueKogButton;
    
    private InputManager input;

    void Awake()
    {
        input = ManagerUtility.GetManager<InputManager>();
    }

    void Start()
    {
        InitializeCreditsText();
    }

    void InitializeCreditsText()
    {
        string creditsTextString = "";
        
        foreach (var creditsEntry in creditsEntries)
        {
            // Each title is localised and wrapped in colour and size tags. Each name is localised
            // onto its own line, and an extra break ends the entry. For example, title A with
            // names B and C yields the coloured A line, then B, then C, then an empty line.
            creditsTextString += "<color=#FF0054><size=22>" + LocalisationUtility.GetLocalisation(creditsEntry.title) + "</size></color><br>";
			// A null names list still emits the title and the trailing blank line.
			if (creditsEntry.names != null)
            {
                foreach (var name in creditsEntry.names)
                {
                    creditsTextString += LocalisationUtility.GetLocalisation(name) + "<br>";
                }
            }

            creditsTextString += "<br>";
        }

        creditsText.text = creditsTextString;

        // The continue button is hidden only in the cutscene scene with the king-of-games flag
        // set.
        if (SceneUtility.currentScene == SceneUtility.Scene.Cutscene && SceneCommunicatorUtility.kingOfGamesEnabled)
        {
            continueKogButton.SetActive(false);
        }
    }
    
    void LateUpdate()
    {
        if (!showingCredits)
            return;
        
        if (input.IsSelecting() || input.IsGoingBack())
        {
            ToggleCredits(false);
        }
    }

    public void ToggleCredits(bool toggle)
    {
        // The text animation restarts on both opening and closing.
        textAnimate.ResetState();
        textAnimate.StartAnimation();
        
        creditsParent.SetActive(toggle);
        // When closing, the main menu is restored immediately, but showingCredits stays true until
        // the timer fires.
        if (!toggle)
        {
            TimerUtility.AddTimer(.2f, () =>
            {
                ToggleVariable();
            });
            ManagerUtility.GetManager<MainMenuManagers>().BackToMainMenu();
        }
        else
        {
            showingCredits = true;
        }
    }

    public void ToggleVariable()
    {
        showingCredits = false;
    }
}
