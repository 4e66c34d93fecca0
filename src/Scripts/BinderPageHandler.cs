/*
 * Shows one binder page for a card set: owned and discovered counts, localised labels and the
 * legendary slots. When the page fills, it mails the set's poster and plays celebration effects.
 * SetSet stores the rendered set and the starting owned count. AddCardToPage then raises that
 * count and calls SetCompleted when it reaches the total of rare, uncommon and common slots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class BinderPageHandler : MonoBehaviour
{
    public List<GameObject> rareCards;
    public List<GameObject> uncommonCards;
    public List<GameObject> commonCards;
    public List<GameObject> legendaryCards;

    public TextMeshPro setCollected;
    public TextMeshPro setDiscovered;
    public TextMeshPro setName;
    public TextMeshPro setLetter;
    public SpriteRenderer setIcon;
    public GameObject pageCompleteTick;
    public GameObject pageCompleteParticles;

    private Types.Set renderedSet;
    private int ownedCards;
    
    public List<WorldObjectAnimate> rotationPoints;
    public WorldObjectAnimate rewardInformationPivot;
    
    /// <summary>
    /// Legendary slots are not in these loops, so their colliders keep whatever state they already
    /// have.
    /// </summary>
    public void ToggleAllCollidersInPage(bool toggle)
    {
        foreach (var rareCard in rareCards)
        {
            rareCard.GetComponent<BoxCollider>().enabled = toggle;
        }

        foreach (var uncommonCard in uncommonCards)
        {
            uncommonCard.GetComponent<BoxCollider>().enabled = toggle;
        }

        foreach (var commonCard in commonCards)
        {
            commonCard.GetComponent<BoxCollider>().enabled = toggle;
        }
    }

    public void RenderLegendaries()
    {
        foreach (var card in legendaryCards)
        {
            // Every legendary front is hidden first, so slots with no matching manager entry stay
            // blank.
            card.GetComponent<CardInBinderHandler>().cardFront.SetActive(false);
        }

        var legendaries = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards;

        // Slots are matched to legendaries by index, so legendaryCards must have at least as many
        // entries as the manager's list. Only unlocked legendaries lose their whiteouts. Their
        // victory indicator shows when their unlock condition is in LegendariesUsedToCompleteCgi.
        for (var i = 0; i < legendaries.Count; i++)
        {
            legendaryCards[i].GetComponent<WorldCardHandler>().SetLegendaryCard(legendaries[i].unlockCondition);
            if (legendaries[i].unlocked)
            {
                legendaryCards[i].GetComponent<CardInBinderHandler>().heavyWhiteout.SetActive(false);
                legendaryCards[i].GetComponent<CardInBinderHandler>().whiteout.SetActive(false);
                legendaryCards[i].GetComponent<CardInBinderHandler>().cgiVictoryIndicator.SetActive(
                    ManagerUtility.GetManager<LegendaryCardManager>().LegendariesUsedToCompleteCgi.Any(l => 
                        legendaries[i].unlockCondition == l));
            }
        }
    }

    public void SetSet(Types.Set set, int ownedCardsInput, int discoveredCardInput)
    {
        renderedSet = set;
        ownedCards = ownedCardsInput;
        SetOwnedCardsText();
        
        // The total leaves out legendary slots. For example, 4 discovered on a page of 3+5+10
        // slots reads "4/18".
        var discoveredString = $"{discoveredCardInput}/{rareCards.Count + uncommonCards.Count + commonCards.Count}";
        setDiscovered.text = LocalisationUtility.GetLocalisation("{cardsDiscovered} Cards Discovered").Replace("{cardsDiscovered}", discoveredString);
        setName.text = set.LocalisedName;
        // Takes the first character of the localised name, so the name must not be empty.
        setLetter.text = set.LocalisedName[0].ToString();
        setIcon.sprite = CardLibraryManager.GetSetIcon(set);
    }

    private void SetOwnedCardsText()
    {
        var totalCards = rareCards.Count + uncommonCards.Count + commonCards.Count;
        var ownedString = $"{ownedCards}/{totalCards}";

        // This only turns the tick on and never off, so a page once shown as complete stays
        // ticked.
        if (ownedCards == totalCards)
        {
            pageCompleteTick.SetActive(true);
        }

        setCollected.text = LocalisationUtility.GetLocalisation("{cardsCollected} Cards Collected").Replace("{cardsCollected}", ownedString);
    }

    public void AddCardToPage(bool incrementOwnedCards)
    {
        if (incrementOwnedCards)
        {
            ownedCards++;
        }
        
        SetOwnedCardsText();

        // Completion fires only on the increment that makes owned equal the total, for example
        // going from 17 to 18 of 18. Re-rendering, or calling with false, does not send the mail
        // again.
        if (incrementOwnedCards && ownedCards == (rareCards.Count + uncommonCards.Count + commonCards.Count))
        {
            SetCompleted();
        }
    }

    private void SetCompleted()
    {
        // Queues a mail that arrives in one turn, with a single listing that holds the set's
        // poster decoration.
        ManagerUtility.GetManager<MailManager>().AddMail(new Types.MailItem()
        {
            turnsToArrive = 1,
            maxTurnsToArrive = 1,
            contents = new List<Types.MarketplaceListing>()
            {
                new Types.MarketplaceListing()
                {
                    decoration = new SaveUtility.SavedDecoration(ManagerUtility.GetManager<DecorationManager>().GetSetPoster(renderedSet))
                }
            }
        });
        
        pageCompleteParticles.SetActive(true);
        pageCompleteTick.SetActive(true);
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WeeklyGoalComplete");
    }
}
