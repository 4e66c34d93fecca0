/*
 * Fills and animates one event card in a feed of global events. SetupElement first assigns
 * EventToRender, whose setter plays the open or closed animation state depending on whether the
 * event has been seen. It then writes the turns remaining, the account and the content that the
 * event's category calls for. Tournament events replace the account title and can hide the account
 * block. Selecting a card marks its event as seen, plays the open animations and increments
 * NSeenEvents on ChangeCardPriceManager, but only the first time.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;
namespace ZenneTix
{
  public class TwitterPriceEventHandler : GenericUIButton
  {
    public TextMeshProUGUI accountTitle;
    public TextMeshProUGUI eventText;
    public TextMeshProUGUI timeLeftText;
    public TextMeshProUGUI setLetterText;
    public Image polarityArrow;
    /// <summary>
    /// This is the event currently shown. Its seen flag is changed directly by HandleSelection.
    /// </summary>
    GlobalEvent eventToRender;
    public GameObject bookiesPickOne;
    public TextMeshProUGUI tournamentCompetitorOneText;
    public GameObject bookiesPickTwo;
    public TextMeshProUGUI tournamentCompetitorTwoText;
    public GameObject tournamentEventTextsParent;
    public Image setOrAbilityImage;
    public Image setOrAbilityCircle;
    /// <summary>
    /// These animations are reset and then played together: held paused by CloseElement, run
    /// forward by StartOpenElementAnimations and run in reverse by OpenElement.
    /// </summary>
    public List<UIElementAnimate> twitterAnimations;
    public UIElementAnimate eggHatchRotate;
    public GameObject animatedHand;
    public GameObject firstDayTipParent;
    public TextMeshProUGUI firstDayTipText;
    public Image accountImage;

    /// <summary>
    /// Assigning this property has a side effect: it starts the open animations for an event that
    /// is already seen and the closed animations for an unseen one. SetupElement assigns it before
    /// writing any text.
    /// </summary>
    public GlobalEvent EventToRender { get => eventToRender; set { eventToRender = value; if (eventToRender.seen) { OpenElement(); } else { CloseElement(); } } }


    public void SetupElement(int currentTurn, GlobalEvent eventToRender)
    {
      EventToRender = eventToRender;

      // For example, if turnNumber is 7 and currentTurn is 5, timeLeft is 2 and the text is "2"
      // followed by the unit. GetTurnUnit receives false only when timeLeft is exactly 1.
      var timeLeft = eventToRender.turnNumber - currentTurn;
      timeLeftText.text = timeLeft.ToString() + " " + ToTextUtilities.GetTurnUnit(timeLeft != 1);
      // The arrow is hidden by default. Only RenderAndColourArrowsAndDays shows it again, for
      // BanList, PriceChanges and DominoEvent.
      polarityArrow.transform.parent.gameObject.SetActive(false);

      // First throws if no mapping's category equals the event's account, so every account in use
      // needs an entry in accountMapping.
      var accountMapping = ManagerUtility.GetManager<ChangeCardPriceManager>().accountMapping.First(a => a.category == eventToRender.account);
      accountImage.sprite = accountMapping.accountImage;
      accountTitle.text = accountMapping.LocalisedTitle;

      // The set/ability circle is hidden by default. Only the PriceChanges and DominoEvent
      // branches show it again.
      setOrAbilityCircle.transform.parent.gameObject.SetActive(false);
      switch (eventToRender.category)
      {
        case GlobalEventCategory.TrendingCards:
          EnableAndRenderEventText(eventToRender);
          break;
        case GlobalEventCategory.BanList:
          EnableAndRenderEventText(eventToRender);
          RenderAndColourArrowsAndDays(eventToRender);
          break;
        case GlobalEventCategory.PriceChanges:
          EnableAndRenderEventText(eventToRender);
          RenderAndColourArrowsAndDays(eventToRender);
          // Each of the three blocks below overwrites the previous one's settings. If an event
          // affects a set, an ability and a colour, the last block present wins: the ability icon
          // replaces the set letter, and the colour block hides both.
          if (eventToRender.setsAffected?.Count > 0)
          {
            var set = CardLibraryManager.GetSetIcon(eventToRender.setsAffected[0]);
            // Shows the first character of the first affected set's localised name. This requires
            // that name to be non-empty.
            setLetterText.text = eventToRender.setsAffected[0].LocalisedName[0].ToString();
            setOrAbilityCircle.transform.parent.gameObject.SetActive(true);
            setLetterText.gameObject.SetActive(true);
            setOrAbilityImage.gameObject.SetActive(false);
          }

          if (eventToRender.cardAbilitiesAffected?.Count > 0)
          {
            var ability = CardLibraryManager.GetAbilitySprite(eventToRender.cardAbilitiesAffected[0].id);
            setOrAbilityImage.sprite = ability;
            setOrAbilityCircle.transform.parent.gameObject.SetActive(true);
            setLetterText.gameObject.SetActive(false);
            setOrAbilityImage.gameObject.SetActive(true);
          }

          if (eventToRender.cardColoursAffected?.Count > 0)
          {
            setOrAbilityCircle.transform.parent.gameObject.SetActive(true);
            setLetterText.gameObject.SetActive(false);
            setOrAbilityImage.gameObject.SetActive(false);
            // This replaces the colour that RenderAndColourArrowsAndDays gave the circle. The
            // second argument is false only for Black.
            setOrAbilityCircle.color = ToTextUtilities.GetCardColourTextColour(eventToRender.cardColoursAffected.First(), eventToRender.cardColoursAffected.First() != CardColour.Black);

          }

          break;
        case GlobalEventCategory.DominoEvent:
          EnableAndRenderEventText(eventToRender);
          RenderAndColourArrowsAndDays(eventToRender);
          if (eventToRender.cardAbilitiesAffected?.Count > 0)
          {
            var ability = CardLibraryManager.GetAbilitySprite(eventToRender.cardAbilitiesAffected[0].id);
            setOrAbilityImage.sprite = ability;
            setOrAbilityCircle.transform.parent.gameObject.SetActive(true);
            setLetterText.gameObject.SetActive(false);
            setOrAbilityImage.gameObject.SetActive(true);
          }

          break;
        case GlobalEventCategory.ProTournament:
          eventText.gameObject.SetActive(false);
          tournamentEventTextsParent.SetActive(true);
          accountTitle.text = LocalisationUtility.GetLocalisation("Cardbet.com");

          // The code reads indexes 0 and 1 directly, so proTournamentDecks must hold at least two
          // decks.
          var deck1 = eventToRender.proTournamentDecks[0];
          var deck2 = eventToRender.proTournamentDecks[1];

          SetContestantInfo(tournamentCompetitorOneText, bookiesPickOne, deck1);
          SetContestantInfo(tournamentCompetitorTwoText, bookiesPickTwo, deck2);

          break;
        case GlobalEventCategory.ShopTournamentCreated:
          accountTitle.text = LocalisationUtility.GetLocalisation("Card Shop Tournament Announced");
          eventText.text = LocalisationUtility.GetLocalisation("Tournament-legal Sets temporarily rise in price.");
          // Hides the grandparent of the account image, which removes the whole account block for
          // shop-tournament cards.
          this.accountImage.transform.parent.parent.gameObject.SetActive(false);

          eventText.gameObject.SetActive(true);
          tournamentEventTextsParent.SetActive(false);

          break;
        case GlobalEventCategory.ShopTournamentFinished:
          accountTitle.text = LocalisationUtility.GetLocalisation("Tournament Winner Revealed");
          eventText.text = LocalisationUtility.GetLocalisation("Cards from winning deck increase in value.");
          this.accountImage.transform.parent.parent.gameObject.SetActive(false);


          eventText.gameObject.SetActive(true);
          tournamentEventTextsParent.SetActive(false);


          break;
        default:
          Debug.LogError("Card event type not handled " + eventToRender.category.ToString());
          break;
      }
    }

    void EnableAndRenderEventText(GlobalEvent eventToRender)
    {
      eventText.gameObject.SetActive(true);
      eventText.text = eventToRender.eventText;
      tournamentEventTextsParent.SetActive(false);
    }

    void RenderAndColourArrowsAndDays([CanBeNull] GlobalEvent eventToRender)
    {
      // A positive event tints the arrow, circle and time text with the positive colour and leaves
      // the arrow's rotation unchanged.
      if (eventToRender.IsNegativeEvent() == false)
      {
        polarityArrow.color = ToTextUtilities.GetPositiveColour();
        setOrAbilityCircle.color = ToTextUtilities.GetPositiveColour();
        timeLeftText.color = ToTextUtilities.GetPositiveColour();
      }
      else
      {
        // The code adds 180 degrees to the parent's current z rotation rather than setting an
        // absolute angle, so the arrow ends pointing opposite to its current rotation.
        var eulers = polarityArrow.transform.parent.localEulerAngles;
        eulers.z += 180;
        polarityArrow.transform.parent.localEulerAngles = eulers;

        polarityArrow.color = ToTextUtilities.GetNegativeColour();
        setOrAbilityCircle.color = ToTextUtilities.GetNegativeColour();
        timeLeftText.color = ToTextUtilities.GetNegativeColour();
      }

      polarityArrow.transform.parent.gameObject.SetActive(true);
    }

    static void SetContestantInfo([CanBeNull] TextMeshProUGUI competitorText, GameObject bookiesPick, ProTournamentDeck deck)
    {
      var deckAbilityString = "";
      // Ability ids 0, 1 and 2 map to localisation keys. Any other id leaves deckAbilityString as
      // the initial "".
      switch (deck.deckAbility.id)
      {
        case 0:
          deckAbilityString = "Brainy";
          break;
        case 1:
          deckAbilityString = "Brauny";
          break;
        case 2:
          deckAbilityString = "Beautiful";
          break;
      }


      bookiesPick.SetActive(deck.bookiesPick);
      // The text has two lines: the ability name followed by "Deck", then the power number
      // followed by "Power".
      competitorText.text = LocalisationUtility.GetLocalisation(deckAbilityString) + " " + LocalisationUtility.GetLocalisation("Deck") + "\n" + string.Format("{0} {1}", deck.power, LocalisationUtility.GetLocalisation("Power"));
    }

    public override void HandleSelection()
    {
      base.HandleSelection();
      // Because of the seen guard, NSeenEvents rises only once per event, however many times the
      // card is selected.
      if (!EventToRender.seen)
      {
        EventToRender.seen = true;
        StartOpenElementAnimations();
        ManagerUtility.GetManager<ChangeCardPriceManager>().NSeenEvents++;
      }
    }

    public void CloseElement()
    {
      eggHatchRotate.offsetTime = true;
      // The random offset, in the range 0 to 0.5, keeps the egg animations of several cards from
      // playing in step.
      eggHatchRotate.timeOffsetAmount = RandomUtility.Range(0, 0.5f);
      eggHatchRotate.StartAnimation();
      foreach (var anim in twitterAnimations)
      {
        anim.ResetState();
        anim.StartAnimation();
        // Each animation is reset and started, then paused, so it is held at its starting state
        // until an open call unpauses it.
        anim.Paused = true;
      }
    }
    /// <summary>
    /// This runs when the player opens the card. It plays the feed animations forward from their
    /// reset state and turns off the hand and further selection.
    /// </summary>
    public void StartOpenElementAnimations()
    {
      StopEggHatchAnimation(); ;
      animatedHand.SetActive(false);
      canBeSelected = false;
      foreach (var anim in twitterAnimations)
      {
        anim.ResetState();
        anim.StartAnimation();
        anim.Paused = false;
      }
    }
    /// <summary>
    /// This is used by the EventToRender setter for an event that is already seen. It gives the
    /// same result as StartOpenElementAnimations but plays the animations in reverse.
    /// </summary>
    public void OpenElement()
    {
      StopEggHatchAnimation(); ;
      animatedHand.SetActive(false);
      canBeSelected = false;
      foreach (var anim in twitterAnimations)
      {
        anim.ResetState();
        anim.StartReverseAnimation();
        anim.Paused = false;
      }
    }

    void StopEggHatchAnimation()
    {
      eggHatchRotate.ResetState();
      eggHatchRotate.Paused = true;
    }

    public void EnableFirstDayTip()
    {
      firstDayTipParent.SetActive(true);
      // This indexes cardColoursAffected[0] directly, so it must only be called for an event with
      // at least one affected colour. The colour's enum name replaces {colour} after localisation.
      firstDayTipText.text = LocalisationUtility.GetLocalisation("You should buy {colour} coloured cards! They will increase in price soon").Replace("{colour}", EventToRender.cardColoursAffected[0].ToString());
    }
  }
}
