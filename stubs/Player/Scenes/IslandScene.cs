// Stand-in for the Unity player: the cardGameIsland scene (the map, card battles, vending machine, deck, rules and rewards), built in code.
using System;
using System.Collections.Generic;
using System.Reflection;
using CardGameIsland;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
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

            var music = Manager<IslandMusicManager>(managers);
            music.sourceToUse = Add<AudioSource>(music.gameObject);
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
            IslandNodeCollider final = Node(map, "FinalBattleNode", IslandNodeCollider.IslandNodeType.FinalBattle, "Declan");
            start.nextNodes = new List<IslandNodeCollider> { firstBattle, shop };
            firstBattle.nextNodes = new List<IslandNodeCollider> { campfire, mystery };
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
            rules.pageCount = Text("PageCount", rules.uiParent, "");
            rules.speechBubble = UiObj("MarloweSpeechBubble", rules.uiParent, false);
            rules.marloweWiggle = Add<UIElementAnimate>(UiObj("Marlowe", rules.uiParent));
        }

        static void CardGame(GameObject managers, GameObject parent, GameObject canvas, IslandInventoryManager inventory)
        {
            Add<CardGameManager>(Obj("CardGameManager", parent));
            var ui = Add<CardGameUiManager>(Obj("CardGameUiManager", parent));
            Add<CardGameAiManager>(Obj("CardGameAiManager", parent));
            Add<CardBattleManager>(Obj("CardBattleManager", parent));
            var tutorial = Add<CardGameTutorialManager>(Obj("CardGameTutorialManager", parent));
            Blanks(ui, UiObj("Board", parent));
            Blanks(tutorial, UiObj("Tutorial", parent));
            inventory.cardGameTokenCount = Text("BattleWarlockTokenCount", ui.gameUiParent, "x0");

            var legendary = Manager<CardGameLegendaryAbilityiesManager>(managers);
            Blanks(legendary, ui.gameUiParent);
            legendary.abilityMappings = new List<CardGameLegendaryAbilityiesManager.LegendaryCardAbilityMapping>
            {
                Ability(LegendaryCardUnlock.GivenByPhantomMask, "Destroy every creature on the field"),
                Ability(LegendaryCardUnlock.TalkToPostie, "Destroy every support on the field"),
                Ability(LegendaryCardUnlock.FillAllDecorationSlots, "Swap decks with your opponent"),
                Ability(LegendaryCardUnlock.MakeLotsOfMoney, "Upgrade every card on the field to the strongest of its colour"),
                Ability(LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard, "Add 5 cards to your hand"),
                Ability(LegendaryCardUnlock.GenerouslyFillARequest, "Reverse the arena bonus"),
            };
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

        // The final victory's rewards: decorations sent home by mail, or a shiny card of the player's choice.
        static void Rewards(GameObject managers, GameObject canvas)
        {
            var rewards = Manager<IslandRewardsManagers>(managers);
            rewards.uiParent = UiObj("Rewards", canvas, false);
            Blanks(rewards, rewards.uiParent);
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
        static void Blanks(object target, GameObject owner, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.IsStatic || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    if (fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        if (value as UnityEngine.Object != null)
                        {
                            continue;
                        }
                        GameObject go = UiObj(field.Name, owner);
                        object made = fieldType == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(fieldType) ? go.transform : go.AddComponent(fieldType);
                        field.SetValue(target, made);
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
