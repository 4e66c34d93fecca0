/*
 * Sets up the developer tools scene and switches between its menu, set-creation and card-creation
 * screens. Setup loads balance data, localisation and the card library, then gives every card the
 * same price so price-dependent code has values to read. Each screen change first hides all
 * panels, then shows only the ones that screen needs.
 */
using System.Collections.Generic;
using CsvHelper.Configuration;
using UnityEngine;
using static Types;

public class DevToolsManager : MonoBehaviour
{
    public TextAccessor textAccessor;

    public GameObject utilities; // use this for getting data 
    public GameObject menuUI, setCreationUI, cardCreationUI, ownedCardsUI;

    public enum DevToolsState {
        CardCreation,
        SetCreation
    }
    public DevToolsState state;


    void Awake()
    {
        Initialize();
    }
    public void Initialize() {        
        SceneUtility.SetCurrentScene();
        
        utilities.GetComponent<BalanceUtility>().Initialize();
        LocalisationUtility.Initialize(textAccessor.localisation);
        // The library has to be generated before GetAllCards is called, and the price variables
        // have to be initialised before any SetCardPrice call.
        CardLibraryManager.GenerateLibraryFromFile(textAccessor);

        List<Card> allCards = CardLibraryManager.GetAllCards();
        CardPriceManager.InitializeVariables();
        foreach (Card c in allCards) {
            CardPriceManager.SetCardPrice(c.id, 10, 1);
        }
    }
    private void DisableAllUI() {
        menuUI.SetActive(false);
        setCreationUI.SetActive(false);
        cardCreationUI.SetActive(false);
        ownedCardsUI.SetActive(false);
        // SetCreationManager is disabled along with the panels, and only GoToSetCreation turns it
        // back on.
        GetComponent<SetCreationManager>().enabled = false;
    }
    public void GoToSetCreation() {
        state = DevToolsState.SetCreation;
        DisableAllUI();
        setCreationUI.SetActive(true);
        ownedCardsUI.SetActive(true);
        GetComponent<SetCreationManager>().enabled = true;
    }
    /// <summary>
    /// The menu leaves state unchanged, so it still holds the last creation mode that was opened.
    /// </summary>
    public void GoToMenu() {
        DisableAllUI();
        menuUI.SetActive(true);
    }
    public void GoToCardCreation() {
        state = DevToolsState.CardCreation;
        DisableAllUI();
        cardCreationUI.SetActive(true);
    }
}
