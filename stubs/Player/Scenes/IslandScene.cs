// Stand-in for the Unity player: the cardGameIsland scene (the map, card battles, vending machine, deck, rules and rewards), built in code.
using System;
using System.Collections.Generic;
using System.Reflection;
using CardGameIsland;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using Yarn.Unity;
using ZenneTix;
using static Types;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildCardGameIsland()
        {
            GameObject managers = Managers(typeof(BalanceUtility), typeof(IslandManager), typeof(IslandInventoryManager), typeof(IslandDialogueManager), typeof(CgiTipsManager),
                typeof(CardGameLegendaryAbilityiesManager), typeof(LegendaryCardManager), typeof(CardGameArenaManagers), typeof(IslandMusicManager),
                typeof(DroneManager), typeof(IslandRewardsManagers), typeof(PauseManager), typeof(PlayerOptionsManager), typeof(InputManager),
                typeof(ControllerManager), typeof(CursorManager), typeof(AudioManager), typeof(TimerUtility), typeof(ScreenSizeUtility),
                typeof(ColourblindManager), typeof(LocalisedTMProUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            PauseMenu(managers, canvas);
            DialogueUI dialogueUi = DialogueBox(managers, canvas);
            NPCUtility npcs = Npcs(managers);
            Tooltip(Manager<CursorManager>(managers), canvas);
            Manager<BalanceUtility>(managers).cardValues = new List<BalanceUtility.GameBalanceEntry>
            {
                Balance("baseCommonPrice", 0.1f), Balance("baseUncommonPrice", 0.5f), Balance("baseRarePrice", 2.5f),
                Balance("randomPriceModifier", 0.1f), Balance("poorConditionPriceModifier", 0.5f), Balance("shinyPriceModifier", 3f),
            };
            Manager<ControllerManager>(managers).cursorCanvas = Manager<CursorManager>(managers).cursorObject;
            // Here only for its list of legendary cards: the component is off, as claiming a legendary is the shop's.
            var legendaries = Manager<LegendaryCardManager>(managers);
            legendaries.enabled = false;
            legendaries.legendaryCards = LegendaryCards();
            legendaries.legendaryCards.ForEach(l => legendaries.legendaryCardMaterialMappings.Add(new LegendaryCardManager.LegendaryCardMaterialMapping { legendaryCardUnlock = l.unlockCondition, sprite = Sprite.Create(null, new Rect(), Vector2.zero) }));

            var island = Manager<IslandManager>(managers);
            island.textAccessor = TextAccessor();
            island.blackoutParent = UiObj("IslandBlackout", canvas);
            island.blackoutAnimation = Add<UIElementAnimate>(island.blackoutParent);
            island.introScenery = UiObj("IntroScenery", canvas, false);

            // Each state's managers sit under a parent of their own that the island manager switches on and off, with what they show.
            island.islandMapManagers = Obj("IslandMapManagers", managers);
            island.viewDeckManagers = Obj("ViewDeckManagers", managers);
            island.vendingMachineManagers = Obj("VendingMachineManagers", managers);
            island.campfireManagers = Obj("CampfireManagers", managers);
            island.cardGameManagers = Obj("CardGameManagers", managers);
            island.rulesManagers = Obj("RulesManagers", managers);

            var inventory = Manager<IslandInventoryManager>(managers);
            GameObject coins = UiObj("IslandCoins", canvas);
            inventory.coinCount = Text("CoinCount", coins, "x0");
            inventory.deltaCoinCount = Text("DeltaCoinCount", coins, "", false);
            inventory.tokenCount = Text("WarlockTokenCount", coins, "x0");
            inventory.notEnoughCoinsAnim = Text("NotEnoughCoins", coins, "Not enough coins!", false).gameObject;
            GameObject inventoryUi = UiObj("MapInventory", canvas);

            IslandMap(managers, island.islandMapManagers, canvas, inventoryUi);
            VendingMachine(island.vendingMachineManagers, canvas);
            ViewDeck(island.viewDeckManagers, canvas);
            Campfire(island.campfireManagers, canvas);
            Rules(island.rulesManagers, canvas);
            CardGame(managers, island.cardGameManagers, canvas, inventory);
            Rewards(managers, canvas);
            IslandDialogues(managers, dialogueUi, npcs);

            var music = Manager<IslandMusicManager>(managers);
            music.sourceToUse = Add<AudioSource>(music.gameObject);
            // These clips are bare objects with only a name and no sample data. Unity's own
            // AudioClip has no public constructor: a clip there comes from an imported asset or
            // from AudioClip.Create.
            music.musicTracks = new List<AudioClip> { new AudioClip { name = "CardBattleMusic1" }, new AudioClip { name = "CardBattleMusic2" } };

            Blanks(Manager<DroneManager>(managers), Obj("Drone", managers));
            var drone = Manager<DroneManager>(managers);
            foreach (DroneManager.DroneRoutine routine in Enum.GetValues(typeof(DroneManager.DroneRoutine)))
            {
                drone.routinePoints.Add(new DroneManager.DroneRoutinePoint { routine = routine, point = Obj(routine.ToString(), drone.drone.gameObject).transform });
            }

            var arenas = Manager<CardGameArenaManagers>(managers);
            foreach (CardGameArenaManagers.ArenaType arena in Enum.GetValues(typeof(CardGameArenaManagers.ArenaType)))
            {
                arenas.mappings.Add(new CardGameArenaManagers.ArenaTypeMapping { type = arena, toEnableForArena = new List<GameObject> { Obj(arena + "Arena", island.cardGameManagers, false) } });
            }
        }

        // The map: nodes joined as the map's code walks them, from the start to the final battle.
        static void IslandMap(GameObject managers, GameObject parent, GameObject canvas, GameObject inventoryUi)
        {
            var map = Add<IslandMapManager>(Obj("IslandMapManager", parent));
            GameObject mapUi = UiObj("Map", parent);
            map.mapMovementParent = mapUi.transform;
            map.nodesParent = UiObj("Nodes", mapUi).transform;
            map.playerIndicator = UiObj("PlayerIndicator", mapUi);
            map.playerSprite = Add<UnityEngine.UI.Image>(map.playerIndicator);
            map.playerInventory = inventoryUi;
            map.saveGameNotification = Text("SaveGameNotification", mapUi, "", false);
            map.backButton = Button<IslandBackButtonHandler>("MapBackButton", mapUi, false).gameObject;
            map.viewDeckButton = Button<IslandViewDeckButtonHandler>("ViewDeckButton", mapUi, false).gameObject;
            map.viewRulesButton = Button<GenericUIButton>("ViewRulesButton", mapUi, false).gameObject;
            map.toEnableForState = new List<Transform> { mapUi.transform };
            map.battleNodeTypes = new List<IslandNodeCollider.IslandNodeType> { IslandNodeCollider.IslandNodeType.BattleBrain, IslandNodeCollider.IslandNodeType.BattleBraun, IslandNodeCollider.IslandNodeType.BattleBeauty };
            map.mysteryNodeTypes = new List<IslandNodeCollider.IslandNodeType> { IslandNodeCollider.IslandNodeType.Shop, IslandNodeCollider.IslandNodeType.Campfire };
            foreach (IslandNodeCollider.IslandNodeType type in Enum.GetValues(typeof(IslandNodeCollider.IslandNodeType)))
            {
                map.iconMapping.Add(new IslandMapManager.MapIconMapping { nodeType = type, icon = Sprite.Create(null, new Rect(), Vector2.zero) });
            }

            var island = Manager<IslandManager>(managers);
            UnityEventTools.AddPersistentListener(map.viewDeckButton.GetComponent<GenericUIButton>().selectEvent, island.ViewDeckState);
            UnityEventTools.AddPersistentListener(map.viewRulesButton.GetComponent<GenericUIButton>().selectEvent, () => island.ViewRulesState(false));
            UnityEventTools.AddPersistentListener(map.backButton.GetComponent<GenericUIButton>().selectEvent, island.ReturnToStoredState);

            IslandNodeCollider start = Node(map, "StartNode", IslandNodeCollider.IslandNodeType.StartingNode, "");
            start.startingNode = true;
            IslandNodeCollider firstBattle = Node(map, "FirstBattleNode", IslandNodeCollider.IslandNodeType.BattleNoModifier, "Kevin");
            firstBattle.scoreToWin = 5;
            IslandNodeCollider shop = Node(map, "ShopNode", IslandNodeCollider.IslandNodeType.Shop, "");
            IslandNodeCollider campfire = Node(map, "CampfireNode", IslandNodeCollider.IslandNodeType.Campfire, "");
            IslandNodeCollider mystery = Node(map, "MysteryNode", IslandNodeCollider.IslandNodeType.Mystery, "");
            IslandNodeCollider freeCard = Node(map, "FreeCardNode", IslandNodeCollider.IslandNodeType.FreeCard, "");
            IslandNodeCollider battle = Node(map, "BattleNode", IslandNodeCollider.IslandNodeType.Battle, "Kei");
            IslandNodeCollider final = Node(map, "FinalBattleNode", IslandNodeCollider.IslandNodeType.FinalBattle, "Declan O'Regan");
            start.nextNodes = new List<IslandNodeCollider> { firstBattle };
            firstBattle.nextNodes = new List<IslandNodeCollider> { shop, campfire, mystery };
            shop.nextNodes = new List<IslandNodeCollider> { campfire };
            campfire.nextNodes = new List<IslandNodeCollider> { freeCard };
            mystery.nextNodes = new List<IslandNodeCollider> { freeCard };
            freeCard.nextNodes = new List<IslandNodeCollider> { battle };
            battle.nextNodes = new List<IslandNodeCollider> { final };

            var tips = Manager<CgiTipsManager>(managers);
            tips.tipParent = UiObj("Tip", mapUi, false);
            tips.nodeTextUi = Text("TipText", tips.tipParent, "");
            tips.nodes = new List<IslandNodeCollider>(map.nodesParent.GetComponentsInChildren<IslandNodeCollider>());
        }

        static IslandNodeCollider Node(IslandMapManager map, string name, IslandNodeCollider.IslandNodeType type, string opponent)
        {
            var node = Button<IslandNodeCollider>(name, map.nodesParent.gameObject);
            node.nodeType = type;
            node.opponentName = opponent;
            node.icon = Add<UnityEngine.UI.Image>(node.gameObject);
            node.modifierIcon = Add<UnityEngine.UI.Image>(UiObj("ModifierIcon", UiObj("Modifier", node.gameObject)));
            node.selectableBlocker = UiObj("Selectable", node.gameObject, false);
            node.arrivalAnimation = UiObj("Arrived", node.gameObject, false);
            node.descriptionText = Text("Description", node.gameObject, "");
            return node;
        }

        static void VendingMachine(GameObject parent, GameObject canvas)
        {
            var vending = Add<IslandVendingMachineManager>(Obj("IslandVendingMachineManager", parent));
            GameObject ui = UiObj("VendingMachine", parent);
            vending.toEnableForState = new List<Transform> { ui.transform };
            vending.itemUi = Add<VendingMachineItemUiHandler>(UiObj("Item", ui));
            vending.itemUi.soldParent = Text("Sold", vending.itemUi.gameObject, "SOLD", false).gameObject;
            vending.itemUi.cardImageHandler = CardImage("Card", UiObj("CardParent", vending.itemUi.gameObject));
            vending.priceUiParent = UiObj("PriceParent", ui).transform;
            vending.priceUi = Text("Price", vending.priceUiParent.gameObject, "");
            vending.leftArrow = Add<UnityEngine.UI.Image>(Button<GenericUIButton>("PreviousItemButton", ui).gameObject);
            vending.rightArrow = Add<UnityEngine.UI.Image>(Button<GenericUIButton>("NextItemButton", ui).gameObject);
            UnityEventTools.AddPersistentListener(vending.leftArrow.GetComponent<GenericUIButton>().selectEvent, () => vending.SwitchViewingItem(false));
            UnityEventTools.AddPersistentListener(vending.rightArrow.GetComponent<GenericUIButton>().selectEvent, () => vending.SwitchViewingItem(true));
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("BuyButton", ui).selectEvent, vending.TryBuyCurrentItem);
            vending.backButton = Button<IslandBackButtonHandler>("VendingBackButton", ui);
            UnityEventTools.AddPersistentListener(vending.backButton.selectEvent, () => ManagerUtility.GetManager<IslandMapManager>().ReturnToMap());
            // The arrows either side of the item, the buy and back buttons below it
            GenericUIButton[] vendingButtons = ui.GetComponentsInChildren<GenericUIButton>();
            PadLinks(true, vendingButtons[0], vendingButtons[1]);
            PadLinks(false, vendingButtons[1], vendingButtons[2], vendingButtons[3]);
        }

        static void ViewDeck(GameObject parent, GameObject canvas)
        {
            var viewDeck = Add<IslandViewDeckManager>(Obj("IslandViewDeckManager", parent));
            GameObject ui = UiObj("Deck", canvas);
            viewDeck.toEnableForState = new List<GameObject> { ui };
            viewDeck.scrollContainer = Add<ScrollContainerLogic>(UiObj("DeckScroll", ui));
            viewDeck.scrollContainer.scrollingSectionObject = viewDeck.scrollContainer.gridLayoutObject = UiObj("DeckCards", viewDeck.scrollContainer.gameObject);
            Add<UnityEngine.UI.GridLayoutGroup>(viewDeck.scrollContainer.gridLayoutObject).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            Blanks(viewDeck.scrollContainer, viewDeck.scrollContainer.gameObject);

            viewDeck.cardPrefab = EngineHost.MakeAsset(UiObj("DeckCard"));
            CardImage("Card", viewDeck.cardPrefab);
            viewDeck.removeCardPrefab = EngineHost.MakeAsset(UiObj("RemovableDeckCard"));
            CardImage("Card", Button<GenericUIButton>("RemoveCardButton", viewDeck.removeCardPrefab).gameObject);

            viewDeck.backButton = Button<IslandBackButtonHandler>("DeckBackButton", ui, false).gameObject;
            UnityEventTools.AddPersistentListener(viewDeck.backButton.GetComponent<GenericUIButton>().selectEvent, () => ManagerUtility.GetManager<IslandMapManager>().ReturnToMap());
            var viewMap = Button<IslandViewMapButtonHandler>("ViewMapButton", ui);
            UnityEventTools.AddPersistentListener(viewMap.selectEvent, () => ManagerUtility.GetManager<IslandMapManager>().PreviewMap());
            PadLinks(true, viewMap, viewDeck.backButton.GetComponent<GenericUIButton>());
        }

        static void Campfire(GameObject parent, GameObject canvas)
        {
            var campfire = Add<CampfireManager>(Obj("CampfireManager", parent));
            GameObject ui = UiObj("Campfire", parent);
            campfire.toEnableForState = new List<Transform> { ui.transform };
            for (int i = 1; i <= 4; i++)
            {
                var option = Button<GenericUIButton>("CampfireOption" + i, ui);
                Text("OptionText", option.gameObject, "");
                campfire.optionButtons.Add(option);
            }
        }

        // The rulebook: its pages turn with the shoulders; back closes it.
        static void Rules(GameObject parent, GameObject canvas)
        {
            var rules = Add<IslandRulesManager>(Obj("IslandRulesManager", parent));
            rules.uiParent = UiObj("Rulebook", parent);
            rules.pageParent = UiObj("Pages", rules.uiParent);
            string[] pages = { "Play creatures and supports in your main phase", "Attack in the combat phase: ability, then power, wins", "The first to the trophy score wins" };
            for (int i = 0; i < pages.Length; i++)
            {
                Text("Page" + (i + 1), rules.pageParent, pages[i]);
            }
            rules.buttonsParent = UiObj("RulebookButtons", rules.uiParent);
            rules.nextPageButton = Button<GenericUIButton>("NextPageButton", rules.buttonsParent).gameObject;
            rules.previousPageButton = Button<GenericUIButton>("PreviousPageButton", rules.buttonsParent).gameObject;
            UnityEventTools.AddPersistentListener(rules.nextPageButton.GetComponent<GenericUIButton>().selectEvent, () => rules.TogglePage(true));
            UnityEventTools.AddPersistentListener(rules.previousPageButton.GetComponent<GenericUIButton>().selectEvent, () => rules.TogglePage(false));
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("CloseRulebookButton", rules.buttonsParent).selectEvent, rules.QuitRulesState);
            PadLinks(true, rules.buttonsParent.GetComponentsInChildren<GenericUIButton>());
            rules.pageCount = Text("PageCount", rules.uiParent, "");
            rules.speechBubble = UiObj("MarloweSpeechBubble", rules.uiParent, false);
            rules.marloweWiggle = Add<UIElementAnimate>(UiObj("Marlowe", rules.uiParent));
        }

        // The battle: the board's card spots, decks and piles on the table, the hand, phase and battle buttons on the canvas.
        static void CardGame(GameObject managers, GameObject parent, GameObject canvas, IslandInventoryManager inventory)
        {
            var game = Add<CardGameManager>(Obj("CardGameManager", parent));
            var ui = Add<CardGameUiManager>(Obj("CardGameUiManager", parent));
            var ai = Add<CardGameAiManager>(Obj("CardGameAiManager", parent));
            Add<CardBattleManager>(Obj("CardBattleManager", parent));
            var tutorial = Add<CardGameTutorialManager>(Obj("CardGameTutorialManager", parent));
            var legendary = Manager<CardGameLegendaryAbilityiesManager>(managers);
            var island = Manager<IslandManager>(managers);

            GameObject board = Obj("Board", parent);
            game.toToggleForState = new List<GameObject> { board };
            GameObject battleUi = UiObj("CardGameUi", canvas);
            Manager<IslandDialogueManager>(managers).cardGameUiParent = battleUi;

            ui.gameUiParent = UiObj("BattleUi", battleUi);
            ui.nextPhaseButton = Button<GenericUIButton>("NextPhaseButton", ui.gameUiParent, false).gameObject;
            ui.nextPhaseButtonText = Text("Text", ui.nextPhaseButton, "");
            UnityEventTools.AddPersistentListener(ui.nextPhaseButton.GetComponent<GenericUIButton>().selectEvent, game.NextGameState);
            ui.passBattleButton = Button<GenericUIButton>("PassButton", ui.gameUiParent, false).gameObject;
            UnityEventTools.AddPersistentListener(ui.passBattleButton.GetComponent<GenericUIButton>().selectEvent, ui.PlayerPassBattleTurn);
            ui.cancelButton = Button<GenericUIButton>("CancelButton", ui.gameUiParent, false).gameObject;
            UnityEventTools.AddPersistentListener(ui.cancelButton.GetComponent<GenericUIButton>().selectEvent, ui.CancelCurrentAction);
            ui.mangoButtonParent = Button<GenericUIButton>("MangoButton", ui.gameUiParent, false).gameObject;
            ui.mangoButtonText = Text("Text", ui.mangoButtonParent, "Mango");
            UnityEventTools.AddPersistentListener(ui.mangoButtonParent.GetComponent<GenericUIButton>().selectEvent, ui.ToggleMangoMode);
            ui.mangoUiParent = UiObj("Mango", ui.gameUiParent, false);
            ui.mangoConfirmButton = Button<GenericUIButton>("MangoConfirmButton", ui.mangoUiParent, false).gameObject;
            UnityEventTools.AddPersistentListener(ui.mangoConfirmButton.GetComponent<GenericUIButton>().selectEvent, ui.ConfirmMangoAction);
            ui.mangoCancelButton = Button<GenericUIButton>("MangoCancelButton", ui.mangoUiParent);
            UnityEventTools.AddPersistentListener(ui.mangoCancelButton.selectEvent, ui.CancelMangoMode);
            for (int i = 1; i <= 2; i++)
            {
                GameObject mangoCard = UiObj("MangoCard" + i, ui.mangoUiParent, false);
                CardImage("Card", mangoCard);
                ui.mangoCards.Add(mangoCard);
            }
            ui.viewRulesButton = Button<GenericUIButton>("BattleRulesButton", ui.gameUiParent, false);
            UnityEventTools.AddPersistentListener(ui.viewRulesButton.selectEvent, () => island.ViewRulesState(true));
            PadLinks(false, ui.nextPhaseButton.GetComponent<GenericUIButton>(), ui.passBattleButton.GetComponent<GenericUIButton>(), ui.cancelButton.GetComponent<GenericUIButton>(),
                ui.mangoButtonParent.GetComponent<GenericUIButton>(), ui.viewRulesButton);
            PadLinks(true, ui.mangoConfirmButton.GetComponent<GenericUIButton>(), ui.mangoCancelButton);
            ui.playerIndicatorText = Text("TurnText", ui.gameUiParent, "");
            ui.phaseIndicatorText = Text("PhaseText", ui.gameUiParent, "");
            Add<UIElementAnimate>(ui.playerIndicatorText.gameObject);
            Add<UIElementAnimate>(ui.phaseIndicatorText.gameObject);
            ui.turnIndicatorParent = UiObj("TurnIndicator", ui.gameUiParent, false);
            Add<UIElementAnimate>(ui.turnIndicatorParent);
            Text("Text", ui.turnIndicatorParent, "");
            ui.trophiesToWinUi = Text("TrophiesToWin", ui.gameUiParent, "");
            inventory.cardGameTokenCount = Text("BattleWarlockTokenCount", ui.gameUiParent, "x0");
            ui.battleStatusText = UiObj("BattleStatus", ui.gameUiParent, false);
            Text("Text", ui.battleStatusText, "");
            ui.battleTiedPromptBox = UiObj("BattlePrompt", ui.gameUiParent, false);
            Text("Text", ui.battleTiedPromptBox, "");
            ui.reshuffleUiIndicator = UiObj("Reshuffle", ui.gameUiParent, false);
            Text("Text", ui.reshuffleUiIndicator, "");
            ui.drawCardsText = Text("DrawCards", ui.drawCardsParent = UiObj("DrawCardsParent", ui.gameUiParent, false), "").gameObject;
            Add<UIElementAnimate>(ui.drawCardsText);
            ui.selectSupportTypeParent = UiObj("SupportChoice", ui.gameUiParent, false).transform;
            ui.selectSupportPowerText = Text("SupportPower", ui.selectSupportTypeParent.gameObject, "");
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("SupportAsPowerButton", ui.selectSupportTypeParent.gameObject).selectEvent, ui.SelectSupportAsPower);
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("SupportAsAbilityButton", ui.selectSupportTypeParent.gameObject).selectEvent, ui.SelectSupportAsAbility);
            PadLinks(true, ui.selectSupportTypeParent.GetComponentsInChildren<GenericUIButton>());
            ui.hoverCard = UiObj("HoverCard", ui.gameUiParent, false);
            Add<UIElementAnimate>(UiObj("Animate", ui.hoverCard));
            Blanks(Add<BattlingCardElements>(ui.hoverCard), ui.hoverCard);

            ui.legendaryButtonParent = UiObj("LegendaryButtons", ui.gameUiParent, false);
            legendary.useAbilityButton = Button<GenericUIButton>("UseLegendaryButton", ui.legendaryButtonParent);
            UnityEventTools.AddPersistentListener(legendary.useAbilityButton.selectEvent, () => legendary.ToggleConfirmUseLegendary(true));
            ui.confirmLegendaryButtonParent = UiObj("ConfirmLegendary", ui.legendaryButtonParent);
            legendary.confirmUseAbilityButton = Button<GenericUIButton>("ConfirmLegendaryButton", ui.confirmLegendaryButtonParent, false);
            UnityEventTools.AddPersistentListener(legendary.confirmUseAbilityButton.selectEvent, legendary.UseCurrentLegendaryAbility);
            legendary.backButton = Button<GenericUIButton>("CancelLegendaryButton", ui.confirmLegendaryButtonParent, false);
            UnityEventTools.AddPersistentListener(legendary.backButton.selectEvent, () => legendary.ToggleConfirmUseLegendary(false));
            PadLinks(true, legendary.confirmUseAbilityButton, legendary.backButton);
            legendary.legendaryName = Text("LegendaryName", ui.legendaryButtonParent, "");
            legendary.legendaryDescription = Text("LegendaryDescription", ui.legendaryButtonParent, "");
            legendary.legendaryAnimationParent = UiObj("LegendaryAnimation", ui.gameUiParent, false);
            Blanks(legendary, ui.gameUiParent);
            legendary.abilityMappings = new List<CardGameLegendaryAbilityiesManager.LegendaryCardAbilityMapping>
            {
                Ability(LegendaryCardUnlock.GivenByPhantomMask, "Discards all creatures"),
                Ability(LegendaryCardUnlock.TalkToPostie, "Discards all supports"),
                Ability(LegendaryCardUnlock.FillAllDecorationSlots, "Swaps player and opponent decks"),
                Ability(LegendaryCardUnlock.MakeLotsOfMoney, "Upgrades all creatures and supports"),
                Ability(LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard, "Adds five weak cards to hand"),
                Ability(LegendaryCardUnlock.GenerouslyFillARequest, "Reverses the arena power"),
            };

            // The results: the game's end with its button, and the reward to claim after a win (beside the battle's UI, which the talk after a win hides).
            ui.gameResultsParent = UiObj("GameResults", canvas, false);
            ui.gameFinishedParent = UiObj("GameFinished", ui.gameResultsParent, false);
            ui.battleResultTitle = Text("ResultTitle", ui.gameFinishedParent, "");
            ui.finalPlayerTrophies = Text("PlayerTrophies", ui.gameFinishedParent, "");
            ui.finalOpponentTrophies = Text("OpponentTrophies", ui.gameFinishedParent, "");
            ui.finishGameButton = Button<GenericUIButton>("FinishGameButton", ui.gameFinishedParent);
            ui.finishGameButtonText = Text("Text", ui.finishGameButton.gameObject, "");
            ui.claimRewardParent = UiObj("ClaimReward", canvas, false);
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("ClaimCoinButton", ui.claimRewardParent).selectEvent, () => ui.ClaimReward(false));
            UnityEventTools.AddPersistentListener(Button<GenericUIButton>("ClaimWarlockTokenButton", ui.claimRewardParent).selectEvent, () => ui.ClaimReward(true));
            PadLinks(true, ui.claimRewardParent.GetComponentsInChildren<GenericUIButton>());
            ui.finalBlowParent = UiObj("FinalBlow", battleUi, false);

            // The battle between two creatures: each side's card, and the winner's, loser's and draw's displays.
            ui.battleInfoDisplayParent = UiObj("BattleInfo", battleUi, false).transform;
            ui.battleWinnerElements = Elements("Winner", ui.battleInfoDisplayParent.gameObject, 1);
            ui.battleLoserElementsPlayer = Elements("PlayerLoser", ui.battleInfoDisplayParent.gameObject, 3);
            ui.battleLoserElementsOpponent = Elements("OpponentLoser", ui.battleInfoDisplayParent.gameObject, 3);
            ui.battleDrawElements = UiObj("Draw", ui.battleInfoDisplayParent.gameObject, false);
            ui.battleDrawCardsParent = UiObj("DrawCards", ui.battleDrawElements);
            ui.battleDrawElementsPlayer = Elements("PlayerDraw", ui.battleDrawCardsParent, 1);
            ui.battleDrawElementsOpponent = Elements("OpponentDraw", ui.battleDrawCardsParent, 1);

            ui.creatureDropAreaCollider = DropArea("CreatureDropArea", board, true);
            ui.supportDropAreaCollider = DropArea("SupportDropArea", board, false);
            ui.creatureDropAreaHighlight = ui.creatureDropAreaCollider.GetComponent<CardGameDropArea>().areaHoverIndicator;
            ui.supportDropAreaHighlight = ui.supportDropAreaCollider.GetComponent<CardGameDropArea>().areaHoverIndicator;
            Side(ui.playerUiElements, "Player", board, ui.gameUiParent, ui.battleInfoDisplayParent.gameObject, true);
            Side(ui.opponentUiElements, "Opponent", board, ui.gameUiParent, ui.battleInfoDisplayParent.gameObject, false);

            // A card in the hand: the collider the player points at and drags, over the card's face.
            ui.cardInHandPrefab = EngineHost.MakeAsset(UiObj("HandCard"));
            var handCard = Add<CardInHandCollider>(ui.cardInHandPrefab);
            handCard.canBeSelected = true;
            handCard.imageHandler = CardImage("Card", UiObj("CardImage", ui.cardInHandPrefab));
            handCard.mangoIndicator = UiObj("MangoIndicator", ui.cardInHandPrefab, false);
            ui.draggingCardObject = CardImage("DraggingCard", battleUi);
            ui.draggingCardObject.gameObject.SetActive(false);

            ai.opponentThinkingIndicator = UiObj("OpponentThinking", ui.gameUiParent, false);
            Blanks(ui, board);
            // The first battle's steps, and a word for each phase after it
            tutorial.mainTutorialText = Text("TutorialText", ui.gameUiParent, "");
            tutorial.tutorialMessages = new List<CardGameTutorialManager.CardGameTutorialMessage>
            {
                Step(CardGameTutorialManager.UniqueTutorialCondition.PlayFirstCreature, "Drag a card from your hand to the creature area"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.PlayFirstSupports, "Now drag a card of the same colour to the support area"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.GoToBattlePhase, "Go to the Combat Phase to attack"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.OpponentsTurn, "Your opponent is playing their turn"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.EndBattlePhase, "Every creature has attacked: end your turn"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.DraggingCard, "Drop the card on the creature or support area"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.MangoExplanation, "Pick 2 cards to discard and draw a new one"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.WarlockAbilityExplanation, "Spend a Warlock Token to use your Legendary's ability"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.None, "Play creatures and supports from your hand"),
                Step(CardGameTutorialManager.UniqueTutorialCondition.None, "Select one of your creatures to attack", CardGameManager.CardGameState.Battle, CardGameUiManager.CardBattleUiState.WaitingForPlayerToPickAttackingCreature),
                Step(CardGameTutorialManager.UniqueTutorialCondition.None, "Select the creature to attack", CardGameManager.CardGameState.Battle, CardGameUiManager.CardBattleUiState.WaitingForPlayerToPickOpponentCreature),
                Step(CardGameTutorialManager.UniqueTutorialCondition.None, "Select a support of the same colour, or pass", CardGameManager.CardGameState.Battle, CardGameUiManager.CardBattleUiState.WaitingForPlayerToPickSupport),
            };
            Blanks(tutorial, ui.gameUiParent);
        }

        // One side of the table: deck, discard and trophy piles (each a hidden card to copy), five creature and five support
        // spots, the opponent's hand, the portrait and the trophy bar.
        static void Side(CardGameUiManager.CardGamePlayerUiElements side, string who, GameObject board, GameObject gameUi, GameObject battleInfo, bool player)
        {
            side.deckParent = Pile(who + "Deck", board);
            side.discardParent = Pile(who + "Discard", board);
            side.trophyParent = Pile(who + "Trophies", board);
            side.deckCount = Add<TextMeshPro>(Obj(who + "DeckCount", board));
            side.deckShadow = Obj(who + "DeckShadow", board);
            side.handUiParent = UiObj(player ? "Hand" : "OpponentHand", gameUi).transform;
            side.offscreenHandPosition = Obj(who + "OffscreenHand", board).transform;
            for (int i = 1; i <= 5; i++)
            {
                side.creatureCards.Add(Spot(who + "Creature" + i, board, player, false));
                side.supportCards.Add(Spot(who + "Support" + i, board, player, true));
            }
            for (int i = 1; i <= 10 && !player; i++)
            {
                GameObject card = Obj("OpponentHandCard" + i, board, false);
                Blanks(Add<WorldCardHandler>(card), card);
                Add<WorldObjectAnimate>(card);
                side.opponentHandCards.Add(card);
            }
            side.creatureDropArea = Add<SpriteRenderer>(Obj(who + "CreatureArea", board, false));
            side.supportDropArea = Add<SpriteRenderer>(Obj(who + "SupportArea", board, false));
            side.npcSpawnPosition = Obj(who + "Npc", board).transform;
            GameObject portrait = UiObj(who + "Portrait", gameUi);
            side.portraitImages.Add(Add<UnityEngine.UI.Image>(portrait));
            side.finalBlowPortrait = UiObj(who + "FinalBlowPortrait", gameUi, false);
            Add<UIElementAnimate>(side.finalBlowPortrait);
            side.finalBlowImages.Add(Add<UnityEngine.UI.Image>(UiObj("Image", side.finalBlowPortrait)));
            side.trophyBar = (RectTransform)UiObj(who + "TrophyBar", gameUi).transform;
            side.trophyTextPosition = (RectTransform)Text(who + "TrophyCount", side.trophyBar.gameObject, "0").transform;
            side.trophyTextMinPosition = (RectTransform)UiObj("Min", side.trophyBar.gameObject).transform;
            side.trophyDelta = UiObj(who + "TrophyDelta", gameUi, false);
            Text("Text", side.trophyDelta, "");
            side.battlingCardElements = Elements(who + "Battling", battleInfo, 0);
            side.battlingCardElementsFinalAnimation = Elements(who + "BattlingFinal", battleInfo, 0);
            side.supportSpeechBubbleParent = Add<UIElementAnimate>(UiObj(who + "SupportBubble", gameUi, false));
            side.supportSpeechBubbleCard = CardImage("Card", side.supportSpeechBubbleParent.gameObject);
            side.supportSpeechBubbleAbility = Add<UnityEngine.UI.Image>(UiObj("Ability", side.supportSpeechBubbleParent.gameObject));
            side.supportSpeechBubblePower = Text("Power", side.supportSpeechBubbleParent.gameObject, "");
            foreach (string indicator in new[] { "battleWinningIndicator", "battleBannerAbilityWinningIndicator", "battleBannerPowerWinningIndicator" })
            {
                GameObject go = UiObj(who + indicator.Substring(6), battleInfo, false);
                Add<UIElementAnimate>(go);
                Set(side, indicator, go);
            }
            Blanks(side, UiObj(who + "BattleUi", battleInfo));
        }

        // A pile on the table: its first child is the hidden card that each card in the pile copies.
        static Transform Pile(string name, GameObject board)
        {
            GameObject pile = Obj(name, board);
            GameObject card = Obj("Card", pile, false);
            Blanks(Add<WorldCardHandler>(card), card);
            Add<WorldObjectAnimate>(card);
            return pile.transform;
        }

        // A spot a played card takes on the table, which the player points at to attack, defend or support.
        static GameObject Spot(string name, GameObject board, bool player, bool support)
        {
            GameObject spot = Obj(name, board);
            spot.tag = "RoomObject";
            Add<BoxCollider>(spot);
            var handler = Add<PlayingCardHandler>(spot);
            handler.playerCard = player;
            handler.support = support;
            handler.cardOnTable = Obj("CardOnTable", spot);
            Blanks(Add<WorldCardHandler>(handler.cardOnTable), handler.cardOnTable);
            Add<WorldObjectAnimate>(handler.cardOnTable);
            foreach (string part in new[] { "shadow", "hoverIndicatorWithSelection", "sword" })
            {
                GameObject go = Obj(part, spot, false);
                Add<WorldObjectAnimate>(go);
                Set(handler, part, go);
            }
            handler.powerStickerText = Add<TextMeshPro>(Obj("Power", Obj("PowerSticker", spot, false)));
            handler.canvasPoint = (RectTransform)UiObj("CanvasPoint", spot).transform;
            Blanks(handler, spot);
            foreach (Transform child in spot.transform)
            {
                child.gameObject.SetActive(child.gameObject == handler.cardOnTable);
            }
            return spot;
        }

        static BoxCollider DropArea(string name, GameObject board, bool creatures)
        {
            GameObject area = Obj(name, board);
            area.tag = "RoomObject";
            var drop = Add<CardGameDropArea>(area);
            drop.creatures = creatures;
            drop.worldColliderSelection = true;
            drop.noSpaceIndicator = Obj("NoSpace", area, false);
            drop.areaHoverIndicator = Obj("Hover", area, false);
            return Add<BoxCollider>(area);
        }

        // The card shown in a battle, with its power and ability stickers, nested as deep as the battle display holds it.
        static BattlingCardElements Elements(string name, GameObject parent, int depth)
        {
            for (int i = 0; i < depth; i++)
            {
                parent = UiObj(i == 0 ? name + "Display" : "Frame", parent, i != 0);
            }
            var elements = Add<BattlingCardElements>(UiObj(name, parent));
            elements.powerStickerParent = UiObj("PowerSticker", elements.gameObject, false);
            elements.powerStickerAmount = Text("Power", elements.powerStickerParent, "");
            elements.abilityStickerParent = UiObj("AbilitySticker", elements.gameObject, false);
            elements.abilityStickerIcon = Add<UnityEngine.UI.Image>(UiObj("Ability", elements.abilityStickerParent));
            elements.cardImageHandler = CardImage("Card", elements.gameObject);
            return elements;
        }


        // The cursor's tooltip (title, body, stats) and the card that follows it over the island's cards.
        static void Tooltip(CursorManager cursor, GameObject canvas)
        {
            cursor.tooltipContainer = UiObj("Tooltip", canvas, false);
            foreach (string part in new[] { "Body", "Title", "StatsNames", "StatsValues" })
            {
                GameObject container = UiObj("Tooltip" + part, cursor.tooltipContainer);
                Add<TextMeshProUGUI>(container);
                Set(cursor, "tooltip" + part + (part.StartsWith("Stats") ? "Object" : "ContainerObject"), container);
            }
            cursor.tooltipBodyTextObject = cursor.tooltipBodyContainerObject;
            cursor.tooltipTitleTextObject = cursor.tooltipTitleContainerObject;
            cursor.cardHoverClone = Add<CardHoverCloneHandler>(UiObj("CardHoverClone", canvas));
            Blanks(cursor.cardHoverClone, cursor.cardHoverClone.gameObject);
        }

        static CardGameLegendaryAbilityiesManager.LegendaryCardAbilityMapping Ability(LegendaryCardUnlock legendary, string description)
        {
            return new CardGameLegendaryAbilityiesManager.LegendaryCardAbilityMapping { legendaryType = legendary, abilityDescription = description };
        }

        // The six legendary cards, each named after what it stands for.
        public static List<LegendaryCard> LegendaryCards()
        {
            return new List<LegendaryCard>
            {
                new LegendaryCard { name = "Knowledge", unlockCondition = LegendaryCardUnlock.GivenByPhantomMask },
                new LegendaryCard { name = "Friendship", unlockCondition = LegendaryCardUnlock.TalkToPostie },
                new LegendaryCard { name = "Vanity", unlockCondition = LegendaryCardUnlock.FillAllDecorationSlots },
                new LegendaryCard { name = "Hunger", unlockCondition = LegendaryCardUnlock.MakeLotsOfMoney },
                new LegendaryCard { name = "Fairness", unlockCondition = LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard },
                new LegendaryCard { name = "Karma", unlockCondition = LegendaryCardUnlock.GenerouslyFillARequest },
            };
        }

        static BalanceUtility.GameBalanceEntry Balance(string name, float value)
        {
            return new BalanceUtility.GameBalanceEntry { name = name, type = BalanceUtility.GameBalanceValueType.Float, floatValue = value };
        }

        static CardGameTutorialManager.CardGameTutorialMessage Step(CardGameTutorialManager.UniqueTutorialCondition condition, string message,
            CardGameManager.CardGameState state = CardGameManager.CardGameState.MainPhase, CardGameUiManager.CardBattleUiState battleState = default)
        {
            return new CardGameTutorialManager.CardGameTutorialMessage { uniqueCondition = condition, message = message, gameState = state, battleState = battleState, playerTurnOnly = true };
        }

        // The island's talks: the map tutorial, each opponent's words before and after a battle, and the victory.
        static void IslandDialogues(GameObject managers, DialogueUI dialogueUi, NPCUtility npcs)
        {
            var dialogues = Manager<IslandDialogueManager>(managers);
            dialogues.dialogueUiParent = dialogueUi.dialogueContainer.transform.parent.gameObject;
            UnityEventTools.AddPersistentListener(Manager<DialogueRunner>(managers).onDialogueComplete, dialogues.IslandDialogueComplete);
            YarnProgram tutorial = Yarn("IslandMapTutorial"), battles = Yarn("IslandBattles");
            dialogues.mapTutorialTemplates = new List<CustomerDialogue.DialogueEventTemplate> { NpcEvent(tutorial, "MapTutorialHolodrone"), NpcEvent(tutorial, "MapTutorialR2Deez") };
            dialogues.victoryDialogueTemplate = NpcEvent(Yarn("IslandVictory"), "IslandVictory");
            foreach (var (opponent, node) in new[] { ("Kevin", "Kevin"), ("Kei", "Kei"), ("Declan O'Regan", "Declan") })
            {
                GameObject prefab = npcs.GetNpcFromName(opponent).prefab;
                prefab.GetComponent<CustomerDialogue>().cgiBattleDialogues.AddRange(new[] { NpcEvent(battles, node + "BattleIntro"), NpcEvent(battles, node + "BattleWin") });
                // Sitting at the table, the opponent's collider is there for the battle to switch off
                prefab.GetComponent<CustomerElements>().colliders[0].SetActive(true);
            }
        }

        // The final victory's rewards: decorations sent home by mail, or a shiny card of the player's choice.
        static void Rewards(GameObject managers, GameObject canvas)
        {
            var rewards = Manager<IslandRewardsManagers>(managers);
            rewards.uiParent = UiObj("Rewards", canvas, false);
            rewards.rewardsScreenUiParent = UiObj("RewardChoice", rewards.uiParent);
            for (int i = 1; i <= 3; i++)
            {
                var reward = Button<IslandRewardHandler>("Reward" + i, rewards.rewardsScreenUiParent);
                reward.title = Text("Title", reward.gameObject, "");
                reward.cost = Text("Cost", reward.gameObject, "");
                Blanks(reward, reward.gameObject);
                rewards.rewardUiElements.Add(reward);
            }
            rewards.continueButtonParent = Button<GenericUIButton>("ContinueButton", rewards.uiParent, false).gameObject;
            UnityEventTools.AddPersistentListener(rewards.continueButtonParent.GetComponent<GenericUIButton>().selectEvent, rewards.ContinueButtonClicked);
            // The shiny wildcard: a card of the viewed set to pick, the shoulders or arrows changing the set
            rewards.wildcardUiParent = UiObj("Wildcard", rewards.uiParent, false);
            rewards.setTitle = Text("SetTitle", rewards.wildcardUiParent, "");
            rewards.leftSetButton = Button<GenericUIButton>("PreviousSetButton", rewards.wildcardUiParent).gameObject;
            rewards.rightSetButton = Button<GenericUIButton>("NextSetButton", rewards.wildcardUiParent).gameObject;
            UnityEventTools.AddPersistentListener(rewards.leftSetButton.GetComponent<GenericUIButton>().selectEvent, () => rewards.ToggleViewedSet(true));
            UnityEventTools.AddPersistentListener(rewards.rightSetButton.GetComponent<GenericUIButton>().selectEvent, () => rewards.ToggleViewedSet(false));
            for (int i = 1; i <= 26; i++)
            {
                var card = Button<CardRewardHandler>("RewardCard" + i, rewards.wildcardUiParent);
                card.cardImageHandler = CardImage("Card", card.gameObject);
                Blanks(card, card.gameObject);
                rewards.cardRewards.Add(card);
            }
            rewards.islandDecorations = IslandDecorations();
            Blanks(rewards, rewards.uiParent);
        }

        // The island's decorations: the island's rewards and the shop (which places those won) hold the same list
        static List<Decoration> IslandDecorations()
        {
            return new List<Decoration>
            {
                new Decoration { name = "Island Trophy", islandTrophy = true, islandOnly = true },
                new Decoration { name = "Island Master Trophy", islandFinalTrophy = true, islandOnly = true },
                new Decoration { name = "Palm Tree", islandOnly = true },
                new Decoration { name = "Tiki Mask", islandOnly = true },
            };
        }

        // A card's face: its texts show the card's name and description.
        static CardImageHandler CardImage(string name, GameObject parent)
        {
            var image = Add<CardImageHandler>(UiObj(name, parent));
            Blanks(image, image.gameObject);
            return image;
        }

        static T Button<T>(string name, GameObject parent, bool active = true) where T : GenericUIButton
        {
            var button = Add<T>(UiObj(name, parent, active));
            button.canBeSelected = true;
            return button;
        }

        static TextMeshProUGUI Text(string name, GameObject parent, string text, bool active = true)
        {
            var tmp = Add<TextMeshProUGUI>(UiObj(name, parent, active));
            tmp.text = text;
            return tmp;
        }

        // The inspector's references to parts that only show (indicators, animations, icons): each a placeholder named after its field.
        // Links to neighbours for the controller's navigation stay unset.
        static void Blanks(object target, GameObject owner, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.IsStatic || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        || (typeof(DirectionalSelectableForController).IsAssignableFrom(fieldType) && target is DirectionalSelectableForController))
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    if (fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        // Unity's overloaded equality makes a destroyed object compare equal to
                        // null, so this test keeps only a live reference that is already set.
                        if (value as UnityEngine.Object != null)
                        {
                            continue;
                        }
                        // Unity leaves a serialized reference that was never set as null and makes
                        // nothing for it. Here each such GameObject, Transform or concrete
                        // Component field gets a new UI object, named after the field, under the
                        // owner.
                        GameObject go = UiObj(field.Name, owner);
                        // AddComponent is never called for a Transform type, because every
                        // GameObject already has its one transform, so the new object's own
                        // transform is used instead.
                        object made = fieldType == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(fieldType) ? go.transform : go.AddComponent(fieldType);
                        field.SetValue(target, made);
                        // A MonoBehaviour made here has its own fields filled the same way. The
                        // depth argument stops this at three levels below the first call, which
                        // bounds the recursion.
                        if (made is MonoBehaviour behaviour && depth < 3)
                        {
                            Blanks(behaviour, go, depth + 1);
                        }
                    }
                    else if (value != null && fieldType.IsClass && fieldType.IsSerializable && !(value is string) && !(value is System.Collections.IList) && depth < 3)
                    {
                        Blanks(value, owner, depth + 1);
                    }
                }
            }
        }
    }
}
