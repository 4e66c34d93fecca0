/*
 * Runs the reward shop shown after the island is won: it builds three rewards, prices them by how
 * many are already sold, and lets the player spend island coins on them. PopulateRewardsForIsland
 * must run first, since it creates the reward and mail lists that SelectReward, RenderRewardScreen
 * and the save step all read. Choosing a decoration queues it for mail at once, while choosing the
 * wildcard opens a set-by-set card browser whose picked card is queued through
 * SelectCardForReward. On continue, queued items, trophies and the legendary used are written into
 * the current save slot before the scene switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;
using static AchievementUtility;
using static ZenneTix.DirectionalSelectableForController;

namespace CardGameIsland
{
    public class IslandRewardsManagers : MonoBehaviour
    {
        /// <summary>
        /// Added to each decoration's position in islandDecorations to form its Id in Awake, e.g.
        /// the third entry gets 1000002.
        /// </summary>
        private static readonly int islandDecorationIdOffset = 1000000;
        /// <summary>
        /// One offer on the reward screen; its price is rewritten on every render by
        /// UpdateRewardPricing, and decoration is only set for Decoration offers.
        /// </summary>
        public class IslandReward
        {
            public IslandRewardType rewardType;
            public Decoration decoration;
            public int price;
            public bool sold;
            public IslandReward() { }
        }

        public enum IslandRewardType
        {
            Decoration,
            WildcardShiny,
        }

        public List<Decoration> islandDecorations;
        public List<ZenneTix.IslandRewardHandler> rewardUiElements;
        public GameObject uiParent;
        public GameObject sceneryParent;
        public GameObject wildcardUiParent;
        public GameObject rewardsScreenUiParent;
        public GameObject continueButtonParent;
        public GameObject leftSetButton;
        public GameObject rightSetButton;
        public GameObject inventoryParent;
        public TextMeshProUGUI setTitle;
        public List<ZenneTix.CardRewardHandler> cardRewards;
        public GameObject dialogueUiBlocker;
        private InputManager inputManager;

        /// <summary>
        /// Index into releasedSets of the set shown in the wildcard browser; it stays -1 until
        /// SelectReward sets it to 0 when the wildcard reward is picked.
        /// </summary>
        private int currentlyViewingSetIndex = -1;

        /// <summary>
        /// Binder cards of the current save slot, loaded in Start and used to flag which browser
        /// cards the player already owns, or owns shiny.
        /// </summary>
        private List<SaveUtility.SavedPhysicalCard> playerCardsInBinder;
        private List<Set> releasedSets;
        private List<IslandReward> currentRewards;
        /// <summary>
        /// Items bought this visit, held until SaveBoughtContentsToFile turns them into mail;
        /// PopulateRewardsForIsland recreates both lists.
        /// </summary>
        private List<Decoration> decorationsToAddToMail;
        private List<PhysicalCard> cardsToAddToMail;

        private bool renderingCardSelection;
        /// <summary>
        /// Set on the first continue click so repeated clicks don't save or switch scene twice.
        /// </summary>
        private bool transitioningBackToShop;

        /// <summary>
        /// Price of every remaining reward, indexed by how many rewards are sold: the first pick is
        /// free and each later one costs 3. The four entries cover zero to three sales of the three
        /// rewards PopulateRewardsForIsland builds.
        /// </summary>
        private List<int> rewardPricing = new List<int>
        {
            0,
            3,
            3,
            3
        };

        /// <summary>
        /// Shows or hides the reward scene; showing it always starts on the reward list rather than
        /// the wildcard browser, and loops the wave sound until hidden.
        /// </summary>
        public void ToggleRewardsState(bool toggle)
        {
            uiParent.SetActive(toggle);
            sceneryParent.SetActive(toggle);
            inventoryParent.SetActive(toggle);
            if (toggle)
            {
                rewardsScreenUiParent.SetActive(true);
                wildcardUiParent.SetActive(false);
                RenderRewardScreen();
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Waves");
            }
            else
            {
                ManagerUtility.GetManager<AudioManager>().StopGlobalSound("Waves");
            }
        }

        private void Awake()
        {
            inputManager = ManagerUtility.GetManager<InputManager>();
            // Gives each island decoration a fixed Id from its list order so saved decorations can
            // be matched back in GetDecorationFromSaved.
            int counter = 0;
            foreach(Decoration d in islandDecorations)
            {
                d.Id = IslandRewardsManagers.islandDecorationIdOffset + (counter++);
            }
        }

        private void Update()
        {
            // Shoulder input only pages sets while the wildcard browser is open; left steps back,
            // right steps forward, and ToggleViewedSet clamps at both ends.
            if (renderingCardSelection && SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
            {
                if (inputManager.GetLeftShoulderDown())
                {
                    ToggleViewedSet(true);
                }
                if (inputManager.GetRightShoulderDown())
                {
                    ToggleViewedSet(false);
                }
            }
        }

        public void ContinueButtonClicked()
        {
            if (transitioningBackToShop)
            {
                return;
            }

            transitioningBackToShop = true;

            // The save is written before switching scene, as the queued decorations and cards
            // exist only in this component's lists until SaveBoughtContentsToFile stores them.
            SaveBoughtContentsToFile();
            SceneCommunicatorUtility.continueGame = true;
            SceneUtility.SwitchScene(SceneUtility.Scene.CafeBaba, true);
        }

        public void ToggleWildcardScreen(bool toggle)
        {
            rewardsScreenUiParent.SetActive(!toggle);
            wildcardUiParent.SetActive(toggle);
            renderingCardSelection = toggle;

            if(toggle)
            {
                RenderWildcardScreen();
            }
        }

        private void RenderWildcardScreen()
        {
            Set set = releasedSets[currentlyViewingSetIndex];
            // Arrows hide at the first and last released set, e.g. with three sets, index 0 hides
            // the left arrow and index 2 the right.
            leftSetButton.SetActive(currentlyViewingSetIndex != 0);
            rightSetButton.SetActive(currentlyViewingSetIndex != releasedSets.Count - 1);
            setTitle.text = set.LocalisedName;

            // Cards fill cardRewards in set order, so cardRewards needs at least as many entries
            // as the largest set has cards.
            int counter = 0;
            foreach (Card card in CardLibraryManager.GetCardsFromSet(set.id))
            {
                decimal price = CardPriceManager.GetCardPrice(card.id, CardCondition.Mint, true);
                var physicalCard = CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Mint, price, false, true);
                // Ownership is checked against the saved binder cards by card id, with a separate
                // check for a shiny copy.
                var isInCollection = playerCardsInBinder.Any(c => c.cardId == card.id);
                var hasShiny = playerCardsInBinder.Any(c => c.cardId == card.id && c.shiny);
                cardRewards[counter].SetCard(physicalCard, isInCollection, hasShiny, price);
                counter++;
            }
        }

        private void SaveBoughtContentsToFile()
        {
            SaveUtility.SaveData saveData = SaveUtility.GetSavedData().saveSlots[SceneCommunicatorUtility.currentSaveIndex];

            List<Types.MailItem> mailItems = saveData.incomingMail.ToList();

            // A missing or empty legendary record means the island had not been beaten before, so
            // the first-win trophy is queued and its achievement granted.
            if(saveData.legendariesUsedToCompleteIsland == null || saveData.legendariesUsedToCompleteIsland.Length == 0)
            {
                decorationsToAddToMail.Add(islandDecorations.First(d => d.islandTrophy));

                CompleteAchievement(AchievementCondition.CgiVictory);
            }

            // Measured before the current legendary is added, so the final trophy below is given
            // only on the win that completes the record, e.g. if the enum had four values, a
            // record growing from three to four triggers it, a repeat win at four does not.
            bool wasFinishedAlready = saveData.legendariesUsedToCompleteIsland != null && saveData.legendariesUsedToCompleteIsland.Length == EnumHelper.GetListOfEnumValues<LegendaryCardUnlock>().Count;

            List<LegendaryCardUnlock> legendariesUsed = new List<LegendaryCardUnlock>();
            if (saveData.legendariesUsedToCompleteIsland != null)
            {
                legendariesUsed = saveData.legendariesUsedToCompleteIsland.ToList();
            }

            var currentLegendary = ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().CurrentLegendary;
            // The legendary used this run is recorded once; winning again with it leaves the
            // record unchanged.
            if (!legendariesUsed.Contains(currentLegendary))
            {
                legendariesUsed.Add(currentLegendary);
            }

            saveData.legendariesUsedToCompleteIsland = legendariesUsed.ToArray();

            if (!wasFinishedAlready && saveData.legendariesUsedToCompleteIsland != null && saveData.legendariesUsedToCompleteIsland.Length == EnumHelper.GetListOfEnumValues<LegendaryCardUnlock>().Count)
            {
                decorationsToAddToMail.Add(islandDecorations.First(d => d.islandFinalTrophy));

                CompleteAchievement(AchievementCondition.CgiVictoryAllLegendaries);
            }

            // Decorations and cards go out as two separate mail items, each due after one turn and
            // flagged as coming from the island.
            if (decorationsToAddToMail.Count > 0)
            {
                var mailItem = new Types.MailItem()
                {
                    turnsToArrive = 1,
                    contents = new List<MarketplaceListing>(),
                    fromCgi = true
                };
                foreach (Decoration d in decorationsToAddToMail)
                {
                    mailItem.contents.Add(new MarketplaceListing()
                    {
                        decoration = new SaveUtility.SavedDecoration(d)
                    });
                }
                mailItems.Add(mailItem);
            }

            if(cardsToAddToMail.Count > 0)
            {
                var mailItem = new Types.MailItem()
                {
                    turnsToArrive = 1,
                    contents = new List<MarketplaceListing>(),
                    fromCgi = true
                };
                foreach (PhysicalCard c in cardsToAddToMail)
                {
                    mailItem.contents.Add(new MarketplaceListing()
                    {
                        card = c
                    });
                }
                mailItems.Add(mailItem);
            }

            saveData.incomingMail = mailItems.ToArray();

            // Clearing onCardGameIsland marks the player as having left the island; a missing
            // island state is created first so the flag can be stored.
            if (saveData.cardGameIslandSavedState != null)
            {
                saveData.cardGameIslandSavedState.onCardGameIsland = false;
            }
            else
            {
                saveData.cardGameIslandSavedState = new SaveUtility.CardGameIslandSavedState();
                saveData.cardGameIslandSavedState.onCardGameIsland = false;
            }

            continueButtonParent.SetActive(false);

            SaveUtility.SaveGame(saveData);
        }

        public void SelectReward(IslandReward reward)
        {
            // Without enough coins the reward stays unsold and only a click and a notice play.
            if(ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins < reward.price)
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WindowClick");
                ManagerUtility.GetManager<IslandInventoryManager>().NotifyNotEnoughCoins();
                return;
            }

            // The reward is marked sold before its effect, so the price update in
            // RenderRewardScreen already counts it, e.g. after the free first pick the rest show
            // 3.
            reward.sold = true;
            switch (reward.rewardType)
            {
                case IslandRewardType.Decoration:
                    decorationsToAddToMail.Add(reward.decoration);
                    ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins -= reward.price;
                    break;
                // The wildcard's coins are taken on selection; the card itself is queued later by
                // SelectCardForReward, with the browser starting at the first released set.
                case IslandRewardType.WildcardShiny:
                    currentlyViewingSetIndex = 0;
                    ToggleWildcardScreen(true);
                    ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins -= reward.price;
                    break;
            }
            RenderRewardScreen();
        }

        public void SelectCardForReward(PhysicalCard reward)
        {
            var reward2 = currentRewards.First(r => r.rewardType == IslandRewardType.WildcardShiny);

            // Queues the chosen browser card and returns to the reward list; the wildcard was
            // already marked sold and paid for in SelectReward.
            cardsToAddToMail.Add(reward);
            ToggleWildcardScreen(false);
            RenderRewardScreen();
        }

        private void UpdateRewardPricing()
        {
            // One shared price goes on every reward, sold ones included, from the number sold so
            // far: with one sold, all show 3.
            int soldCount = currentRewards.Count(r => r.sold);
            int currentPrice = rewardPricing[soldCount];

            foreach (IslandReward item in currentRewards)
            {
                item.price = currentPrice;
            }
        }

        private void RenderRewardScreen()
        {
            UpdateRewardPricing();
            // Ends as the last unsold reward's index, which gets controller focus and becomes the
            // target when moving up from continue.
            int indexToSelect = -1;

            for(int i = 0; i < rewardUiElements.Count; i++)
            {
                if(i < currentRewards.Count)
                {
                    rewardUiElements[i].gameObject.SetActive(true);
                    rewardUiElements[i].SetReward(currentRewards[i]);
                }
                else
                {
                    rewardUiElements[i].gameObject.SetActive(false);
                }

                if (i < currentRewards.Count && !currentRewards[i].sold)
                {
                    indexToSelect = i;
                }
            }

            // Continue appears only once something is bought, and is skipped in controller
            // navigation until then.
            var purchasedOne = currentRewards.Any(r => r.sold);
            continueButtonParent.SetActive(purchasedOne);
            continueButtonParent.GetComponent<ZenneTix.DirectionalSelectableForController>().skipOver = !purchasedOne;

            // When all rewards are sold focus goes to continue; otherwise indexToSelect points at
            // an unsold reward.
            if (currentRewards.All(r => r.sold))
            {
                ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(continueButtonParent.GetComponent<ZenneTix.DirectionalSelectableForController>());
            }
            else
            {
                ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(rewardUiElements[indexToSelect]);
                continueButtonParent.GetComponent<ZenneTix.DirectionalSelectableForController>().upSelectionObject = rewardUiElements[indexToSelect];
            }
        }

        public void ShowRewards()
        {
            dialogueUiBlocker.SetActive(true);
        }

        public void PopulateRewardsForIsland()
        {
            SaveUtility.SaveData saveData = SaveUtility.GetSavedData().saveSlots[SceneCommunicatorUtility.currentSaveIndex];
            // Marks decorations already owned in the save so GetDecorationsForRewards leaves them
            // out of the offers.
            if (saveData != null && saveData.ownedDecorations != null)
            {
                for (int i = 0; i < saveData.ownedDecorations.Length; i++)
                {
                    SaveUtility.SavedDecoration decoration = saveData.ownedDecorations[i];
                    Decoration fromName = GetDecorationFromSaved(decoration);
                    if (fromName != null)
                    {
                        fromName.SetOwned(true);
                    }
                }
            }

            decorationsToAddToMail = new List<Decoration>();
            cardsToAddToMail = new List<PhysicalCard>();

            currentRewards = new List<IslandReward>();
            // Up to two unowned decorations, one wildcard, then wildcards until there are three
            // offers: with one decoration left the list is decoration, wildcard, wildcard; with
            // none, three wildcards.
            foreach(Decoration decoration in GetDecorationsForRewards(2))
            {
                currentRewards.Add(new IslandReward
                {
                    rewardType = IslandRewardType.Decoration,
                    decoration = decoration
                });
            }
            for (int i = 0; i < 1; i++)
            {
                currentRewards.Add(new IslandReward
                {
                    rewardType = IslandRewardType.WildcardShiny
                });
            }

            while (currentRewards.Count < 3)
            {
                currentRewards.Add(new IslandReward
                {
                    rewardType = IslandRewardType.WildcardShiny
                });
            }
        }

        public void ToggleViewedSet(bool previous)
        {
            // Steps one set back or forward and clamps to the released sets, so pressing past
            // either end redraws the same set.
            currentlyViewingSetIndex += previous ? -1 : 1;

            if (currentlyViewingSetIndex < 0)
            {
                currentlyViewingSetIndex = 0;
            }

            if (currentlyViewingSetIndex >= releasedSets.Count)
            {
                currentlyViewingSetIndex = releasedSets.Count - 1;
            }

            RenderWildcardScreen();
        }

        private void Start()
        {
            // Loads the save's card prices and binder cards and the released sets that the
            // wildcard browser reads; outside the island scene these stay unset.
            if (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
            {
                var savedData = SaveUtility.GetSavedData()?.saveSlots[SceneCommunicatorUtility.currentSaveIndex];
                if (savedData?.binderCards != null && savedData.cardPrices != null)
                {
                    CardPriceManager.LoadCardPrices(savedData?.cardPrices);
                    playerCardsInBinder = savedData?.binderCards.ToList();
                }
                else
                {
                    Debug.LogError("Save game not loaded");
                }
                releasedSets = CardLibraryManager.GetReleasedSets();
            }
        }

        private Decoration GetDecorationFromSaved(SaveUtility.SavedDecoration savedDecoration)
        {
            // Matches by the Id assigned in Awake and falls back to the object name, returning
            // null when neither matches.
            var decoration = islandDecorations.FirstOrDefault(d => d.Id == savedDecoration.id);

            if (decoration == null)
            {
                decoration = islandDecorations.FirstOrDefault(d => d.name == savedDecoration.name);
            }

            return decoration;
        }

        private List<Decoration> GetDecorationsForRewards(int nToReturn)
        {
            // Works on a copy so removals leave islandDecorations intact, then drops trophies and
            // owned items, leaving only decorations that can be offered.
            List<Decoration> remainingDecorations = new List<Decoration>(islandDecorations);

            remainingDecorations.RemoveAll(d => d.islandFinalTrophy || d.islandTrophy);

            remainingDecorations.RemoveAll(d => d.GetOwned());

            ListUtility.Shuffle(remainingDecorations);

            List<Decoration> returningDecorations = new List<Decoration>();

            // Stops early when decorations run out, so fewer than nToReturn may come back.
            while (remainingDecorations.Count > 0 && returningDecorations.Count < nToReturn)
            {
                returningDecorations.Add(RandomUtility.PopRandomElementFromList(remainingDecorations));
            }

            return returningDecorations;
        }
    }
}
