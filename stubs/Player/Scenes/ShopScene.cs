// Stand-in for the Unity player: the cafeBaba scene (the shop), built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CardGameIsland;
using KkUtilities;
using UnityEditor.Events;
using UnityEngine;
using Yarn.Unity;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        // The shop's managers. Those the game fetches with GetComponent from a sibling share one object, as in the scene.
        static readonly Type[] shopManagers =
        {
            typeof(BalanceUtility),
            typeof(GameStateManager), typeof(DayEventManager), 
            typeof(DoorClockManager), typeof(AudioManager),
            typeof(ControllerManager), typeof(CardsForSaleManager),
            typeof(BoosterDraftManager), typeof(ScreenBlackoutManager), typeof(ReputationManager), typeof(TagManager),
            typeof(GoalManager), typeof(SetReleaseManagers), typeof(TrendManager), typeof(ClearanceSaleManager),
            typeof(PauseManager), typeof(ChangeCardPriceManager), typeof(BountyBoard), typeof(NewsManager),
            typeof(RankingManager), typeof(GuiseppeManager), typeof(ScreenSizeUtility), typeof(IslandRewardsManagers), typeof(AcceptedBountiesUiManager),
            typeof(RushHourManager), typeof(BeachSceneManager),
            typeof(BargainBinManager), typeof(TaxManager), typeof(PlayerOptionsManager), typeof(KingOfGamesManager), typeof(GiuseppeHumanManager),
            typeof(CgiAirlineManager), typeof(CancelDragIconManager), typeof(RadioMusicManager), typeof(CutsceneScheduler),
            typeof(CgiLegendaryCardManager), typeof(PhoneManager), typeof(LetterManager), typeof(HarryManager),
            typeof(WeeklyGoalCreator), typeof(LightingManager), typeof(GameTipsManager), typeof(FailStateManager),
            typeof(ControllerGravityManager), typeof(ColourblindManager), typeof(CardBattleAnimator),
            typeof(TrashManager), typeof(SelectTagUi), typeof(ScriptedEventManager), typeof(RoomBoundsManager), typeof(RenderTextureManager),
            typeof(LocalisedTMProUtility), typeof(GiuseppeTransformationManager), typeof(DebugTextManager), typeof(CardPriceChartManager),
            typeof(TimerUtility), typeof(WeatherManagers), typeof(SetPreviewManager), typeof(CardBattleManager),
           
        };

        // Managers that sit on a UI state's manager object: the state switches them on and off (their OnEnable renders the state).
        // The room's sits under the object of the managers it reaches through its parent; the night summary's under GameTurnManager's.
        static readonly Dictionary<UIStateManager.UIStateType, Type[]> stateManagers = new Dictionary<UIStateManager.UIStateType, Type[]>
        {
            { UIStateManager.UIStateType.RoomState, new[] { typeof(RoomFocusManager), typeof(RoomStateManager) } },
            { UIStateManager.UIStateType.LaptopState, new[] { typeof(LaptopUIManager), typeof(MarketplaceManager) } },
            { UIStateManager.UIStateType.MailState, new[] { typeof(MailManager) } },
            { UIStateManager.UIStateType.CardBinderState, new[] { typeof(CardBinderManager) } },
            { UIStateManager.UIStateType.ShopExteriorState, new[] { typeof(TurnSummaryManager) } },
            { UIStateManager.UIStateType.CardPreviewState, new[] { typeof(CardDisplayManager) } },
            { UIStateManager.UIStateType.DeckComparisonState, new[] { typeof(DeckComparisonManager) } },
            { UIStateManager.UIStateType.EditDecorationsState, new[] { typeof(DecorationManager) } },
            { UIStateManager.UIStateType.CalendarState, new[] { typeof(CalendarManager) } },
            { UIStateManager.UIStateType.MagazineState, new[] { typeof(MagazineManager) } },
            { UIStateManager.UIStateType.ClaimLegendaryState, new[] { typeof(LegendaryCardManager) } },
        };

        static void BuildShop()
        {
            GameObject managers = Managers(shopManagers);
            // Siblings the game reaches with GetComponent (and the room's managers, a child that reaches them through its parent)
            GameObject core = Manager<GameStateManager>(managers).gameObject;
            core.AddComponent<InputManager>();
            core.AddComponent<CursorManager>();
            core.AddComponent<UIStateManager>();
            core.AddComponent<InventoryManager>();
            core.AddComponent<CustomerManager>();
            core.AddComponent<OwnedCardsUIManager>();
            core.AddComponent<GameTurnManager>();
            core.AddComponent<ClockAnimator>();
            core.AddComponent<WeekManager>();
            Obj("TournamentManager", core).AddComponent<TournamentManager>();
            Obj("NotificationManager", core).AddComponent<NotificationManager>();
            UIStateManager.UIState[] states = ShopStates(managers);
            states[(int)UIStateManager.UIStateType.RoomState].ManagerObject.transform.SetParent(core.transform, false);
            states[(int)UIStateManager.UIStateType.ShopExteriorState].ManagerObject.transform.SetParent(Manager<GameTurnManager>(managers).transform, false);
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            Blackout(managers, canvas);
            PauseMenu(managers, canvas);
            DialogueBox(managers, canvas);
            Npcs(managers);
            GameObject room = Obj("Room");
            ShopCursor(managers, canvas);

            ShopBalance(managers);
            ShopCalendar(managers);
            ShopGameState(managers, canvas);
            ShopUiStates(managers, canvas, room, states);
            ShopRoomObjects(managers, room, states);
            ShopCustomers(managers, room);
            ShopLighting(managers, room);
            ShopRadio();
            ShopGiuseppe(managers, room);
            ShopDecorations(managers);
            ShopMarket(managers);
            ShopNews(managers, canvas);
            ShopLaptop(managers, states);
            ShopHarry(managers, room);
            ShopBargainBin(managers, room);
            ShopCollection(managers, canvas);
            ShopKingOfGames(managers, states);
            ShopTags(managers, canvas);
            ShopNightSummary(managers, states);
            ShopStatusUi(managers, canvas);
            ShopDebug(managers, canvas);
            ShopSelling(managers, canvas);
            ShopMarketAndRoom(managers, canvas, room);
            ShopEventBooking(managers, states);
            ShopEventFeedback(managers, canvas);
            ShopStoreNights(managers, room);
            ShopBuying(managers, canvas, states);
            ShopMail(managers, states);
            ShopLetters(managers, states);
            ShopRequests(managers, canvas);
            ShopPhoneCalls(managers);
            ShopNpcDialogues(managers, room, states);
            ShopIsland(managers, states);

            // What the inspector linked and no job here reads: a blank placeholder named after its field, as missing art is
            BlankReferences(Obj("SceneProps", room), EngineHost.SceneObjects().SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList(), SceneManagers(managers));
            ShopBlankFixes(managers);
        }

        // ---- Game state and the start of the day ----
        static void ShopGameState(GameObject managers, GameObject canvas)
        {
            var gameState = Manager<GameStateManager>(managers);
            gameState.textAccessor = TextAccessor();
            gameState.utlities = managers;
            gameState.loadingBlackout = UiObj("LoadingBlackout", canvas, false);
            gameState.startScreen = UiObj("StartScreen", canvas, false);
            gameState.demoEndBlackout = UiObj("DemoEndBlackout", canvas, false);
            gameState.blackoutCanvas = UiObj("BlackoutCanvas", canvas);
        }

        // ---- UI states: each state's parent, camera position and manager object ----
        static UIStateManager.UIState[] ShopStates(GameObject managers)
        {
            var states = new List<UIStateManager.UIState>();
            foreach (UIStateManager.UIStateType type in Enum.GetValues(typeof(UIStateManager.UIStateType)))
            {
                var state = new UIStateManager.UIState { type = type, canExitWithButton = type != UIStateManager.UIStateType.RoomState };
                if (stateManagers.TryGetValue(type, out Type[] types))
                {
                    // Active, so that the managers are found and awake; a state's components start disabled until it opens
                    state.ManagerObject = Obj(types[0].Name, managers);
                    foreach (Type manager in types)
                    {
                        ((MonoBehaviour)state.ManagerObject.AddComponent(manager)).enabled = type == UIStateManager.UIStateType.RoomState;
                    }
                }
                states.Add(state);
            }
            return states.ToArray();
        }

        static void ShopUiStates(GameObject managers, GameObject canvas, GameObject room, UIStateManager.UIState[] states)
        {
            var uiStates = Manager<UIStateManager>(managers);
            GameObject cameraPositions = Obj("CameraPositions", room);
            foreach (UIStateManager.UIState state in states)
            {
                state.UIObject = UiObj(state.type.ToString(), canvas, state.type == UIStateManager.UIStateType.RoomState);
                if (roomObjects.Any(o => o.state == state.type && o.state != UIStateManager.UIStateType.RoomState && o.state != UIStateManager.UIStateType.ShopExteriorState))
                {
                    Add<ZenneTix.ExitToRoomButton>(UiObj("ExitToRoom", state.UIObject)).canBeSelected = true;
                }
                state.cameraPosition = Obj(state.type + "Camera", cameraPositions, state.type == UIStateManager.UIStateType.RoomState);
                Add<Camera>(Obj("Camera", state.cameraPosition));
            }
            foreach (var type in new[] { UIStateManager.UIStateType.ShopExteriorState, UIStateManager.UIStateType.MorningShopExteriorState })
            {
                states[(int)type].canExitWithButton = false;
            }
            uiStates.states = states;

            // The morning: the shop's front, entered with a click
            var enter = Add<GenericUIButton>(UiObj("EnterShop", states[(int)UIStateManager.UIStateType.MorningShopExteriorState].UIObject));
            enter.canBeSelected = true;
            // UnityEventTools comes from Unity's editor assemblies, which a Unity player build
            // does not include. There, a button's persistent listener is loaded from the saved
            // scene. Here the player wires the listener itself while building the scene, and the
            // later buttons are wired with the same call.
            UnityEventTools.AddPersistentListener(enter.selectEvent, uiStates.GoToRoom);
            uiStates.roomManagers = states[0].ManagerObject;
            uiStates.tagManager = Manager<TagManager>(managers);
        }

        // ---- The room's objects: each focussable station, its collider (pointed at by its name) and its state's highlight dot ----
        static readonly (RoomFocusManager.FocussableObjectType type, UIStateManager.UIStateType state)[] roomObjects =
        {
            (RoomFocusManager.FocussableObjectType.Laptop, UIStateManager.UIStateType.LaptopState),
            (RoomFocusManager.FocussableObjectType.Binder, UIStateManager.UIStateType.CardBinderState),
            (RoomFocusManager.FocussableObjectType.Calendar, UIStateManager.UIStateType.CalendarState),
            (RoomFocusManager.FocussableObjectType.Radio, UIStateManager.UIStateType.RadioState),
            (RoomFocusManager.FocussableObjectType.CardList, UIStateManager.UIStateType.MagazineState),
            (RoomFocusManager.FocussableObjectType.Phone, UIStateManager.UIStateType.PhoneState),
            (RoomFocusManager.FocussableObjectType.Door, UIStateManager.UIStateType.ShopExteriorState),
            (RoomFocusManager.FocussableObjectType.Clock, UIStateManager.UIStateType.RoomState),
        };

        static void ShopRoomObjects(GameObject managers, GameObject room, UIStateManager.UIState[] states)
        {
            var focus = states[0].ManagerObject.GetComponent<RoomFocusManager>();
            var focussables = new List<RoomFocusManager.FocussableObject>();
            foreach (var (type, stateType) in roomObjects)
            {
                GameObject mesh = Obj(type + "Mesh", room);
                GameObject collider = Obj(type.ToString(), mesh);
                collider.tag = "RoomObject";
                Add<BoxCollider>(collider);
                var hover = Add<FocusOnMouseHover>(collider);
                Set(hover, "focussableObject", type);
                hover.worldColliderSelection = true;
                hover.highlightRing = Obj("HighlightRing", collider, false);

                var dot = Add<HighlightDotHandler>(Obj(type + "Dot", mesh));
                dot.dotMesh = Obj("DotMesh", dot.gameObject);
                dot.shadowMesh = Add<MeshRenderer>(Obj("DotShadow", dot.gameObject));
                dot.dotAnimate = Add<BasicScaleAnimate>(dot.dotMesh);
                states[(int)stateType].notificationObject = dot;
                focussables.Add(new RoomFocusManager.FocussableObject { type = type, uiStateType = stateType, objectMesh = mesh, colliderObject = collider, tooltipText = type.ToString(), stateSwitchSound = "" });
            }
            focus.focussableObjects = focussables.ToArray();
            Manager<CursorManager>(managers).roomManagers = focus.gameObject;

            var turns = Manager<GameTurnManager>(managers);
            turns.mailManagerGO = Manager<MailManager>(managers).gameObject;
            turns.marketplaceGO = Manager<MarketplaceManager>(managers).gameObject;
            turns.bountyManagersGo = Manager<BountyBoard>(managers).gameObject;
            turns.roomFocusObject = focus.gameObject;
            turns.roomManager = focus.gameObject;
            turns.phone = focussables[5].objectMesh;
            Manager<BountyBoard>(managers).phone = focussables[5].colliderObject;
            Manager<BountyBoard>(managers).phoneHandset = Obj("PhoneHandset", focussables[5].objectMesh);
            Add<AmbientRotation>(Manager<BountyBoard>(managers).phoneHandset);

            var dayEvents = Manager<DayEventManager>(managers);
            dayEvents.marketplaceGo = turns.marketplaceGO;
            dayEvents.mailManagerGO = turns.mailManagerGO;
            dayEvents.bountyManagersGo = turns.bountyManagersGo;
            dayEvents.binderMesh = focussables[1].objectMesh;
            dayEvents.changedCardPriceManager = Manager<ChangeCardPriceManager>(managers).gameObject;
            dayEvents.phoneCallSchedule = Add<ScriptedNpcSchedule>(Manager<PhoneManager>(managers).gameObject);

            // The stations' managers hold their room objects
            var calendar = Manager<CalendarManager>(managers);
            calendar.calendarHighlightDot = states[(int)UIStateManager.UIStateType.CalendarState].notificationObject.gameObject;
            calendar.calendarCollider = focussables[2].colliderObject.GetComponent<BoxCollider>();
            calendar.fullCalendar = Obj("FullCalendar", states[(int)UIStateManager.UIStateType.CalendarState].UIObject);
            Add<BasicTranslation>(calendar.fullCalendar);
            Manager<CardBinderManager>(managers).binderMesh = focussables[1].objectMesh;
            Manager<PhoneManager>(managers).phoneCollider = focussables[5].colliderObject.GetComponent<FocusOnMouseHover>();
            Manager<PhoneManager>(managers).phone = focussables[5].colliderObject;

            var doorClock = Manager<DoorClockManager>(managers);
            doorClock.openDoor = Obj("OpenDoor", room, false);
            doorClock.closedDoor = Obj("ClosedDoor", room);
            var clock = Manager<ClockAnimator>(managers);
            clock.hourHand = Obj("HourHand", room).transform;
            clock.minuteHand = Obj("MinuteHand", room).transform;
            clock.timeText = Add<TMPro.TextMeshPro>(Obj("ClockTime", focussables[7].objectMesh));
        }

        // ---- The cursor's controller images (they light up over what can be selected) ----
        static void ShopCursor(GameObject managers, GameObject canvas)
        {
            var cursor = Manager<CursorManager>(managers);
            GameObject images = UiObj("ControllerCursorImages", cursor.controllerCursorObject);
            cursor.unfocussedControllerImage = Add<UnityEngine.UI.Image>(UiObj("Unfocussed", images));
            cursor.secUnfocussedControllerImage = Add<UnityEngine.UI.Image>(UiObj("SecondUnfocussed", images));
            cursor.focussedControllerImage = UiObj("Focussed", images, false);
            Add<UIElementAnimate>(cursor.focussedControllerImage);

            // The tooltip: what the pointed object is
            cursor.tooltipContainer = UiObj("Tooltip", canvas);
            cursor.tooltipTitleContainerObject = UiObj("TooltipTitle", cursor.tooltipContainer, false);
            cursor.tooltipTitleTextObject = UiObj("TooltipTitleText", cursor.tooltipTitleContainerObject);
            Add<TMPro.TextMeshProUGUI>(cursor.tooltipTitleTextObject);
            cursor.tooltipBodyContainerObject = UiObj("TooltipBody", cursor.tooltipContainer, false);
            foreach (string field in new[] { "tooltipBodyTextObject", "tooltipStatsNamesObject", "tooltipStatsValuesObject" })
            {
                GameObject text = UiObj(field.Replace("Object", "").Replace("tooltip", "Tooltip"), cursor.tooltipBodyContainerObject);
                Add<TMPro.TextMeshProUGUI>(text);
                Set(cursor, field, text);
            }
        }

        // ---- Customers: the shop floor's waypoints, from the door to the counter ----
        static void ShopCustomers(GameObject managers, GameObject room)
        {
            var customers = Manager<CustomerManager>(managers);
            var standsManager = Manager<CardsForSaleManager>(managers);
            customers.cardsForSaleManager = standsManager.gameObject;
            standsManager.cardDisplays = Enumerable.Range(0, 4).Select(i => CardStand(room)).ToList();

            // The floor: door, doorbell, the middle of the room (the stands around it), queue, counter, table
            GameObject floor = Obj("ShopFloor", room);
            var categories = new[] { Types.WaypointCategory.EntryExit, Types.WaypointCategory.DoorBell, Types.WaypointCategory.None,
                Types.WaypointCategory.QueuePoint, Types.WaypointCategory.Checkout, Types.WaypointCategory.TableWaiting };
            var transforms = categories.Select((c, i) => Obj("Waypoint" + i + c, floor).transform).ToList();
            customers.storeWaypoints = categories.Select((c, i) => new Types.Waypoint
            {
                transform = transforms[i], category = c, cardDisplay = null, queueOrder = c == Types.WaypointCategory.QueuePoint ? 1 : 0,
                adjacentTransforms = transforms.Where((t, j) => Math.Abs(i - j) == 1).ToList(),
            }).ToList();
            foreach (GameObject stand in standsManager.cardDisplays)
            {
                Transform point = Obj("WaypointAt" + stand.name, floor).transform;
                customers.storeWaypoints.Add(new Types.Waypoint { transform = point, cardDisplay = stand, adjacentTransforms = new List<Transform> { transforms[2] } });
                customers.storeWaypoints[2].adjacentTransforms.Add(point);
            }
        }

        // A card stand: the card shown on it, its price, its tag
        static GameObject CardStand(GameObject room)
        {
            GameObject stand = Obj("CardStand", room);
            stand.tag = "RoomObject";
            Add<BoxCollider>(stand);
            var sale = Add<CreateCardForSale>(stand);
            sale.worldColliderSelection = true;
            sale.cardObject = Obj("StandCard", stand, false);
            Add<WorldCardHandler>(sale.cardObject).cardTitle = Add<TMPro.TextMeshPro>(Obj("CardTitle", sale.cardObject));
            sale.priceText = Add<TMPro.TextMeshPro>(Obj("Price", stand));
            sale.tagObject = Obj("StandTag", stand, false);
            Add<WorldTagHandler>(sale.tagObject);
            return stand;
        }

        // ---- Light and sky ----
        static void ShopLighting(GameObject managers, GameObject room)
        {
            var lighting = Manager<LightingManager>(managers);
            lighting.nightSkyboxObject = Obj("NightSkybox", room);
            Add<MeshRenderer>(lighting.nightSkyboxObject);
            lighting.defaultPostProcessing = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();

            // The day's weather: the sky's texture, rain beyond the windows
            var weather = Manager<WeatherManagers>(managers);
            weather.daySkybox = Obj("DaySkybox", room);
            Add<MeshRenderer>(weather.daySkybox);
            weather.clearDayImage = new Texture2D(1, 1) { name = "ClearDay" };
            weather.rainyDayImage = new Texture2D(1, 1) { name = "RainyDay" };
            weather.rainParticles = new List<GameObject> { Obj("Rain", room, false) };
        }

        // ---- Giuseppe the parrot on his perch ----
        static void ShopGiuseppe(GameObject managers, GameObject room)
        {
            var giuseppe = Manager<GuiseppeManager>(managers);
            Add<ScriptedNpcSchedule>(giuseppe.gameObject).scripts = GiuseppeScripts();
            giuseppe.guiseppeMesh = Obj("GiuseppeMesh", room);
            Add<MeshRenderer>(giuseppe.guiseppeMesh);
            Add<GuiseppeAnimator>(giuseppe.guiseppeMesh).animationStates = Enum.GetValues(typeof(GuiseppeAnimator.GuiseppeAnimationType)).Cast<GuiseppeAnimator.GuiseppeAnimationType>()
                .Select(type => new GuiseppeAnimator.GuiseppeAnimationState { type = type, frames = new List<Texture> { new Texture2D(1, 1) { name = "Giuseppe" + type } }, timeToChangeFrame = 0.2f }).ToList();
            GameObject perch = Obj("Giuseppe", giuseppe.guiseppeMesh);
            perch.tag = "RoomObject";
            giuseppe.giuseppeCollider = Add<BoxCollider>(perch);
            var collider = Add<GuiseppeCollider>(perch);
            collider.guiseppeManager = giuseppe;
            collider.worldColliderSelection = true;
            Add<BasicScaleAnimate>(giuseppe.guiseppeMesh);
        }

        // Giuseppe's day-1 tutorial: the first script waits for the laptop, the second (started on leaving it) explains selling and starts the clock
        static List<Types.NpcScript> GiuseppeScripts()
        {
            return new List<Types.NpcScript>
            {
                GiuseppeScript(1, 7f, "Tutorial1Welcome", CustomerDialogue.DialogueEndSpecialEvent.GuiseppeTutorialWaitForLaptop),
                GiuseppeScript(0, 0f, "Tutorial2SellingCards", CustomerDialogue.DialogueEndSpecialEvent.GiuseppeSellingCardTutorial),
            };
        }

        static Types.NpcScript GiuseppeScript(int day, float time, string node, CustomerDialogue.DialogueEndSpecialEvent endEvent)
        {
            return new Types.NpcScript
            {
                day = day, timeToVisit = time,
                dialogueEvent = new CustomerDialogue.DialogueEventTemplate { startingNode = node, dialogueEndSpecialEvent = endEvent, potentialYarnScripts = new List<YarnProgram> { Yarn("GiuseppeTutorial") },
                    outcomes = new List<CustomerDialogue.DialogueOutcome>(), dialogueVariables = new List<CustomerDialogue.DialogueVariableTemplates>() },
            };
        }

        // ---- Status UI: balance, requests ----
        static void ShopStatusUi(GameObject managers, GameObject canvas)
        {
            var inventory = Manager<InventoryManager>(managers);
            inventory.cardsForSaleManager = Manager<CardsForSaleManager>(managers).gameObject;
            inventory.balanceUiGo = UiObj("BalanceText", UiObj("Balance", canvas));
            Add<TMPro.TextMeshProUGUI>(inventory.balanceUiGo);
            Add<UIElementAnimate>(inventory.balanceUiGo.transform.parent.gameObject);
            inventory.balanceBlip = Add<UIElementAnimate>(UiObj("BalanceBlip", inventory.balanceUiGo.transform.parent.gameObject, false)).gameObject;
            inventory.balanceDeltaTimerCurve = new AnimationCurve(new Keyframe(0f, 0.1f), new Keyframe(1f, 0.1f));
            inventory.balanceDeltaUiGo = UiObj("BalanceDelta", canvas);
            Add<TMPro.TextMeshProUGUI>(inventory.balanceDeltaUiGo);

            // The mini notification ("Game saved...")
            var notifications = Manager<NotificationManager>(managers);
            notifications.miniNotiText = UiObj("MiniNotification", canvas, false);
            Add<TMPro.TextMeshProUGUI>(notifications.miniNotiText);
            // The notification (the door's warning of items left in the cart): its title, body and two buttons, worded and wired as it shows
            GameObject notification = Manager<UIStateManager>(managers).states[(int)UIStateManager.UIStateType.NotificationState].UIObject;
            notifications.titleText = Label("NotificationTitle", notification);
            notifications.bodyText = Label("NotificationBody", notification);
            foreach (string field in new[] { "button1", "button2" })
            {
                var button = Add<GenericUIButton>(UiObj("Notification" + field.Replace("b", "B"), notification));
                button.canBeSelected = true;
                Set(notifications, field, button);
                Set(notifications, field + "Text", Add<TMPro.TextMeshProUGUI>(button.gameObject));
            }
            PadLinks(true, notifications.button1, notifications.button2);
            notifications.button1.defaultFocusForUi = true;

            var reputation = Manager<ReputationManager>(managers);
            reputation.reputationUiGo = UiObj("ReputationText", canvas);
            Add<TMPro.TextMeshProUGUI>(reputation.reputationUiGo);
            string[] brackets = { "Unknown", "Local", "Popular", "Famous" };
            reputation.reputationBrackets = brackets.Select((name, i) => new ReputationManager.ReputationBracket
            {
                bracketName = name, minRep = i * 25, maxRep = i == 3 ? 100 : (i + 1) * 25,
                rushHourChance = 0.1f * i, bonusCustomers = i, bonusRequestsPerTwoDays = Math.Min(i, 2),
            }).ToList();

            var bounties = Manager<BountyBoard>(managers);
            bounties.bountyNotiCircle = NotiCircle("RequestsNotification", canvas).gameObject;
            Manager<AcceptedBountiesUiManager>(managers).bountyNotiCircle = bounties.bountyNotiCircle;
        }

        // ---- Market: the online shops, the news's price events ----
        static void ShopMarket(GameObject managers)
        {
            Manager<MarketplaceManager>(managers).shops = new List<Types.MarketplaceShop>
            {
                MarketShop("Cardboard Corner", shop => { shop.cardRange = Types.MarketplaceShop.CardRange.All; }),
                MarketShop("Booster Barn", shop => { shop.chanceOfBooster = 0.5f; shop.cardRange = Types.MarketplaceShop.CardRange.Latest; }),
                MarketShop("Vintage Vault", shop => { shop.cardRange = Types.MarketplaceShop.CardRange.Vintage; shop.chanceOfMintCondition = 0.5f; }),
                MarketShop("Decor Depot", shop => { shop.decorationShop = true; }),
                MarketShop("Island Air", shop => { shop.airlineShop = true; }),
            };

            Manager<ChangeCardPriceManager>(managers).globalEventTemplates = new List<Types.GlobalEventTemplate>
            {
                NewsEvent(Types.GlobalEventCategory.PriceChanges, Types.NewsAccountCategory.WarlockNewsNetwork, "Colour craze", 1.1f, 1.5f, template => template.nColoursToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.PriceChanges, Types.NewsAccountCategory.WarlockStreetJournal, "Rarity slump", 0.7f, 0.9f, template => template.nRaritiesToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.PriceChanges, Types.NewsAccountCategory.YoungsterKevin, "Set hype", 1.1f, 1.4f, template => template.nSetsToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.TrendingCards, Types.NewsAccountCategory.Cardbet, "Trending cards", 1.2f, 1.6f, template => template.nSpecificCardsToSelect = 3),
            };
        }

        // ---- The laptop's marketplace: the home page's shop buttons and the cart ----
        static void ShopLaptop(GameObject managers, UIStateManager.UIState[] states)
        {
            GameObject screen = states[(int)UIStateManager.UIStateType.LaptopState].UIObject;
            var laptop = Manager<LaptopUIManager>(managers);
            laptop.homePageParent = UiObj("HomePage", screen, false);
            laptop.shopButtonSpawnPoints = Enumerable.Range(0, 6).Select(i =>
            {
                GameObject spawnPoint = UiObj("ShopSpawnPoint", laptop.homePageParent, false);
                GameObject button = UiObj("ShopButton", spawnPoint);
                Add<UIElementAnimate>(button);
                var handler = Add<ShopButtonHandler>(button);
                handler.canBeSelected = true;
                handler.shopName = Add<TMPro.TextMeshProUGUI>(UiObj("ShopName", button));
                return spawnPoint;
            }).ToList();
            PadLinks(false, laptop.shopButtonSpawnPoints.Select(point => point.GetComponentInChildren<ShopButtonHandler>()).ToArray());
            GameObject cart = UiObj("Cart", screen);
            Add<UIElementAnimate>(cart);
            laptop.cartImage = Add<UnityEngine.UI.Image>(UiObj("CartImage", cart));
            laptop.cartCount = Add<TMPro.TextMeshProUGUI>(UiObj("CartCount", cart));
            laptop.cartCost = Add<TMPro.TextMeshProUGUI>(UiObj("CartCost", cart));
        }

        // ---- News: the feed (held open with the right trigger), one post a price event ----
        static void ShopNews(GameObject managers, GameObject canvas)
        {
            Manager<ChangeCardPriceManager>(managers).accountMapping = Enum.GetValues(typeof(Types.NewsAccountCategory)).Cast<Types.NewsAccountCategory>()
                .Select(category => new Types.NewsAccount { category = category, accountTitle = category.ToString(), accountName = "@" + category }).ToList();

            var news = Manager<NewsManager>(managers);
            news.uiParent = UiObj("News", canvas, false);
            news.anchor = UiObj("NewsAnchor", canvas, false);
            // The feed's hover area: the cursor leaving it closes the feed
            Add<HoverCloseAnchor>(Add<BoxCollider2D>(UiObj("NewsHoverClose", canvas)).gameObject).twitter = true;
            news.twitterEventsParent = Add<ScrollContainerLogic>(UiObj("NewsFeed", news.uiParent));
            news.twitterEventsParent.scrollingSectionObject = UiObj("NewsPosts", news.twitterEventsParent.gameObject);
            news.twitterEventsParent.gridLayoutObject = news.twitterEventsParent.scrollingSectionObject;
            Add<UnityEngine.UI.GridLayoutGroup>(news.twitterEventsParent.gridLayoutObject).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;

            GameObject post = UiObj("NewsPost");
            var handler = Add<ZenneTix.TwitterPriceEventHandler>(post);
            handler.canBeSelected = true;
            handler.eventText = Add<TMPro.TextMeshProUGUI>(UiObj("EventText", post));
            handler.accountTitle = Add<TMPro.TextMeshProUGUI>(UiObj("AccountTitle", post));
            handler.polarityArrow = Add<UnityEngine.UI.Image>(UiObj("Arrow", UiObj("Polarity", post)));
            handler.setOrAbilityCircle = Add<UnityEngine.UI.Image>(UiObj("Circle", UiObj("SetOrAbility", post)));
            handler.twitterAnimations = new List<UIElementAnimate> { Add<UIElementAnimate>(UiObj("PostContents", post)) };
            news.twitterNewsEvent = Prefab(post, managers);
        }

        static Types.MarketplaceShop MarketShop(string name, Action<Types.MarketplaceShop> set)
        {
            var shop = new Types.MarketplaceShop { name = name, minAds = 3, maxAds = 6, chanceOfMintCondition = 0.8f, minTimeToDeliver = 1 };
            set(shop);
            return shop;
        }

        static Types.GlobalEventTemplate NewsEvent(Types.GlobalEventCategory category, Types.NewsAccountCategory account, string text, float min, float max, Action<Types.GlobalEventTemplate> set)
        {
            var template = new Types.GlobalEventTemplate { category = category, newsAccount = account, eventText = text, minPriceChange = min, maxPriceChange = max };
            set(template);
            return template;
        }

        // ---- The night summary: the shop's front at night, then price changes, weekly goal, tip, rank, and the next button ----
        static void ShopNightSummary(GameObject managers, UIStateManager.UIState[] states)
        {
            GameObject night = states[(int)UIStateManager.UIStateType.ShopExteriorState].UIObject;
            var summary = Manager<TurnSummaryManager>(managers);
            summary.cardsForSaleManager = Manager<CardsForSaleManager>(managers).gameObject;
            summary.shopExterior = UiObj("ShopExterior", night, false);
            summary.rainParent = UiObj("RainNapkins", summary.shopExterior);
            summary.priceChangesGo = UiObj("PriceChanges", night, false);
            summary.weeklyGoalGo = UiObj("WeeklyGoal", night, false);
            summary.dailyTipGo = UiObj("DailyTip", night, false);
            var tips = Manager<GameTipsManager>(managers);
            tips.endOfDayTip = UiObj("Tip", summary.dailyTipGo);
            Add<TMPro.TextMeshProUGUI>(tips.endOfDayTip);
            tips.tips = new List<string>
            {
                "Customers buy cards priced near their market price.",
                "Read the news: prices follow it.",
                "Price tags change what a card sells for.",
            };

            // The changes of the owned cards' prices, each with the news that moved it
            var prices = Manager<ChangeCardPriceManager>(managers);
            prices.newsEventPrefab = Manager<NewsManager>(managers).twitterNewsEvent;
            prices.newsEventParent = UiObj("PriceNews", summary.priceChangesGo).transform;
            prices.scrollingSectionPositive = ScrollSection("PricesUp", summary.priceChangesGo);
            prices.scrollingSectionNegative = ScrollSection("PricesDown", summary.priceChangesGo);
            GameObject changed = UiObj("ChangedCard");
            var element = Add<ChangedCardUIElement>(changed);
            element.cardImage = CardUi(changed, managers).GetComponent<CardImageHandler>();
            element.cardPrice = Add<CardPriceUiElement>(UiObj("CardPrice", changed));
            element.cardPrice.price = Add<TMPro.TextMeshProUGUI>(UiObj("Price", element.cardPrice.gameObject));
            prices.changedCardPrefab = Prefab(changed, managers);

            var next = Add<StartOfTurnNextButton>(UiObj("NextDay", night, false));
            next.canBeSelected = true;
            summary.nextButton = next.gameObject;

            // The reputation card that shows during the night's blackout
            GameObject reputation = UiObj("ReputationCardHolder", Manager<ScreenBlackoutManager>(managers).blackoutObject);
            summary.reputationCardParent = UiObj("ReputationCard", reputation, false);
            Add<UIElementAnimate>(summary.reputationCardParent);
            summary.reputationCardSecondRotationParent = UiObj("ReputationCardBack", summary.reputationCardParent);
            Add<UIElementAnimate>(summary.reputationCardSecondRotationParent);
            summary.reputationCardFirstSide = UiObj("ReputationFront", summary.reputationCardParent);
            summary.reputationCardTextFirstSide = Add<TMPro.TextMeshProUGUI>(UiObj("ReputationFrontText", summary.reputationCardFirstSide));
            summary.reputationCardSecondSide = UiObj("ReputationBack", summary.reputationCardSecondRotationParent, false);
            summary.reputationCardTextSecondSide = Add<TMPro.TextMeshProUGUI>(UiObj("ReputationBackText", summary.reputationCardSecondSide));
            Add<UIElementAnimate>(Manager<ScreenBlackoutManager>(managers).blackoutSecondaryTextGo);
        }

        // ---- Price tags: the tags the player can own, the tag menu and the requests' panel ----
        static void ShopTags(GameObject managers, GameObject canvas)
        {
            var tags = Manager<TagManager>(managers);
            tags.tags = new List<Types.Tag>
            {
                new Types.Tag { name = "Bargain", discountText = "-20%", descriptionText = "Sells at a discount", priceModifier = 0.8f, reputationAmount = 1, effect = Types.TagEffect.None, startingTag = true },
                new Types.Tag { name = "Premium", discountText = "+20%", descriptionText = "Sells at a premium", priceModifier = 1.2f, reputationAmount = -1, effect = Types.TagEffect.None, startingTag = true },
                new Types.Tag { name = "Must Go", discountText = "-50%", descriptionText = "Always sells", priceModifier = 0.5f, reputationAmount = 2, effect = Types.TagEffect.AlwaysBuy },
            };
            tags.tagMenuParent = UiObj("TagMenu", canvas, false);
            tags.notiCircle = NotiCircle("TagsNotification", canvas);
            tags.hoverCloseArea = Add<BoxCollider2D>(UiObj("TagHoverClose", tags.tagMenuParent));
            Add<HoverCloseAnchor>(tags.hoverCloseArea.gameObject);

            var requests = Manager<AcceptedBountiesUiManager>(managers);
            requests.hoverCloseArea = Add<BoxCollider2D>(UiObj("RequestsHoverClose", canvas));
            Add<HoverCloseAnchor>(requests.hoverCloseArea.gameObject);
        }

        // ---- King of Games: the daily rank's measures and letters, shown in the night summary; the tax ----
        static void ShopKingOfGames(GameObject managers, UIStateManager.UIState[] states)
        {
            var ranking = Manager<RankingManager>(managers);
            ranking.rankingMeasures = new List<RankingManager.RankingMeasure>
            {
                new RankingManager.RankingMeasure { measureType = RankingManager.RankingMeasureType.CustomersUnserved, multiplier = -10f, description = "Customers unserved" },
                new RankingManager.RankingMeasure { measureType = RankingManager.RankingMeasureType.ReputationGained, multiplier = 5f, description = "Reputation gained" },
                new RankingManager.RankingMeasure { measureType = RankingManager.RankingMeasureType.MoneySpentAdjustedToMedianCardPrice, multiplier = 1f, description = "Money spent" },
                new RankingManager.RankingMeasure { measureType = RankingManager.RankingMeasureType.RequestsFilled, multiplier = 20f, description = "Requests filled" },
            };
            string[] letters = { "S", "A", "B", "C", "F" };
            float[] minScores = { 100f, 60f, 30f, 10f, float.MinValue };
            ranking.descendingOrderBrackets = letters.Select((letter, i) => new RankingManager.RankingBracket
            {
                rankLetter = letter, minScore = minScores[i], rankLetterImage = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero),
            }).ToList();
            ranking.descendingOrderBrackets.ForEach(b => b.rankLetterImage.name = "Rank" + b.rankLetter);
            GameObject summary = states[(int)UIStateManager.UIStateType.ShopExteriorState].UIObject;
            ranking.dailyRankParent = UiObj("DailyRank", summary, false);
            ranking.descriptionScoreText = Add<TMPro.TextMeshProUGUI>(UiObj("RankScores", ranking.dailyRankParent));
            ranking.rankLetter = Add<UnityEngine.UI.Image>(UiObj("Letter", UiObj("RankLetter", ranking.dailyRankParent)));
            ranking.streakParent = UiObj("RankStreak", ranking.dailyRankParent);
            ranking.currentStreakText = Add<TMPro.TextMeshProUGUI>(UiObj("CurrentStreak", ranking.streakParent));
            ranking.longestStreakText = Add<TMPro.TextMeshProUGUI>(UiObj("LongestStreak", ranking.streakParent));
            Manager<TurnSummaryManager>(managers).dailyRankParent = ranking.dailyRankParent;

            // The tax owed and the days left to pay it, shown in the room
            var tax = Manager<TaxManager>(managers);
            GameObject taxUi = UiObj("Tax", states[(int)UIStateManager.UIStateType.RoomState].UIObject, false);
            tax.taxUiParent = taxUi.transform;
            tax.taxAmountUi = Add<TMPro.TextMeshProUGUI>(UiObj("TaxAmount", taxUi));
            tax.taxTimelimitUi = Add<TMPro.TextMeshProUGUI>(UiObj("TaxDue", taxUi));
            Manager<KingOfGamesManager>(managers).crownImage = UiObj("KingOfGamesCrown", states[(int)UIStateManager.UIStateType.RoomState].UIObject, false);

            // The tooltip on King of Games' first day, closed by its continue button
            GameObject tooltip = Manager<KingOfGamesManager>(managers).kogTooltip = UiObj("KingOfGamesTooltip", states[(int)UIStateManager.UIStateType.KoGTooltip].UIObject);
            var close = Add<ZenneTix.KoGPopupContinueButton>(UiObj("KoGContinue", tooltip));
            close.canBeSelected = true;
            close.parent = tooltip;
        }

        // ---- The collection: the owned cards' panel and its card tiles ----
        static void ShopCollection(GameObject managers, GameObject canvas)
        {
            var owned = Manager<OwnedCardsUIManager>(managers);
            owned.ownedCardsUI = UiObj("Collection", canvas);
            owned.cardScrollingSection = UiObj("CollectionCards", owned.ownedCardsUI);
            owned.hoverCloseArea = Add<BoxCollider2D>(UiObj("CollectionHoverClose", owned.ownedCardsUI));
            Add<HoverCloseAnchor>(owned.hoverCloseArea.gameObject);
            owned.roomFocusManager = null;

            GameObject tile = UiObj("CardTile");
            var button = Add<CardOwnedButton>(tile);
            button.cardUiElement = CardUi(tile, managers);
            button.tile = UiObj("Tile", tile);
            button.smallCollider = Add<BoxCollider2D>(tile);
            button.bigCollider = Add<BoxCollider2D>(tile);
            Add<UnityEngine.UI.Image>(button.tile);
            owned.cardTilePrefab = Prefab(tile, managers);
        }

        // A card as the UI draws it: frame, art, name, power and ability
        static GameObject CardUi(GameObject parent, GameObject managers)
        {
            GameObject card = UiObj("Card", parent);
            var handler = Add<CardImageHandler>(card);
            handler.cardArtRenderer = Add<TwoDCardArtRenderer>(UiObj("Art", card));
            handler.cardArtRenderer.image = Add<UnityEngine.UI.Image>(handler.cardArtRenderer.gameObject);
            return card;
        }

        // ---- Selling: the collection's controls, the sale stands, the price tags, the dragged card and tag, the buying customers ----
        static void ShopSelling(GameObject managers, GameObject canvas)
        {
            ShopCollectionControls(managers, canvas);
            ShopStands(managers);
            ShopTagMenu(managers);
            ShopSaleUi(managers, canvas);
            var cursor = Manager<CursorManager>(managers);
            cursor.dragCardTile = CardUi(UiObj("DraggedCard", canvas), managers);
            cursor.dragCardTile.SetActive(false);
            cursor.cardHoverClone = Add<CardHoverCloneHandler>(UiObj("CardHoverClone", canvas));
            cursor.cardHoverClone.twoDcardElement = CardUi(cursor.cardHoverClone.gameObject, managers).GetComponent<CardImageHandler>();
            cursor.cardHoverClone.threeDCard = Add<WorldCardHandler>(UiObj("HoverCard3D", cursor.cardHoverClone.gameObject, false));
            cursor.cardHoverClone.threeDCard.cardTitle = Add<TMPro.TextMeshPro>(Obj("CardTitle", cursor.cardHoverClone.threeDCard.gameObject));
            // A tagged stand's hover: the tag's name and icon, and its description or else its price and reputation
            GameObject tag = cursor.cardHoverClone.tagParent = UiObj("Tag", cursor.cardHoverClone.gameObject, false);
            cursor.cardHoverClone.tagName = Label("TagName", tag);
            cursor.cardHoverClone.tagDescription = Label("TagDescription", tag);
            cursor.cardHoverClone.tagImage = Add<UnityEngine.UI.Image>(UiObj("TagIcon", tag));
            cursor.cardHoverClone.tagKVPs = new[] { "TagPrice", "TagReputation" }.Select(name =>
            {
                var kvp = Add<KVPTextHandler>(UiObj(name, tag));
                kvp.key = Label("Key", kvp.gameObject).gameObject;
                kvp.value = Label("Value", kvp.gameObject).gameObject;
                return kvp;
            }).ToList();
            Manager<CardsForSaleManager>(managers).hoverClone = cursor.cardHoverClone;
            cursor.dragTag = TagElement("DraggedTag", UiObj("DragTagSpot", canvas), false);
            Manager<CancelDragIconManager>(managers).cancelIcon = UiObj("CancelDragIcon", canvas, false);
            // A card priced at or below the median card of its rarity always sells, one at twice that never does
            Manager<CustomerManager>(managers).chanceOfBuyingCardRelativeToPrice = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f), new Keyframe(2f, 0f));
            // The buying customers, enough for a busy day and its rush hour, carry the card and its tag to the counter
            Manager<NPCUtility>(managers).nGeneratedNpcs = 16;
            CustomerElements buyer = Manager<NPCUtility>(managers).generatedNpcPrefab.GetComponent<CustomerElements>();
            Add<WorldCardHandler>(buyer.floatingCard);
            Add<WorldTagHandler>(buyer.floatingTag).worldTag = Obj("TagSprite", buyer.floatingTag);
            Add<SpriteRenderer>(buyer.floatingTag.GetComponent<WorldTagHandler>().worldTag);
            BlankReferences(buyer.floatingCard, new List<MonoBehaviour> { buyer.floatingCard.GetComponent<WorldCardHandler>() }, SceneManagers(managers), true);
        }

        // What a sale animates: the reputation's particles and blip; Giuseppe's speech bubble
        static void ShopSaleUi(GameObject managers, GameObject canvas)
        {
            var inventory = Manager<InventoryManager>(managers);
            inventory.endParticles = new List<GameObject>();
            var reputation = Manager<ReputationManager>(managers);
            reputation.repParticles = UiObj("ReputationParticles", canvas);
            Add<ParticleSystem>(reputation.repParticles);
            reputation.repBlip = UiObj("ReputationBlip", canvas, false);
            Add<UIElementAnimate>(reputation.repBlip);
            // Giuseppe calls out rush hour
            var giuseppe = Manager<GuiseppeManager>(managers);
            giuseppe.giuseppeSpeechBubble = Add<NpcSpeechBubbleHandler>(Obj("GiuseppeSpeechBubble", giuseppe.guiseppeMesh, false));
            giuseppe.giuseppeSpeechBubble.text = Add<TMPro.TextMeshPro>(Obj("Text", giuseppe.giuseppeSpeechBubble.gameObject));
        }

        // The collection's tab (shown while it is closed), its close button and its sort text
        static void ShopCollectionControls(GameObject managers, GameObject canvas)
        {
            var owned = Manager<OwnedCardsUIManager>(managers);
            owned.collectionAnchor = UiObj("CollectionAnchor", canvas, false);
            Add<BoxCollider2D>(owned.collectionAnchor);
            Add<OpenAnchorClickCollider>(owned.collectionAnchor).cardInventory = true;
            owned.collectionAnchor.GetComponent<OpenAnchorClickCollider>().canBeSelected = true;
            owned.toggleOnOwnedCardsOpen = new List<GameObject> { owned.collectionAnchor };
            GameObject close = UiObj("CloseCollection", owned.ownedCardsUI);
            Add<BoxCollider2D>(close);
            Add<CloseOwnedCardsButton>(close).canBeSelected = true;
            owned.currentSortText = Add<TMPro.TextMeshProUGUI>(UiObj("SortText", owned.ownedCardsUI));
        }

        // Each stand on the counter (Stand1...) gets its remove button, its tag's sprite, its drag hint and focus ring; a customer looks at it a few steps from the aisle
        static void ShopStands(GameObject managers)
        {
            var forSale = Manager<CardsForSaleManager>(managers);
            var customers = Manager<CustomerManager>(managers);
            for (int i = 0; i < forSale.cardDisplays.Count; i++)
            {
                GameObject stand = forSale.cardDisplays[i];
                stand.name = "Stand" + (i + 1);
                var create = stand.GetComponent<CreateCardForSale>();
                GameObject tagSprite = Obj("TagSprite", create.tagObject);
                Add<SpriteRenderer>(tagSprite);
                create.tagObject.GetComponent<WorldTagHandler>().worldTag = tagSprite;
                create.removeButton = Obj(stand.name + "Remove", stand, false);
                create.removeButton.tag = "RoomObject";
                Add<BoxCollider>(create.removeButton);
                Add<TMPro.TextMeshPro>(create.removeButton).text = "x";
                var remove = Add<CardForSaleRemoveButton>(create.removeButton);
                remove.cardForSaleManager = forSale.gameObject;
                remove.parent = stand;
                remove.worldColliderSelection = true;
                create.dragText = Obj("DragText", stand, false);
                create.canBeFocussedIndicator = Obj("CanBeFocussed", stand, false);
                customers.storeWaypoints.First(w => w.cardDisplay == stand).transform.position = new Vector3(2f * (i + 1), 0f, 0f);
            }
        }

        // The tags that bring customers (to a stand, or one more into the shop) and the collector's price; the tag menu: one spot
        // a tag, holding its element named after it; the room shows the tags
        static void ShopTagMenu(GameObject managers)
        {
            var tags = Manager<TagManager>(managers);
            tags.tags.AddRange(new[]
            {
                new Types.Tag { name = "Hot", priceModifier = 1.25f, effect = Types.TagEffect.CustomerAttractor, reputationAmount = 0, startingTag = true, discountText = "+25%", descriptionText = "Draws customers first" },
                new Types.Tag { name = "Crowd", priceModifier = 1f, effect = Types.TagEffect.CustomerCreator, reputationAmount = 1, startingTag = true, discountText = "", descriptionText = "Brings one more customer" },
                new Types.Tag { name = "Collector", priceModifier = 3f, effect = Types.TagEffect.None, reputationAmount = -2, startingTag = true, discountText = "+200%", descriptionText = "For collectors" },
            });
            tags.tagSprites = tags.tags.Select(t => Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero)).ToList();
            tags.tagColours = tags.tags.Select(t => Color.white).ToList();
            tags.tagSpots = tags.tags.Select(t => { GameObject spot = UiObj("TagSpot", tags.tagMenuParent); TagElement(t.name.Replace(" ", "") + "Tag", spot, true); return spot; }).ToList();
            tags.roomFocusManager = Manager<UIStateManager>(managers).roomManagers.GetComponent<RoomFocusManager>();
            Manager<UIStateManager>(managers).states[(int)UIStateManager.UIStateType.RoomState].showTags = true;
        }

        // A tag's element: its icon (in an animated frame), name, count and discount
        static GameObject TagElement(string name, GameObject parent, bool active)
        {
            GameObject go = UiObj(name, parent, active);
            Add<BoxCollider2D>(go);
            var element = Add<TagUIElement>(go);
            element.canBeSelected = true;
            Add<UIElementAnimate>(go);
            element.sprite = Add<UnityEngine.UI.Image>(UiObj("Icon", go));
            element.highlightSprite = Add<UnityEngine.UI.Image>(UiObj("Highlight", go));
            element.name = Add<TMPro.TextMeshProUGUI>(UiObj("Name", go));
            element.countText = Add<TMPro.TextMeshProUGUI>(UiObj("Count", go));
            element.discount = Add<TMPro.TextMeshProUGUI>(UiObj("Discount", go));
            element.tooltipStatNames = new List<string>();
            element.tooltipStatValues = new List<string>();
            element.tooltipText = "";
            return go;
        }

        // ---- The bargain bin (unlocked later; Giuseppe's bird stand stands there until then) ----
        static void ShopBargainBin(GameObject managers, GameObject room)
        {
            var bin = Manager<BargainBinManager>(managers);
            bin.bargainBinObject = Obj("BargainBin", room, false);
            Add<BoxCollider>(bin.bargainBinObject);
            bin.binSelectable = Add<BargainBinCollider>(bin.bargainBinObject);
            bin.bargainBinObject.tag = "RoomObject";
            bin.birdStand = Obj("BirdStand", room);
        }

        // ---- Harry, Giuseppe's human helper: where he stands ----
        static void ShopHarry(GameObject managers, GameObject room)
        {
            var harry = Manager<HarryManager>(managers);
            harry.harryStates = Enum.GetValues(typeof(HarryManager.HarryState)).Cast<HarryManager.HarryState>()
                .Select(state => new HarryManager.HarryStateMapping { state = state, harryGameobject = Obj("Harry" + state, room, false) }).ToList();
            harry.costumes = new List<HarryManager.HarryCostume>
            {
                new HarryManager.HarryCostume { animationStates = Enum.GetValues(typeof(CustomerAnimation.AnimationType)).Cast<CustomerAnimation.AnimationType>()
                    .Select(type => new CustomerAnimation.AnimationState { type = type, frames = new List<Texture> { new Texture2D(1, 1) } }).ToList(), atPhoneSprite = new Texture2D(1, 1) },
            };
            harry.atPhoneHarrySprite = Obj("HarryAtPhoneSprite", room);
            Add<MeshRenderer>(harry.atPhoneHarrySprite);
        }

        // ---- Decorations: the set poster prefab (one a released set is made from it) ----
        static void ShopDecorations(GameObject managers)
        {
            var decorations = Manager<DecorationManager>(managers);
            GameObject poster = Obj("SetPoster");
            var frame = Add<PictureFrameHandler>(poster);
            frame.pictureObject = Obj("Picture", poster);
            frame.setSymbol = Obj("SetSymbol", poster);
            Add<SpriteRenderer>(frame.setSymbol);
            frame.artRenderer = Add<PhysicalArtRenderer>(frame.pictureObject);
            frame.artRenderer.cardArt = Add<MeshRenderer>(frame.pictureObject);
            frame.artRenderer.transformToCheckForParralax = poster.transform;
            decorations.setPosterPrefab = EngineHost.MakeAsset(poster);
        }

        // Card art: a blank sprite for each card of the card list, under the label the card library loads (with the text assets)
        static void CardArtAssets()
        {
            if (AGUtils.LoadAddressablesAssetsSync<Sprite>("CardArt/Production").Count > 0)
            {
                return;
            }
            foreach (Newtonsoft.Json.Linq.JToken card in Newtonsoft.Json.Linq.JObject.Parse(DataAsset("cardList.json").text)["Items"])
            {
                Sprite art = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
                art.name = (string)card["image"];
                EngineHost.RegisterAssets("CardArt/Production", art);
            }
        }

        // A scrolling list: its container (ScrollContainerLogic), the scrolled grid, and the section its items go in
        static Transform ScrollSection(string name, GameObject parent)
        {
            var scroll = Add<ScrollContainerLogic>(UiObj(name + "Scroll", parent));
            scroll.scrollingSectionObject = UiObj(name + "Grid", scroll.gameObject);
            GameObject section = UiObj(name, scroll.scrollingSectionObject);
            scroll.gridLayoutObject = section;
            Add<UnityEngine.UI.GridLayoutGroup>(section).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            return section.transform;
        }

        // A notification circle with its number
        static NotificationCircle NotiCircle(string name, GameObject parent)
        {
            var circle = Add<NotificationCircle>(UiObj(name, parent));
            Add<UnityEngine.UI.Image>(circle.gameObject);
            circle.burst = UiObj("Burst", circle.gameObject, false);
            Add<UIElementAnimate>(circle.burst);
            circle.number = UiObj("Number", circle.gameObject);
            Add<TMPro.TextMeshProUGUI>(circle.number);
            return circle;
        }

        // ---- Radio: the tracks of Music/MusicWeMade, blank clips ----
        static void ShopRadio()
        {
            // Unity's AudioClip has no public constructor; its clips come from AudioClip.Create or
            // from imported assets. Here blank clips are made directly and registered under the
            // Music/MusicWeMade path.
            EngineHost.RegisterAssets("Music/MusicWeMade", new AudioClip { name = "Track1" }, new AudioClip { name = "Track2" });
        }

        // ---- Market information and the room: the calendar's page, the magazine, the radio's dial, the binder, a card's preview and price chart, decoration mode, price events ----
        static void ShopMarketAndRoom(GameObject managers, GameObject canvas, GameObject room)
        {
            UIStateManager.UIState[] states = Manager<UIStateManager>(managers).states;
            ShopCalendarPage(managers);
            ShopMagazine(managers, states[(int)UIStateManager.UIStateType.MagazineState].UIObject);
            ShopRadioDial(managers, room);
            ShopBinder(managers, room);
            ShopCardPreview(managers, canvas);
            ShopDecorationMode(managers, canvas, room, states[(int)UIStateManager.UIStateType.EditDecorationsState].UIObject);
            ShopMoreNewsEvents(managers);
            ShopNewsAnchor(managers);
        }

        // The news's anchor: clicked, it opens the feed
        static void ShopNewsAnchor(GameObject managers)
        {
            var news = Manager<NewsManager>(managers);
            var anchor = Add<OpenAnchorClickCollider>(news.anchor);
            anchor.news = true;
            anchor.canBeSelected = true;
        }

        // The kinds of price event the shop's templates don't roll yet: a ban and an unban, an ability in demand, a pro tournament, a domino
        static void ShopMoreNewsEvents(GameObject managers)
        {
            Manager<ChangeCardPriceManager>(managers).globalEventTemplates.AddRange(new[]
            {
                NewsEvent(Types.GlobalEventCategory.BanList, Types.NewsAccountCategory.WarlockStreetJournal, "{card1} is banned from tournaments", 0.5f, 0.7f, template => template.nSpecificCardsToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.BanList, Types.NewsAccountCategory.WarlockStreetJournal, "{card1} is back in tournaments", 1.3f, 1.6f, template => template.nSpecificCardsToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.PriceChanges, Types.NewsAccountCategory.MarkRosethorne, "{ability1} decks are in demand", 1.1f, 1.3f, template => template.nAbilitiesToSelect = 1),
                NewsEvent(Types.GlobalEventCategory.ProTournament, Types.NewsAccountCategory.Cardbet, "Pro tournament this week", 1.1f, 1.3f, template => { }),
                NewsEvent(Types.GlobalEventCategory.DominoEvent, Types.NewsAccountCategory.YoungsterKevin, "{ability1} decks are winning everything", 1.2f, 1.4f, template => template.nAbilitiesToSelect = 2),
            });
        }

        static TMPro.TextMeshProUGUI Label(string name, GameObject parent)
        {
            return Add<TMPro.TextMeshProUGUI>(UiObj(name, parent));
        }

        // A prefab whose animations have the curve the inspector gave them
        static GameObject AnimatedPrefab(GameObject root, GameObject managers)
        {
            GameObject prefab = Prefab(root, managers);
            foreach (MonoBehaviour behaviour in prefab.GetComponentsInChildren<MonoBehaviour>())
            {
                FieldInfo curve = behaviour.GetType().GetField("curve");
                if (curve?.FieldType == typeof(AnimationCurve))
                {
                    curve.SetValue(behaviour, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f)));
                }
            }
            return prefab;
        }

        // The calendar's page: the month's name, a day a square (its number, today's circle, past days' cross, four event icons), next and previous month
        static void ShopCalendarPage(GameObject managers)
        {
            var calendar = Manager<CalendarManager>(managers);
            calendar.fullCalendarDaysParent = UiObj("CalendarDays", calendar.fullCalendar);
            calendar.monthName = Label("MonthName", calendar.fullCalendar);
            calendar.nextMonthButton = CutsceneChoiceButton("NextMonth", "Next month", calendar.fullCalendar, calendar.NextMonth);
            calendar.previousMonthButton = CutsceneChoiceButton("PreviousMonth", "Previous month", calendar.fullCalendar, calendar.PreviousMonth);
            PadLinks(true, calendar.previousMonthButton.GetComponent<GenericUIButton>(), calendar.nextMonthButton.GetComponent<GenericUIButton>());
            calendar.lockedTournamentMessage = CalendarEventButton("Tournament", calendar.eventButtonsParent = UiObj("EventButtons", calendar.fullCalendar), out calendar.createTournamentButton);
            calendar.lockedBoosterDraftMessage = CalendarEventButton("BoosterDraft", calendar.eventButtonsParent, out calendar.boosterDraftButton);
            calendar.lockedClearanceSaleMessage = CalendarEventButton("ClearanceNight", calendar.eventButtonsParent, out calendar.clearanceSaleButton);
            string[] tooltips = { "Parcel arrives", "Declan visits", "Set release", "Tournament", "Price rise", "Booster Draft", "Clearance Night", "Price fall", "Tax due", "Flights to Card Game Island" };
            calendar.eventMapping = Enum.GetValues(typeof(Types.CalendarDayEventType)).Cast<Types.CalendarDayEventType>().Select(type => new Types.CalendaryDayEventMapping
            {
                type = type, tooltipText = tooltips[(int)type], sprite = Sprite.Create(new Texture2D(1, 1) { name = type.ToString() }, new Rect(0f, 0f, 1f, 1f), Vector2.zero),
            }).ToList();

            GameObject day = UiObj("CalendarDay");
            var handler = Add<CalendarDayHandler>(day);
            handler.dayNumber = Label("DayNumber", day);
            handler.circle = UiObj("Today", day);
            handler.cross = UiObj("Past", day);
            handler.dayCollider = UiObj("DayCollider", day);
            Add<ZenneTix.CalendarDayCollider>(handler.dayCollider).canBeSelected = true;
            handler.iconSpotsParent = UiObj("Icons", day);
            for (int i = 0; i < 4; i++)
            {
                GameObject icon = UiObj("CalendarIcon", handler.iconSpotsParent, false);
                Add<UnityEngine.UI.Image>(icon);
                Add<ZenneTix.CalendarIcon>(icon);
                Add<UIElementAnimate>(icon).curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f));
            }
            calendar.calendarDayPrefab = AnimatedPrefab(day, managers);
        }

        // A store event's button on the calendar page, with its locked message (the booking itself is the store events' part)
        static TMPro.TextMeshProUGUI CalendarEventButton(string name, GameObject parent, out GameObject button)
        {
            button = UiObj(name + "Button", parent, false);
            Add<UIElementAnimate>(button);
            return Label("LockedMessage", UiObj("Locked", button, false));
        }

        // A hovered card's preview (the card, its market price) and, once selected, its price chart: a point a day, the axes' ticks
        static void ShopCardPreview(GameObject managers, GameObject canvas)
        {
            var tile = Manager<OwnedCardsUIManager>(managers).cardTilePrefab.GetComponent<CardOwnedButton>();
            tile.showTooltipInfo = true;
            tile.canBeSelected = true;
            tile.focusAnimation.curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 1.1f));
            var preview = Add<CardHoverCloneHandler>(UiObj("CardPreview", canvas));
            Manager<CursorManager>(managers).cardHoverClone = preview;
            preview.parentContainer = UiObj("PreviewContainer", preview.gameObject, false);
            preview.twoDcardElement = CardUi(UiObj("PreviewCard", preview.parentContainer), managers).GetComponent<CardImageHandler>();
            preview.cardPrice = Add<CardPriceUiElement>(UiObj("PreviewPrice", preview.parentContainer));
            preview.cardPrice.price = Label("MarketPrice", preview.cardPrice.gameObject);
            preview.cardPrice.purchasedPrice = Label("PurchasedPrice", preview.cardPrice.gameObject);
            preview.threeDCard = Add<WorldCardHandler>(UiObj("PreviewCard3D", preview.parentContainer, false));
            preview.threeDCard.physicalArtRenderer = Add<PhysicalArtRenderer>(preview.threeDCard.gameObject);
            preview.threeDCard.physicalArtRenderer.cardArt = Add<MeshRenderer>(preview.threeDCard.gameObject);
            preview.threeDCard.cardTitle = Add<TMPro.TextMeshPro>(Obj("CardTitle", preview.threeDCard.gameObject));
            preview.chartParent = UiObj("PriceChart", preview.parentContainer, false);

            var chart = Manager<CardPriceChartManager>(managers);
            chart.bottomLeftChartPoint = UiObj("ChartBottomLeft", preview.chartParent);
            chart.topRightChartPoint = UiObj("ChartTopRight", preview.chartParent);
            chart.topRightChartPoint.transform.localPosition = new Vector3(280f, 140f, 0f);
            chart.pointMask = (RectTransform)UiObj("ChartMask", preview.chartParent).transform;
            chart.chartPointParent = UiObj("PricePoints", chart.pointMask.gameObject).transform;
            chart.chartXAxisTickParent = UiObj("DayTicks", preview.chartParent).transform;
            chart.chartYAxisTickParent = UiObj("PriceTicks", preview.chartParent).transform;
            GameObject tick = UiObj("Tick");
            Label("TickLabel", tick);
            chart.chartXAxisTickPrefab = chart.chartYAxisTickPrefab = EngineHost.MakeAsset(tick);
            GameObject point = UiObj("PricePoint");
            var handler = Add<PricePointHandler>(point);
            handler.linePivot = (RectTransform)UiObj("LinePivot", point).transform;
            handler.lineSprite = (RectTransform)UiObj("Line", handler.linePivot.gameObject).transform;
            Add<UnityEngine.UI.Image>(handler.lineSprite.gameObject);
            handler.point = UiObj("PriceEvent", point, false);
            chart.chartPointPrefab = Prefab(point, managers);
        }

        // Decoration mode: its button, the room's spots (small, big, poster) with their remove colliders, the floor, rug, wall and curtain
        // switches, the selector, and a few decorations of each category (the defaults and some to start with owned, the rest to acquire)
        static void ShopDecorationMode(GameObject managers, GameObject canvas, GameObject room, GameObject ui)
        {
            var decorations = Manager<DecorationManager>(managers);
            Manager<UIStateManager>(managers).states[(int)UIStateManager.UIStateType.RoomState].showDecorationAndMagazineButtons = true;
            Manager<UIStateManager>(managers).states[(int)UIStateManager.UIStateType.EditDecorationsState].showDecorationAndMagazineButtons = true;
            decorations.decorationModeButton = UiObj("DecorationMode", canvas, false);
            Add<DecorationModeButton>(decorations.decorationModeButton).canBeSelected = true;
            Add<UIElementAnimate>(decorations.decorationModeButton);
            GameObject decor = Obj("Decor", room);
            GameObject floor = Obj("Floor", decor), rug = Obj("Rug", decor);
            decorations.wallSegments = new List<GameObject> { Obj("Wall", decor) };
            decorations.curtains = new List<GameObject> { Obj("Curtains", decor) };
            decorations.smallSingleCurtains = new List<GameObject>();
            decorations.largeSingleCurtains = new List<GameObject>();
            foreach (GameObject go in decorations.wallSegments.Concat(decorations.curtains))
            {
                // Unity's Material must be built from a shader or from another material. Here a
                // bare material with neither is given to the wall and curtain renderers.
                Add<MeshRenderer>(go).material = new Material();
            }
            decorations.defaultWallTexture = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            decorations.decorations = new List<Types.Decoration>
            {
                Decoration("Wooden Floor", Types.DecorationCategory.Floor, floor, true), Decoration("Tiled Floor", Types.DecorationCategory.Floor, floor, false, true),
                Decoration("Plain Rug", Types.DecorationCategory.FloorCovering, rug, true), Decoration("Round Rug", Types.DecorationCategory.FloorCovering, rug, false, true),
                Decoration("White Wall", Types.DecorationCategory.Wall, null, true), Decoration("Blue Wall", Types.DecorationCategory.Wall, null, false, true),
                Decoration("Plain Curtains", Types.DecorationCategory.Curtain, null, true), Decoration("Lace Curtains", Types.DecorationCategory.Curtain, null, false, true),
                Decoration("Cactus", Types.DecorationCategory.SmallDecoration, null, false, true), Decoration("Trophy", Types.DecorationCategory.SmallDecoration, null),
                Decoration("Arcade Machine", Types.DecorationCategory.BigDecoration, null), Decoration("Dragon Poster", Types.DecorationCategory.Poster, null),
            };

            decorations.decorationSpotsParent = Obj("DecorationSpots", decor);
            foreach (var (name, category) in new[] { ("SmallSpot", Types.DecorationCategory.SmallDecoration), ("BigSpot", Types.DecorationCategory.BigDecoration), ("PosterSpot", Types.DecorationCategory.Poster) })
            {
                GameObject spot = Obj(name, decorations.decorationSpotsParent);
                spot.tag = "3DMouseHover";
                Add<BoxCollider>(spot);
                var collider = Add<DecorationSpotCollider>(spot);
                collider.category = category;
                collider.worldColliderSelection = true;
                collider.decorParent = Obj("Placed", spot);
                collider.highlightMesh = Obj("Highlight", spot, false);
                collider.selectionMesh = Obj("Selection", spot, false);
                GameObject remove = Obj("RemoveDecoration", spot);
                remove.tag = "3DMouseHover";
                Add<BoxCollider>(remove);
                Add<DecorationRemoveFromSpotCollider>(remove).worldColliderSelection = true;
            }
            decorations.decorationSwitches = new[] { Types.DecorationCategory.Floor, Types.DecorationCategory.FloorCovering, Types.DecorationCategory.Wall, Types.DecorationCategory.Curtain }.Select(category =>
            {
                var button = Add<DecorationSwitchCollider>(UiObj(category + "Switch", ui));
                button.category = category;
                button.canBeSelected = true;
                return button;
            }).ToList();
            PadLinks(false, decorations.decorationSwitches.ToArray());

            decorations.decorationSelectorParent = UiObj("DecorationSelector", ui, false);
            var scroll = Add<ScrollContainerLogic>(UiObj("SelectorScroll", decorations.decorationSelectorParent));
            scroll.scrollingSectionObject = scroll.gridLayoutObject = decorations.decorationSelectorScrollingSection = UiObj("Decorations", UiObj("Viewport", scroll.gameObject));
            Add<UnityEngine.UI.GridLayoutGroup>(scroll.gridLayoutObject).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            decorations.decorationSelectorRemoveButton = CutsceneChoiceButton("RemoveFromSpot", "Remove", decorations.decorationSelectorParent, decorations.RemoveDecorationFromCurrentSpot);
            GameObject choice = UiObj("DecorationChoice");
            var selector = Add<DecorationSelector>(choice);
            selector.canBeSelected = true;
            selector.decorationImage = Add<UnityEngine.UI.Image>(choice);
            selector.highlightImage = Add<UnityEngine.UI.Image>(UiObj("Highlight", choice));
            decorations.decorationSelectorPrefab = Prefab(choice, managers);
        }

        static Types.Decoration Decoration(string name, Types.DecorationCategory category, GameObject parent, bool isDefault = false, bool startOwned = false)
        {
            GameObject prefab = parent == null ? EngineHost.MakeAsset(Obj(name.Replace(" ", ""))) : Obj(name.Replace(" ", ""), parent, isDefault);
            var curtain = new Material();
            curtain.SetTexture("Texture2D_d505fa92349f41bf9925018199b8f06f", new Texture2D(1, 1) { name = name });
            return new Types.Decoration
            {
                name = name, category = category, description = "", prefab = prefab, defaultForCategory = isDefault, startWithDecoration = startOwned, curtainMaterial = curtain,
                wallColour = name.StartsWith("Blue") ? Color.blue : Color.white, image = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0f, 0f, 1f, 1f), Vector2.zero),
            };
        }

        // The binder: its cover, a page a released set (a slot a card, by rarity) and the legendaries' page, set switching, the zoom
        static void ShopBinder(GameObject managers, GameObject room)
        {
            var binder = Manager<CardBinderManager>(managers);
            GameObject book = Obj("BinderBook", room);
            binder.binderPageSpawnPoint = Obj("BinderPages", book).transform;
            binder.binderFront = Obj("BinderCover", book);
            Add<BinderPageHandler>(binder.binderFront).rotationPoints = new List<WorldObjectAnimate> { Add<WorldObjectAnimate>(Obj("CoverHinge", binder.binderFront)) };
            binder.nextSetButton = Add<UnityEngine.UI.Image>(CutsceneChoiceButton("NextSet", "Next set", book, () => binder.SwitchSet(true)));
            binder.previousSetButton = Add<UnityEngine.UI.Image>(CutsceneChoiceButton("PreviousSet", "Previous set", book, () => binder.SwitchSet(false)));
            binder.fovAnimator = Add<FovAnimator>(Obj("BinderCamera", book));
            binder.fovAnimator.animatedCamera = Add<Camera>(binder.fovAnimator.gameObject);
            binder.fovAnimator.defaultFov = 60f;
            binder.fovAnimator.fovOffset = -10f;
            binder.binderPagePrefab = BinderPage(managers, 4, 8, 14, 0);
            binder.legendaryBinderPagePrefab = BinderPage(managers, 0, 0, 0, 6);
        }

        static GameObject BinderPage(GameObject managers, int rares, int uncommons, int commons, int legendaries)
        {
            GameObject page = Obj("BinderPage");
            var handler = Add<BinderPageHandler>(page);
            handler.setName = Add<TMPro.TextMeshPro>(Obj("SetName", page));
            handler.setCollected = Add<TMPro.TextMeshPro>(Obj("SetCollected", page));
            handler.setDiscovered = Add<TMPro.TextMeshPro>(Obj("SetDiscovered", page));
            handler.rotationPoints = new List<WorldObjectAnimate> { Add<WorldObjectAnimate>(Obj("PageHinge", page)) };
            handler.rareCards = BinderSlots(handler, "RareSlot", rares);
            handler.uncommonCards = BinderSlots(handler, "UncommonSlot", uncommons);
            handler.commonCards = BinderSlots(handler, "CommonSlot", commons);
            handler.legendaryCards = BinderSlots(handler, "LegendarySlot", legendaries);
            handler.legendaryCards.ForEach(slot => LegendaryParts(slot.GetComponent<WorldCardHandler>()));
            return AnimatedPrefab(page, managers);
        }

        static List<GameObject> BinderSlots(BinderPageHandler page, string name, int count)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                GameObject slot = Obj(name, page.gameObject);
                slot.tag = "3DMouseHover";
                Add<BoxCollider>(slot);
                var handler = Add<CardInBinderHandler>(slot);
                handler.binderPageHandler = page;
                handler.cardFront = Obj("CardFront", slot);
                handler.whiteout = Obj("Whiteout", slot);
                handler.heavyWhiteout = Obj("HeavyWhiteout", slot);
                var card = Add<WorldCardHandler>(slot);
                card.cardTitle = Add<TMPro.TextMeshPro>(Obj("CardTitle", handler.cardFront));
                card.physicalArtRenderer = Add<PhysicalArtRenderer>(handler.cardFront);
                card.physicalArtRenderer.cardArt = Add<MeshRenderer>(handler.cardFront);
                card.shinyMaterial = Obj("Shiny", handler.cardFront);
                card.damageTextureFront = Obj("Damaged", handler.cardFront);
                return slot;
            }).ToList();
        }

        // The magazine: its cover, an editorial page, a page a released set, the banlist, a tab a section, page turns
        static void ShopMagazine(GameObject managers, GameObject ui)
        {
            var magazine = Manager<MagazineManager>(managers);
            GameObject book = UiObj("Magazine", ui);
            magazine.pageParent = UiObj("Page", book).transform;
            magazine.setPageParent = UiObj("Pages", book, false).transform;
            magazine.topTabParent = UiObj("TopTabs", book).transform;
            magazine.pageTexture = UiObj("PageTexture", book);
            // A tab's title is localised by the magazine as it makes the tab
            magazine.tabPrefab = LaptopButton("Tab", UiObj("Tabs", book), () => { }).gameObject;
            Add<TMPro.TextMeshProUGUI>(magazine.tabPrefab);
            Add<UnityEngine.UI.Image>(magazine.tabPrefab);
            magazine.tabColours = new List<Color> { Color.red, Color.green, Color.blue };
            magazine.magazineButton = CutsceneChoiceButton("MagazineButton", "Magazine", ui.transform.parent.gameObject, Manager<UIStateManager>(managers).SwitchToMagazine);
            magazine.magazineButton.SetActive(false);
            magazine.magazineButtonAnimator = Add<UIElementAnimate>(magazine.magazineButton);
            magazine.pageForwardButton = CutsceneChoiceButton("NextPage", "Next page", book, () => magazine.TurnPage(true)).GetComponent<ZenneTix.GenericUIButton>();
            magazine.pageBackButton = CutsceneChoiceButton("PreviousPage", "Previous page", book, () => magazine.TurnPage(false)).GetComponent<ZenneTix.GenericUIButton>();

            GameObject cover = UiObj("Cover");
            Label("CoverTitle", cover).text = "Kard Monthly";
            magazine.magazineCoverPrefab = EngineHost.MakeAsset(cover);
            GameObject editorial = UiObj("Editorial");
            Label("EditorialText", editorial).text = "Card of the month";
            CardUi(editorial, managers);
            editorial = Prefab(editorial, managers);
            magazine.magazineSections = new List<MagazineManager.MagazineSection>
            {
                new MagazineManager.MagazineSection { sectionTitle = "Editorial", sectionPages = new List<MagazineManager.MagazinePage> { new MagazineManager.MagazinePage { pagePrefab = editorial } } },
                new MagazineManager.MagazineSection { sectionTitle = "Sets", sectionPages = new List<MagazineManager.MagazinePage>(), setSection = true },
                new MagazineManager.MagazineSection { sectionTitle = "Banlist", sectionPages = new List<MagazineManager.MagazinePage>(), banlistSection = true },
            };

            GameObject setPage = UiObj("SetPage");
            Label("SetName", setPage);
            CardUi(setPage, managers);
            magazine.specificSetPagePrefab = Prefab(setPage, managers);
            GameObject banlistPage = UiObj("BanlistPage");
            for (int i = 0; i < 4; i++)
            {
                CardUi(UiObj("BannedCard", banlistPage), managers);
            }
            magazine.banlistPagePrefab = Prefab(banlistPage, managers);
        }

        // The radio's dial, selected in the radio's view; the speaker the stations play from
        static void ShopRadioDial(GameObject managers, GameObject room)
        {
            var radio = Manager<RadioMusicManager>(managers);
            radio.radioAudioSource = Obj("RadioSpeaker", room);
            EngineHost.RegisterAssets("Music/MusicWeMade", new AudioClip { name = "Track3" });
            radio.radioTuningClip = new AudioClip { name = "RadioTuning" };
            radio.musicVolume = 0.6f;
            radio.tuningVolume = 0.3f;
            GameObject dial = Obj("RadioDial", room);
            dial.tag = "3DMouseHover";
            Add<BoxCollider>(dial);
            Add<RadioCollider>(dial).worldColliderSelection = true;
        }

        // Blanks that the code reads a component from
        static void ShopBlankFixes(GameObject managers)
        {

            foreach (GameObject go in EngineHost.SceneObjects())
            {
                foreach (ScrollContainerLogic scroll in go.GetComponents<ScrollContainerLogic>())
                {
                    if (scroll.gridLayoutObject.GetComponent<UnityEngine.UI.GridLayoutGroup>() == null)
                    {
                        Add<UnityEngine.UI.GridLayoutGroup>(scroll.gridLayoutObject).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
                    }
                }
            }
        }

        // ---- Debug keys: the DebugManager, beside the managers it reaches through its parent; its menu shows the day ----
        static void ShopDebug(GameObject managers, GameObject canvas)
        {
            var debug = Add<DebugManager>(Obj("DebugManager", Manager<UIStateManager>(managers).gameObject));
            debug.debugMenu = UiObj("DebugMenu", canvas, false);
            debug.turnNumber = Add<TMPro.TextMeshProUGUI>(UiObj("TurnNumber", debug.debugMenu));
            debug.weatherManagers = Manager<WeatherManagers>(managers);
            debug.uiObjectsToToggle = new List<GameObject> { Manager<InventoryManager>(managers).balanceUiGo.transform.parent.gameObject, Manager<ReputationManager>(managers).reputationUiGo };

            // The debug text, and the speakers' portraits that the debug keys step through
            Manager<DebugTextManager>(managers).debugTextGO = UiObj("DebugText", canvas, false);
            Add<TMPro.TextMeshProUGUI>(Manager<DebugTextManager>(managers).debugTextGO);
            var npcs = Manager<NPCUtility>(managers);
            Manager<DialogueRunner>(managers).characterPortraits = npcs.talkingNpcs.Concat(npcs.scheduledNpcs).Concat(npcs.taskBasedNpcs)
                .Select(npc => new DialogueRunner.CharacterPortrait { characterName = npc.name, portrait = UiObj(npc.name + "Portrait", canvas, false) }).ToList();
        }

        // ---- The calendar: the week's days, 28-day months with their chance of rain, the story's cutscenes ----
        static void ShopCalendar(GameObject managers)
        {
            var week = Manager<WeekManager>(managers);
            // The first turn is a Sunday (GetDayIndex(1) is 2), the week starts on Monday
            string[] dayNames = { "Friday", "Saturday", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday" };
            week.days = dayNames.Select((name, i) => new WeekManager.Day
            {
                name = name, shortName = name.Substring(0, 3), weekStartDay = name == "Monday", declanVisitDay = name == "Monday",
                traffic = name == "Monday" ? WeekManager.DayTraffic.Low : name.StartsWith("S") ? WeekManager.DayTraffic.High : WeekManager.DayTraffic.Medium,
            }).ToList();
            string[] monthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            float[] rain = { 0.4f, 0.4f, 0.3f, 0.3f, 0.2f, 0.1f, 0.1f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f };
            week.months = monthNames.Select((name, i) => new WeekManager.Month { longName = name, shortName = name.Substring(0, 3), chanceOfRain = rain[i] }).ToList();

            Manager<CutsceneScheduler>(managers).cutsceneSchedule = new List<CutsceneScheduler.CutsceneScheduleEntry>
            {
                new CutsceneScheduler.CutsceneScheduleEntry { dayNumber = 32, cutscene = CutsceneManager.Cutscene.EndCredits },
            };
        }

        // ---- NPCs and dialogue: Giuseppe's later scripts, the deck bet, Declan's goals, tags and rewards, the legendaries ----
        static void ShopNpcDialogues(GameObject managers, GameObject room, UIStateManager.UIState[] states)
        {
            ShopGiuseppeLater(managers, room);
            ShopDeckComparison(managers, states[(int)UIStateManager.UIStateType.DeckComparisonState]);
            ShopWeeklyGoals(managers, states);
            ShopLegendaries(managers, room, states[(int)UIStateManager.UIStateType.ClaimLegendaryState].UIObject);
        }

        // After day 1 Giuseppe's scripts unlock the shop's features one by one, and on weekends the human Giuseppe stands at the counter
        static void ShopGiuseppeLater(GameObject managers, GameObject room)
        {
            var giuseppe = Manager<GuiseppeManager>(managers);
            giuseppe.GetComponent<ScriptedNpcSchedule>().scripts.AddRange(new[]
            {
                GiuseppeScript(2, 8f, "GiuseppeBinderTip", CustomerDialogue.DialogueEndSpecialEvent.BinderTutorial),
                GiuseppeScript(3, 8f, "GiuseppeRequestsTip", CustomerDialogue.DialogueEndSpecialEvent.UnlockRequests),
                GiuseppeScript(4, 8f, "GiuseppeTournamentTip", CustomerDialogue.DialogueEndSpecialEvent.UnlockTournaments),
                GiuseppeScript(5, 8f, "GiuseppeTrendingTip", CustomerDialogue.DialogueEndSpecialEvent.TrendingTutorial),
            });
            foreach (Types.NpcScript script in giuseppe.GetComponent<ScriptedNpcSchedule>().scripts.Where(s => s.day > 1))
            {
                script.dialogueEvent.potentialYarnScripts = new List<YarnProgram> { Yarn("Giuseppe") };
            }
            Manager<GiuseppeHumanManager>(managers).giuseppeAtCounter = Obj("GiuseppeAtCounter", room, false);
        }

        // The two decks of a bet or a tournament round: each deck's cards by colour, name, power, ability, winning banner and reasons
        static void ShopDeckComparison(GameObject managers, UIStateManager.UIState state)
        {
            var comparison = state.ManagerObject.GetComponent<DeckComparisonManager>();
            comparison.textAccessor = Manager<GameStateManager>(managers).textAccessor;
            comparison.objectsToDisable = new List<GameObject>();
            comparison.physicalCardPrefab = Prefab(WorldCard("DeckCard"), managers);
            for (int deck = 1; deck <= 2; deck++)
            {
                GameObject parent = UiObj("Deck" + deck, state.UIObject);
                GameObject Text(string name) { GameObject text = UiObj("Deck" + deck + name, parent); Add<TMPro.TextMeshProUGUI>(text); return text; }
                var spots = Enumerable.Range(0, 5).Select(i => Obj("ColourSpot" + i, parent)).ToList();
                GameObject type = Text("Type");
                Add<GenericUIButton>(type);
                GameObject banner = UiObj("Deck" + deck + "WinningBanner", parent, false);
                GameObject winningText = UiObj("Deck" + deck + "WinningText", banner);
                Add<TMPro.TextMeshProUGUI>(winningText);
                GameObject explanation = UiObj("Deck" + deck + "Explanation", banner);
                Add<TMPro.TextMeshProUGUI>(explanation);
                var pick = Add<ZenneTix.SelectDeckToWinButton>(UiObj("PickDeck" + deck, parent));
                pick.deckNumber = deck;
                pick.canBeSelected = true;
                pick.deckHighlight = UiObj("Highlight", pick.gameObject, false);
                Set(comparison, "cardColourSpotsDeck" + deck, spots);
                Set(comparison, "deck" + deck + "Name", Text("Name"));
                Set(comparison, "deck" + deck + "Power", Text("Power"));
                Set(comparison, "deck" + deck + "Type", type);
                Set(comparison, "deck" + deck + "WinningBanner", banner);
                Set(comparison, "deck" + deck + "WinningText", winningText);
                Set(comparison, "deck" + deck + "Explanation", explanation);
                Set(comparison, "deck" + deck + "YourPick", UiObj("Deck" + deck + "YourPick", parent, false));
            }
            PadLinks(true, state.UIObject.GetComponentsInChildren<ZenneTix.SelectDeckToWinButton>());
        }

        // A card in the world: its frame, texts, art and the legendary overlay
        static GameObject WorldCard(string name)
        {
            GameObject card = Obj(name);
            var handler = Add<WorldCardHandler>(card);
            handler.cardFrame = Add<MeshRenderer>(Obj("Frame", card));
            handler.cardFrameTransparent = Add<MeshRenderer>(Obj("FrameTransparent", card));
            handler.physicalArtRenderer = Add<PhysicalArtRenderer>(Obj("Art", card));
            handler.physicalArtRenderer.cardArt = Add<MeshRenderer>(handler.physicalArtRenderer.gameObject);
            LegendaryParts(handler);
            return card;
        }

        // A world card's legendary background, name, overlay and particles
        static void LegendaryParts(WorldCardHandler handler)
        {
            GameObject card = handler.gameObject;
            handler.legendaryCardBackground = Obj("LegendaryBackground", card);
            Add<MeshRenderer>(handler.legendaryCardBackground);
            handler.legendaryCardName = Obj("LegendaryName", card);
            Add<TMPro.TextMeshPro>(handler.legendaryCardName);
            handler.legendaryCardOverlay = Obj("LegendaryOverlay", card, false);
            handler.legendaryParticles = new List<GameObject> { Obj("LegendaryParticles", card, false) };
        }

        // Declan's weekly goals: the two goals offered, their buttons, the tags offered with them, and the reward's claim button
        static void ShopWeeklyGoals(GameObject managers, UIStateManager.UIState[] states)
        {
            // Both read the day from GameTurnManager on their parent
            var creator = Manager<WeeklyGoalCreator>(managers);
            var goals = Manager<GoalManager>(managers);
            creator.transform.SetParent(Manager<GameTurnManager>(managers).transform, false);
            goals.transform.SetParent(Manager<GameTurnManager>(managers).transform, false);

            // The week's goal in the room: its description, days left, progress bar and completion tick
            goals.seasonGoalUIParent = UiObj("WeeklyGoal", states[0].UIObject);
            goals.seasonGoalDescriptions.Add(UiObj("WeeklyGoalDescription", goals.seasonGoalUIParent));
            goals.seasonGoalTimes.Add(UiObj("WeeklyGoalDaysLeft", goals.seasonGoalUIParent));
            goals.seasonGoalDescriptions.Concat(goals.seasonGoalTimes).ToList().ForEach(text => Add<TMPro.TextMeshProUGUI>(text));
            goals.progressBarMaxWidths.Add(UiObj("WeeklyGoalProgressMax", goals.seasonGoalUIParent).GetComponent<RectTransform>());
            goals.progressBars.Add(UiObj("WeeklyGoalProgress", goals.seasonGoalUIParent).GetComponent<RectTransform>());
            Add<UnityEngine.UI.Image>(goals.progressBars[0].gameObject);
            goals.seasonGoalTick = UiObj("WeeklyGoalComplete", goals.seasonGoalUIParent, false);
            goals.goalShake = Add<UIElementAnimate>(goals.seasonGoalUIParent);
            creator.decorationManager = Manager<DecorationManager>(managers).gameObject;
            GameObject goalsUi = states[(int)UIStateManager.UIStateType.SelectSeasonGoalState].UIObject;
            for (int i = 0; i < 2; i++)
            {
                GameObject goal = UiObj("SeasonGoal" + i, goalsUi);
                var button = Add<ZenneTix.SeasonGoalButton>(goal);
                button.seasonGoalIndex = i;
                button.canBeSelected = true;
                button.seasonGoalCreatorManager = creator.gameObject;
                creator.goalDescriptions.Add(UiObj("GoalDescription", goal));
                Add<TMPro.TextMeshProUGUI>(creator.goalDescriptions[i]);
                creator.declanIcons.Add(UiObj("DeclanIcon", goal, false));
                creator.seasonRewardImages.Add(UiObj("RewardImage", goal, false));
                Add<UnityEngine.UI.Image>(creator.seasonRewardImages[i]);
                creator.seasonBoosterRewards.Add(Booster(goal));
                creator.seasonRewardTitles.Add(UiObj("RewardTitle", goal));
                Add<TMPro.TextMeshProUGUI>(creator.seasonRewardTitles[i]);
            }
            PadLinks(true, goalsUi.GetComponentsInChildren<ZenneTix.SeasonGoalButton>());

            var selectTags = Manager<SelectTagUi>(managers);
            GameObject tagsUi = states[(int)UIStateManager.UIStateType.SelectTagsState].UIObject;
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                // The tag shown (its own collider off) and the button over it that selects it and shows its tooltip
                var element = TagElement("TagChoice" + i, tagsUi, true).GetComponent<ZenneTix.TagUIElement>();
                element.colliderToPassHoverInfo = LaptopButton("SelectTag", element.gameObject, () => selectTags.SelectTagElement(index));
                selectTags.tagElements.Add(element);
            }
            PadLinks(true, selectTags.tagElements.Select(element => element.colliderToPassHoverInfo.GetComponent<GenericUIButton>()).ToArray());

            GameObject rewardUi = states[(int)UIStateManager.UIStateType.SelectDecorationState].UIObject;
            var claim = Add<ZenneTix.ClaimDecorationButton>(UiObj("ClaimReward", rewardUi));
            claim.canBeSelected = true;
            claim.decorationManager = Manager<DecorationManager>(managers).gameObject;
            Manager<DecorationManager>(managers).claimDecorationButton = claim;
            goals.claimDecorationButton = claim;
            goals.decorationTitle = UiObj("RewardTitle", rewardUi);
            Add<TMPro.TextMeshProUGUI>(goals.decorationTitle);
            goals.decorationImage = UiObj("RewardDecoration", rewardUi, false);
            Add<UnityEngine.UI.Image>(goals.decorationImage);
            goals.boosterImage = Booster(rewardUi).gameObject;
        }

        static BoosterUIElementHandler Booster(GameObject parent)
        {
            var booster = Add<BoosterUIElementHandler>(UiObj("RewardBooster", parent, false));
            booster.boosterName = Add<TMPro.TextMeshProUGUI>(UiObj("BoosterName", booster.gameObject));
            booster.artRenderer = Add<TwoDCardArtRenderer>(UiObj("BoosterArt", booster.gameObject));
            booster.artRenderer.image = Add<UnityEngine.UI.Image>(booster.artRenderer.gameObject);
            booster.elementsToRecolourBase = new List<UnityEngine.UI.Image>();
            booster.elementsToRecolourBrighter = new List<UnityEngine.UI.Image>();
            return booster;
        }

        // The six legendary cards, each with its unlock condition, their places in the room, and the unlock screen's card
        static void ShopLegendaries(GameObject managers, GameObject room, GameObject claimUi)
        {
            var legendaries = Manager<LegendaryCardManager>(managers);
            string[] names = { "The Phantom Mask", "Gustaf's Stamp", "The Golden Frame", "The Midas Coin", "The Fair Trader", "The Kind Heart" };
            legendaries.legendaryCards = names.Select((name, i) => new Types.LegendaryCard { name = name, unlockCondition = (Types.LegendaryCardUnlock)i }).ToList();
            legendaries.legendaryCardMaterialMappings = legendaries.legendaryCards.Select(l => new LegendaryCardManager.LegendaryCardMaterialMapping { legendaryCardUnlock = l.unlockCondition, material = new Material() }).ToList();
            legendaries.roomLegendaryParent = Obj("RoomLegendaries", room);
            legendaries.roomLegendaries = names.Select(name => Prefab(WorldCard(name), managers)).Select(prefab =>
            {
                GameObject card = UnityEngine.Object.Instantiate(prefab);
                card.transform.SetParent(legendaries.roomLegendaryParent.transform, false);
                card.GetComponent<WorldCardHandler>().legendaryShinyLayer = Obj("ShinyLayer", card, false);
                return card.GetComponent<WorldCardHandler>();
            }).ToList();

            GameObject claimCard = WorldCard("LegendaryCard");
            var collider = Add<WorldCollider>(claimCard);
            collider.worldColliderSelection = true;
            claimCard.tag = "3DMouseHover";
            Add<BoxCollider>(claimCard);
            Add<BasicTranslation>(claimCard);
            Add<BasicTranslation>(claimCard);
            legendaries.legendaryCardToClaimPrefab = Prefab(claimCard, managers);
            legendaries.legendaryCardClaimStartPosition = Obj("ClaimStart", claimUi).transform;
            legendaries.legendaryCardClaimRestPosition = Obj("ClaimRest", claimUi).transform;
            legendaries.legendaryCardClaimFlyOffPosition = Obj("ClaimFlyOff", claimUi).transform;
        }

        // ---- Buying stock: the laptop's shop pages, cart and checkout ----
        static void ShopBuying(GameObject managers, GameObject canvas, UIStateManager.UIState[] states)
        {
            GameObject screen = states[(int)UIStateManager.UIStateType.LaptopState].UIObject;
            var laptop = Manager<LaptopUIManager>(managers);
            var market = Manager<MarketplaceManager>(managers);
            var cursor = Manager<CursorManager>(managers);
            cursor.cardHoverClone ??= Add<CardHoverCloneHandler>(UiObj("CardHoverClone", canvas));
            laptop.hoverCloneParent = cursor.cardHoverClone.gameObject;
            // Each shop's delivery time; the decoration and airline shops list no cards
            market.shops.ForEach(shop => shop.minTimeToDeliver = shop.cardRange == Types.MarketplaceShop.CardRange.Latest ? 2 : 1);
            market.shops.FindAll(shop => shop.decorationShop || shop.airlineShop).ForEach(shop => shop.minAds = shop.maxAds = 0);

            laptop.backToMenuButton = LaptopButton("BackToHome", screen, laptop.BackToHome).gameObject;
            GenericUIButton closeLaptop = LaptopButton("CloseLaptop", screen, laptop.BackButtonPressed);
            GenericUIButton checkout = LaptopButton("Checkout", screen, laptop.GoToCheckout);
            PadLinks(true, laptop.backToMenuButton.GetComponent<GenericUIButton>(), closeLaptop, checkout);

            laptop.shopPageParent = UiObj("ShopPage", screen, false);
            laptop.currentShopName = Add<TMPro.TextMeshProUGUI>(UiObj("ShopName", laptop.shopPageParent));
            laptop.currentShopDeliveryTime = Add<TMPro.TextMeshProUGUI>(UiObj("DeliveryTime", laptop.shopPageParent));
            GameObject discount = UiObj("BulkDiscount", laptop.shopPageParent);
            Add<UIElementAnimate>(discount);
            laptop.discountStaticText = Add<TMPro.TextMeshProUGUI>(UiObj("DiscountLabel", discount));
            laptop.currentShopDiscount = Add<TMPro.TextMeshProUGUI>(UiObj("Discount", discount));
            laptop.shopPageScrollContainer = LaptopScroll("Listings", laptop.shopPageParent, out laptop.shopPageScrollParent);

            laptop.checkoutPageParent = UiObj("CheckoutPage", screen, false);
            laptop.checkoutPageItemsInCartParent = UiObj("ItemsInCart", laptop.checkoutPageParent);
            laptop.checkoutPageScrollContainer = LaptopScroll("CartItems", laptop.checkoutPageItemsInCartParent, out laptop.checkoutScrollParent);
            laptop.processingFeeText = Add<TMPro.TextMeshProUGUI>(UiObj("ProcessingFee", laptop.checkoutPageItemsInCartParent));
            laptop.totalCostText = Add<TMPro.TextMeshProUGUI>(UiObj("TotalCost", laptop.checkoutPageItemsInCartParent));
            laptop.checkoutButton = LaptopButton("Pay", laptop.checkoutPageItemsInCartParent, market.CheckoutCurrentCart);
            laptop.checkoutPageNoItemsInCartParent = UiObj("NoItemsInCart", laptop.checkoutPageParent);
            laptop.checkoutPageNoItemsInCartText = Add<TMPro.TextMeshProUGUI>(UiObj("NoItemsText", laptop.checkoutPageNoItemsInCartParent));
            laptop.successfulCheckoutParent = UiObj("CheckoutSucceeded", screen, false);
            laptop.successfulCheckoutText = Add<TMPro.TextMeshProUGUI>(UiObj("Text", laptop.successfulCheckoutParent));
            laptop.failedCheckoutParent = UiObj("CheckoutFailed", screen, false);
            laptop.failedCheckoutMessage = Add<TMPro.TextMeshProUGUI>(UiObj("Message", laptop.failedCheckoutParent));

            // A listing: what it sells (a card, a booster, a decoration, the airline ticket), its price and its cart button
            GameObject listing = UiObj("Listing");
            var collider = Add<ShopCardCollider>(listing);
            collider.canBeSelected = true;
            collider.price = Add<CardPriceUiElement>(UiObj("Price", listing));
            collider.price.price = Add<TMPro.TextMeshProUGUI>(UiObj("Amount", collider.price.gameObject));
            collider.price.parentTransform = collider.price.GetComponent<RectTransform>();
            collider.cartButton = Add<CartButton>(UiObj("CartButton", listing));
            collider.cartButton.backgroundImages = new List<UnityEngine.UI.Image> { Add<UnityEngine.UI.Image>(UiObj("Back", collider.cartButton.gameObject)), Add<UnityEngine.UI.Image>(UiObj("Front", collider.cartButton.gameObject)) };
            collider.cartButton.tickImage = UiObj("InCart", collider.cartButton.gameObject, false);
            collider.daysLeft = Add<TMPro.TextMeshProUGUI>(UiObj("Text", UiObj("DaysLeft", listing)));
            collider.inCollection = Add<TMPro.TextMeshProUGUI>(UiObj("Text", UiObj("InCollection", listing)));
            collider.discount = Add<TMPro.TextMeshProUGUI>(UiObj("Text", UiObj("Discount", listing)));
            collider.cardImage = UiObj("CardImage", listing);
            CardUi(collider.cardImage, managers);
            collider.boosterImage = UiObj("BoosterImage", listing);
            var booster = Add<BoosterUIElementHandler>(collider.boosterImage);
            booster.boosterName = Add<TMPro.TextMeshProUGUI>(UiObj("BoosterName", collider.boosterImage));
            booster.artRenderer = Add<TwoDCardArtRenderer>(UiObj("Art", collider.boosterImage));
            booster.artRenderer.image = Add<UnityEngine.UI.Image>(booster.artRenderer.gameObject);
            booster.elementsToRecolourBase = new List<UnityEngine.UI.Image>();
            booster.elementsToRecolourBrighter = new List<UnityEngine.UI.Image>();
            collider.decorationImage = UiObj("DecorationImage", listing);
            Add<DecorationSelector>(collider.decorationImage).decorationImage = Add<UnityEngine.UI.Image>(collider.decorationImage);
            collider.decorationHighlight = UiObj("DecorationHighlight", listing);
            Add<UnityEngine.UI.Image>(collider.decorationHighlight);
            collider.airlineParent = UiObj("AirlineTicket", listing);
            Add<TMPro.TextMeshProUGUI>(UiObj("Text", collider.airlineParent)).text = "Card Game Island Ticket";
            laptop.cardListingPrefab = Prefab(listing, managers);

            // The cart's lines: a shop's name, then each item with its price (selecting one takes it out of the cart)
            GameObject shopLine = UiObj("CartShop");
            var shopHandler = Add<CheckoutShopHandler>(shopLine);
            shopHandler.shopName = Add<TMPro.TextMeshProUGUI>(UiObj("ShopName", shopLine));
            shopHandler.shopDiscount = Add<TMPro.TextMeshProUGUI>(UiObj("Discount", shopLine));
            laptop.shopNameCheckoutPrefab = Prefab(shopLine, managers);
            GameObject itemLine = UiObj("CartItem");
            var item = Add<CardNameUIElement>(itemLine);
            item.canBeSelected = true;
            item.text = UiObj("Name", itemLine);
            Add<TMPro.TextMeshProUGUI>(item.text);
            item.price = Add<TMPro.TextMeshProUGUI>(UiObj("Price", itemLine));
            item.cartRemovalButton = Add<GenericUIButton>(UiObj("Remove", itemLine));
            item.cartRemovalButton.canBeSelected = true;
            laptop.cardNameCheckoutPrefab = Prefab(itemLine, managers);
        }

        // ---- Parcels and letters: the mail's spots, the letter (or box) that is opened, the cards and boosters inside ----
        static void ShopMail(GameObject managers, UIStateManager.UIState[] states)
        {
            GameObject core = Manager<GameStateManager>(managers).gameObject;
            var mail = Manager<MailManager>(managers);
            mail.transform.SetParent(core.transform, false);
            mail.mainManagerGo = core;
            GameObject spots = Obj("MailSpots", states[(int)UIStateManager.UIStateType.MailState].UIObject);
            mail.renderSpots = Enumerable.Range(0, 11).Select(i => Obj("MailSpot" + i, spots)).ToList();
            mail.overflowSpot = mail.renderSpots[4].transform;
            // Opening a booster that came by no letter (a draft's, Declan's reward) shows it on the mail's spots
            states[(int)UIStateManager.UIStateType.OpenBoosterState].UIObject = states[(int)UIStateManager.UIStateType.MailState].UIObject;
            mail.letterMaterials = new List<Material> { new Material { name = "Letter" } };

            GameObject letter = MailObject("Letter");
            var collision = Add<LetterCollision>(letter);
            collision.openingParticlesParent = Obj("OpeningParticles", letter, false);
            collision.dragRing = Obj("DragRing", letter);
            collision.dragArrow = Obj("DragArrow", letter, false);
            collision.letterMesh = Obj("LetterMesh", letter);
            Add<MeshRenderer>(collision.letterMesh);
            collision.boxMesh = Obj("BoxMesh", letter);
            collision.boxFront = Obj("BoxFront", collision.boxMesh);
            Add<WorldObjectAnimate>(collision.boxFront);
            collision.fromCgiElements = new List<GameObject>();
            collision.maxParticleMovement = 0.5f;
            mail.letterPrefab = Prefab(letter, managers);

            // A card (or tag, or decoration) of the parcel: selected, it flies off into the collection
            GameObject card = MailObject("MailCard");
            Add<AmbientRotation>(card);
            var item = Add<MailItem>(card);
            item.selectedAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.33f, 1f));
            UnityEventTools.AddPersistentListener(card.GetComponent<BasicTranslation>().onTranslationFinished, item.CardInPlace);
            var worldCard = Add<WorldCardHandler>(card);
            worldCard.cardTitle = Add<TMPro.TextMeshPro>(Obj("CardTitle", card));
            item.cardComponents = new List<GameObject> { worldCard.cardTitle.gameObject };
            item.tagComponents = new List<GameObject> { Obj("Tag", card) };
            Add<WorldTagHandler>(item.tagComponents[0]).worldTag = Obj("TagSprite", item.tagComponents[0]);
            Add<SpriteRenderer>(item.tagComponents[0].GetComponent<WorldTagHandler>().worldTag);
            item.decorationComponents = new List<GameObject> { Obj("Decoration", card) };
            Add<WorldDecorationHandler>(item.decorationComponents[0]);
            mail.cardPrefab = Prefab(card, managers);

            // A booster: held and pulled down, it opens
            GameObject booster = MailObject("MailBooster");
            var mailBooster = Add<MailBooster>(booster);
            mailBooster.toggleOnScreenTranslation = booster.GetComponent<BasicTranslation>();
            mailBooster.dashedCircle = Obj("DashedCircle", booster);
            mailBooster.arrow = Obj("Arrow", booster, false);
            mailBooster.openBoosterTop = Obj("BoosterTop", booster, false);
            var boosterHandler = Add<PhysicalBoosterHandler>(booster);
            boosterHandler.boosterName = Add<TMPro.TextMeshPro>(Obj("BoosterName", booster));
            boosterHandler.baseColourObjects = new List<MeshRenderer>();
            boosterHandler.lighterColourObjects = new List<MeshRenderer>();
            mail.boosterUiPrefab = Prefab(booster, managers);
        }

        // A thing of the mail the player points at: its collider, its flight in and its sway
        static GameObject MailObject(string name)
        {
            GameObject go = Obj(name);
            go.tag = "3DMouseHover";
            Add<BoxCollider>(go);
            Add<BasicTranslation>(go);
            Add<AmbientRotation>(go);
            return go;
        }

        // ---- Handwritten letters: the letter's page, and the letters that come on their turn ----
        static void ShopLetters(GameObject managers, UIStateManager.UIState[] states)
        {
            var letters = Manager<LetterManager>(managers);
            GameObject page = UiObj("LetterPage", states[(int)UIStateManager.UIStateType.LetterState].UIObject);
            letters.defaultLetterParent = UiObj("DefaultLetter", page);
            letters.letterBody = Add<TMPro.TextMeshProUGUI>(UiObj("LetterBody", page));
            letters.letterSigniature = Add<TMPro.TextMeshProUGUI>(UiObj("LetterSignature", page));
            Add<ExitToRoomButton>(UiObj("CloseLetter", page)).canBeSelected = true;
            states[(int)UIStateManager.UIStateType.LetterState].ManagerObject = letters.gameObject;
            var bounties = Manager<BountyBoard>(managers);
            letters.handwrittenLetters = new List<Types.HandwrittenLetter>
            {
                new Types.HandwrittenLetter { turnToArrive = 2, arriveAtStartOfTurn = true, letterMessage = "Dear shopkeeper,<n>The card club has heard of your shop. From tomorrow on, collectors will phone you with their requests.", letterSigniature = "The card club",
                    eventsAfterLetterClose = new List<BetterEventEntry> { new BetterEventEntry((Action)(() => bounties.RequestsUnlocked = true)) }, toEnableForLetter = new List<GameObject>() },
                new Types.HandwrittenLetter { turnToArrive = 3, arriveInMail = true, letterMessage = "To the new card shop,<n>I hear you sell the finest cards in town. I will come and see for myself.", letterSigniature = "A collector",
                    eventsAfterLetterClose = new List<BetterEventEntry>(), toEnableForLetter = new List<GameObject>() },
            };
        }

        // ---- Requests: the phone's request slip, the requests panel (W or its anchor) with a card drop on each request ----
        static void ShopRequests(GameObject managers, GameObject canvas)
        {
            var bounties = Manager<BountyBoard>(managers);
            var phone = Manager<PhoneManager>(managers);
            phone.phoneHandset = bounties.phoneHandset;
            GameObject slip = Obj("RequestSlip");
            Add<BasicTranslation>(slip).destroyOnEnd = true;
            phone.physicalBountyObject = Prefab(slip, managers);
            bounties.requestsAnchor = UiObj("RequestsAnchor", canvas, false);
            var anchor = Add<OpenAnchorClickCollider>(bounties.requestsAnchor);
            anchor.canBeSelected = true;
            anchor.bounties = true;

            var panel = Manager<AcceptedBountiesUiManager>(managers);
            panel.bountyBoard = bounties.gameObject;
            panel.bountiesUI = UiObj("Requests", canvas, false);
            panel.hoverCloseArea.GetComponent<HoverCloseAnchor>().bounties = true;
            panel.bountiesScrollingSection = UiObj("RequestList", UiObj("Section", UiObj("RequestsScroll", panel.bountiesUI)));
            panel.hoverOpenSections = new List<GameObject>();

            GameObject request = UiObj("Request");
            var handler = Add<AttributeBountyUIHandler>(request);
            handler.reward = UiObj("Reward", request);
            Add<TMPro.TextMeshProUGUI>(handler.reward);
            handler.timeLimit = UiObj("DaysLeft", request);
            Add<TMPro.TextMeshProUGUI>(handler.timeLimit);
            GameObject lines = UiObj("Attributes", request);
            handler.descriptiveLine = UiObj("Line", lines);
            Add<TMPro.TextMeshProUGUI>(handler.descriptiveLine);
            Add<UnityEngine.UI.Image>(UiObj("AbilityIcon", handler.descriptiveLine, false));
            handler.largeDescriptiveLine = UiObj("LargeLine", lines);
            Add<TMPro.TextMeshProUGUI>(handler.largeDescriptiveLine);
            Add<UnityEngine.UI.Image>(UiObj("Icon", handler.largeDescriptiveLine, false));
            Add<TMPro.TextMeshProUGUI>(UiObj("SetLetter", handler.largeDescriptiveLine, false));
            handler.repModText = Add<TMPro.TextMeshProUGUI>(UiObj("Text", UiObj("RepChange", request, false)));
            handler.animatedCard = UiObj("AnimatedCard", request);
            Add<UIElementAnimate>(handler.animatedCard);
            CardUi(handler.animatedCard, managers);
            handler.completeTick = UiObj("Complete", request, false);
            handler.legitimateCardObjects = new List<GameObject> { UiObj("CardFits", request, false) };
            handler.illegitimateCardObjects = new List<GameObject> { UiObj("CardDoesNotFit", request, false) };
            panel.attributeBounty = Prefab(request, managers);
            handler.animatedCard.SetActive(false);
            // The requests' board reaches the turn, the inventory and the collection through its parent
            bounties.transform.SetParent(Manager<GameTurnManager>(managers).transform, false);
        }

        // ---- Phone calls: the scripted calls of their days, and the rescue call of a stuck shop (a care package follows) ----
        static void ShopPhoneCalls(GameObject managers)
        {
            YarnProgram calls = Yarn("PhoneCalls");
            Manager<DayEventManager>(managers).phoneCallSchedule.scripts = new List<Types.NpcScript>
            {
                PhoneCall(calls, 3, 10f, "PhoneCallSupplier", CustomerDialogue.DialogueEndSpecialEvent.RecieveFailStateCarePackage),
            };
            var failState = Manager<FailStateManager>(managers);
            failState.failStateScript = PhoneCall(calls, 0, 9.5f, "PhoneCallCarePackage", CustomerDialogue.DialogueEndSpecialEvent.RecieveFailStateCarePackage);
            failState.failStateBalance = 2f;
            failState.nBoostersInCarePackage = 2;
        }

        static Types.NpcScript PhoneCall(YarnProgram script, int day, float time, string node, CustomerDialogue.DialogueEndSpecialEvent end)
        {
            return new Types.NpcScript
            {
                day = day, timeToVisit = time,
                dialogueEvent = new CustomerDialogue.DialogueEventTemplate { startingNode = node, dialogueEndSpecialEvent = end, potentialYarnScripts = new List<YarnProgram> { script },
                    outcomes = new List<CustomerDialogue.DialogueOutcome>(), dialogueVariables = new List<CustomerDialogue.DialogueVariableTemplates>() },
            };
        }

        static GenericUIButton LaptopButton(string name, GameObject parent, UnityEngine.Events.UnityAction call)
        {
            var button = Add<GenericUIButton>(UiObj(name, parent));
            button.canBeSelected = true;
            UnityEventTools.AddPersistentListener(button.selectEvent, call);
            return button;
        }

        static ScrollContainerLogic LaptopScroll(string name, GameObject parent, out GameObject items)
        {
            var scroll = Add<ScrollContainerLogic>(UiObj(name, parent));
            items = UiObj("Items", scroll.gameObject);
            scroll.scrollingSectionObject = items;
            scroll.gridLayoutObject = items;
            Add<UnityEngine.UI.GridLayoutGroup>(items).constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            return scroll;
        }

        // ---- Balance: the inspector's GameBalanceEntry lists, every key the code asks for ----
        static void ShopBalance(GameObject managers)
        {
            var balance = Manager<BalanceUtility>(managers);
            balance.startingValues = Entries(("startingBalance", 20f), ("startingReputation", 0), ("nStartingCommons", 6), ("nStartingUncommons", 3), ("nStartingRares", 1));
            balance.cardValues = Entries(("baseCommonPrice", 0.5f), ("baseUncommonPrice", 1.5f), ("baseRarePrice", 5f), ("shinyPriceModifier", 3f),
                ("poorConditionPriceModifier", 0.5f), ("randomPriceModifier", 0.3f), ("chanceOfShiny", 5), ("chanceOfDamaged", 10),
                ("minAmbientCardPriceFluctuation", -0.05f), ("maxAmbientCardPriceFluctuation", 0.05f));
            balance.customerValues = Entries(("customerWaitAtTableTime", 20f), ("LostRepFromUnservedCustomer", 2), ("nRushHourCustomers", 4), ("rushHourTime", 9),
                ("baseBuyingCustomersQuiet", 2), ("baseBuyingCustomersMedium", 3), ("baseBuyingCustomersBusy", 5),
                ("baseTalkingCustomersQuiet", 0), ("baseTalkingCustomersMedium", 1), ("baseTalkingCustomersBusy", 2));
            balance.marketplaceValues = Entries(("chanceOfRareInStore", 0.1f), ("chanceOfUncommonInStore", 0.3f), ("listingPriceProportion", 1.1f),
                ("shippingPerStore", 1f), ("processingFee", 0.5f), ("maxAdsToRemoveProportion", 0.5f), ("minAdsToRemoveProportion", 0.2f));
            balance.tournamentValues = Entries(("tournamentFee", 10f), ("nSetsForTournament", 2), ("tourneyRepPick", 5), ("tempPriceIncreaseForTournament", 0.2f),
                ("PriceBoostForWinningDeck", 0.1f));
            balance.requestValues = Entries(("requestRewardLowerBound", 1.2f), ("requestRewardUpperBound", 1.5f), ("MaxRequestPriceProportion", 3f),
                ("requestRewardRepPerDollar", 1f), ("requestPunishmentValueProportion", 0.5f), ("requestPunishmentRepAmount", 5));
            balance.trendValues = Entries(("trendingDuration", 3), ("trendingPriceChangeFactor", 1.5f), ("nTrendingCardsFromGlobalEvent", 3));
            balance.newsEventValues = Entries(("DominoEventFlowOnChance", 0.2f));
        }

        static List<BalanceUtility.GameBalanceEntry> Entries(params (string name, object value)[] values)
        {
            return values.Select(v => v.value is int i
                ? new BalanceUtility.GameBalanceEntry { name = v.name, type = BalanceUtility.GameBalanceValueType.Integer, integerValue = i, description = "", stringValue = "" }
                : new BalanceUtility.GameBalanceEntry { name = v.name, type = BalanceUtility.GameBalanceValueType.Float, floatValue = (float)v.value, description = "", stringValue = "" }).ToList();
        }

        // Every GameObject or component field still unset links the scene's manager of that type (a prefab's stays unset), or else gets a
        // blank object named after the field (with a component of the field's type; a bare object starts hidden), and so on for the
        // blank's own fields, two levels down. Links to neighbours for the controller's navigation stay unset.
        static void BlankReferences(GameObject parent, List<MonoBehaviour> level, List<MonoBehaviour> scene, bool prefab = false)
        {
            for (int depth = 0; depth < 3 && level.Count > 0; depth++)
            {
                var added = new List<MonoBehaviour>();
                foreach (MonoBehaviour behaviour in level)
                {
                    for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
                    {
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            Type fieldType = field.FieldType;
                            if ((fieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(fieldType)) || fieldType.IsAbstract
                                || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.IsNotSerialized
                                || (typeof(DirectionalSelectableForController).IsAssignableFrom(fieldType) && behaviour is DirectionalSelectableForController)
                                || field.GetValue(behaviour) as UnityEngine.Object != null)
                            {
                                continue;
                            }
                            MonoBehaviour manager = scene.FirstOrDefault(m => m.GetType() == fieldType);
                            if (manager != null || (depth == 2 && typeof(MonoBehaviour).IsAssignableFrom(fieldType)))
                            {
                                if (!prefab && manager != null)
                                {
                                    field.SetValue(behaviour, manager);
                                }
                                continue;
                            }
                            GameObject blank = UiObj(field.Name, parent, fieldType != typeof(GameObject));
                            object value = fieldType == typeof(GameObject) ? blank : typeof(Transform).IsAssignableFrom(fieldType) ? blank.transform : blank.AddComponent(fieldType);
                            field.SetValue(behaviour, value);
                            if (value is MonoBehaviour blankBehaviour)
                            {
                                added.Add(blankBehaviour);
                            }
                        }
                    }
                }
                level = added;
            }
        }

        static List<MonoBehaviour> SceneManagers(GameObject managers)
        {
            return managers.transform.Cast<Transform>().SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>().Concat(t.GetComponents<MonoBehaviour>())).Distinct().ToList();
        }

        // A prefab asset: its root, built by the caller, with its blanks inside it
        static GameObject Prefab(GameObject root, GameObject managers)
        {
            BlankReferences(root, root.GetComponentsInChildren<MonoBehaviour>().ToList(), SceneManagers(managers), true);
            GiveCurvesKeys(root.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
            return EngineHost.MakeAsset(root);
        }

        // ---- The flight to Card Game Island: on the night a ticket is held, a choice of the legendary to bring ----
        static void ShopIsland(GameObject managers, UIStateManager.UIState[] states)
        {
            GameObject screen = states[(int)UIStateManager.UIStateType.LegendaryCardForCgiState].UIObject;
            Manager<CgiLegendaryCardManager>(managers).selectors = Enumerable.Range(1, 6).Select(i =>
            {
                var selector = Add<ZenneTix.LegendaryCardSelectorForCgi>(UiObj("LegendaryChoice" + i, screen));
                selector.canBeSelected = true;
                Add<LegendaryCardUiComponent>(selector.gameObject).cardImage = Add<UnityEngine.UI.Image>(UiObj("Card", selector.gameObject));
                selector.greyOutCover = UiObj("Locked", selector.gameObject, false);
                selector.trophyIcon = UiObj("Trophy", selector.gameObject, false);
                selector.descriptionParent = UiObj("Description", selector.gameObject, false);
                selector.descriptionText = Add<TMPro.TextMeshProUGUI>(UiObj("Text", selector.descriptionParent));
                return selector;
            }).ToList();
            PadLinks(true, Manager<CgiLegendaryCardManager>(managers).selectors.ToArray());
            Manager<IslandRewardsManagers>(managers).islandDecorations = IslandDecorations();
        }

        // ---- Store events' nights: the tournament, the set-release parties and the story's scheduled cutscenes ----
        static void ShopStoreNights(GameObject managers, GameObject room)
        {
            ShopTournamentNight(managers, room);
            ShopSetReleaseParty(managers, room);
            ShopBoosterDraftNight(managers, room);
            Manager<CutsceneScheduler>(managers).cutsceneSchedule.InsertRange(0, new[]
            {
                new CutsceneScheduler.CutsceneScheduleEntry { dayNumber = 22, cutscene = CutsceneManager.Cutscene.MarlowePhantomMaskMeeting },
                new CutsceneScheduler.CutsceneScheduleEntry { dayNumber = 36, cutscene = CutsceneManager.Cutscene.MarloweCeoMeeting },
            });
        }

        // Giuseppe hosts the rounds from the table, Harry's scripts introduce them; each round's two contestants face each other,
        // their decks are viewed and a winner picked, then their battle plays
        static void ShopTournamentNight(GameObject managers, GameObject room)
        {
            var tournament = Manager<GameStateManager>(managers).GetComponentInChildren<TournamentManager>();
            var rooms = Manager<GameStateManager>(managers).GetComponentInChildren<RoomStateManager>();
            GameObject table = Obj("TournamentTable", room);
            rooms.tournamentStartPoints = SpawnPoints("TournamentSeat", table, 4);
            rooms.tournamentGamePoints = SpawnPoints("TournamentPlace", table, 4);
            rooms.finalBattleContestantPoints = SpawnPoints("FinalBattlePlace", table, 2);
            (tournament.contestant1Name, tournament.contestant1PickText, tournament.contestant1RepText) = Contestant(table, 1);
            (tournament.contestant2Name, tournament.contestant2PickText, tournament.contestant2RepText) = Contestant(table, 2);
            tournament.vsText = Obj("Versus", table, false);
            Add<TMPro.TextMeshPro>(tournament.vsText).text = "VS";
            tournament.battleText = Obj("Battle", table, false);
            Add<TMPro.TextMeshPro>(tournament.battleText).text = "Battle...";
            tournament.startText = Obj("Start", table, false);
            Add<TMPro.TextMeshPro>(tournament.startText).text = "Start!";
            tournament.battleBackground = Obj("BattleBackground", table);
            Add<MeshRenderer>(tournament.battleBackground);
            Add<MaterialAnimator>(tournament.battleBackground);

            tournament.viewDecksCollider = Obj("ViewDecks", table, false);
            var viewDecks = Add<WorldCollider>(tournament.viewDecksCollider);
            viewDecks.worldColliderSelection = true;
            UnityEventTools.AddPersistentListener(viewDecks.selectEvent = new UnityEngine.Events.UnityEvent(), tournament.ViewCompetitorsDecks);
            GameObject host = Obj("GiuseppeHost", table, false);
            var hostCollider = Add<GuiseppeCollider>(host);
            hostCollider.guiseppeManager = Manager<GuiseppeManager>(managers);
            hostCollider.worldColliderSelection = true;
            tournament.dialogueColliderObjects = new List<GameObject> { host };
            foreach (GameObject collider in new[] { tournament.viewDecksCollider, host })
            {
                collider.tag = "RoomObject";
                Add<BoxCollider>(collider);
            }

            YarnProgram rounds = Yarn("Tournament");
            Manager<HarryManager>(managers).scripts.AddRange(new[] { "TournamentStart", "TournamentRound2Intro", "TournamentRound3Intro", "TournamentWinnerRevealed" }
                .Select(node => new Types.NpcScript { dialogueEvent = NpcEvent(rounds, node, CustomerDialogue.DialogueEndSpecialEvent.TournamentScript) }));
        }

        static (TMPro.TextMeshPro, GameObject, GameObject) Contestant(GameObject table, int number)
        {
            GameObject contestant = Obj("Contestant" + number, table, false);
            var name = Add<TMPro.TextMeshPro>(Obj("Contestant" + number + "Name", contestant));
            GameObject rep = Obj("Contestant" + number + "Rep", table, false);
            Add<TMPro.TextMeshPro>(Obj("RepGained", rep));
            GameObject pick = Obj("Contestant" + number + "YourPick", table, false);
            Add<TMPro.TextMeshPro>(pick).text = "Your pick";
            return (name, pick, rep);
        }

        static List<SetReleaseManagers.PartySpawnPoint> SpawnPoints(string name, GameObject parent, int count)
        {
            return Enumerable.Range(0, count).Select(i => new SetReleaseManagers.PartySpawnPoint { point = Obj(name + i, parent), facingForward = true }).ToList();
        }

        // The release nights (the first unreleased set of the set order each) and the party: two groups of guests, the first Kei and
        // Kevin, whose talk is started by pointing at them; filler guests and a few walking around the floor's middle
        static void ShopSetReleaseParty(GameObject managers, GameObject room)
        {
            var releases = Manager<SetReleaseManagers>(managers);
            var rooms = Manager<GameStateManager>(managers).GetComponentInChildren<RoomStateManager>();
            YarnProgram party = Yarn("SetReleaseParty");
            releases.setReleases = new[] { 15, 29, 43 }.Select(day => new SetReleaseManagers.SetRelease
            {
                day = day,
                dialogues = new List<SetReleaseManagers.SetReleaseDialogue>
                {
                    new SetReleaseManagers.SetReleaseDialogue { primaryNpcName = "Kei", otherNpcNames = new List<string> { "Kevin" }, script = new Types.NpcScript { dialogueEvent = NpcEvent(party, "PartyKei") } },
                },
            }).ToList();
            releases.setReleaseMessages = new List<string> { "{setName} is amazing!", "I need the whole of {setName}!" };
            rooms.partyObjects = Obj("PartyDecorations", room, false);
            rooms.setReleaseExitDoor = Obj("PartyExitDoor", room, false);
            rooms.regularExitDoor = Obj("ExitDoor", room);
            GameObject floor = Obj("PartyFloor", room);
            rooms.partySpawnAreas = Enumerable.Range(0, 2).Select(i =>
            {
                GameObject area = Obj("PartyGroup" + i, floor);
                GameObject talk = Obj("PartyTalk", area, false);
                talk.tag = "RoomObject";
                Add<BoxCollider>(talk);
                Add<PartyDialogueCollider>(talk).worldColliderSelection = true;
                return new SetReleaseManagers.PartySpawnArea { spawnPoints = SpawnPoints("PartyGuest", area, 2), empty = true, dialogueIndex = -1, dialogueCollider = talk };
            }).ToList();
            foreach (NPCUtility.NPC guest in Manager<NPCUtility>(managers).taskBasedNpcs)
            {
                guest.partyGoer = true;
            }
            foreach (Types.Waypoint waypoint in Manager<CustomerManager>(managers).storeWaypoints.Where(w => w.category == Types.WaypointCategory.None))
            {
                waypoint.suitableForSetRelease = true;
            }
        }

        // The draft's table: three guests' seats, the twelve boosters laid out (each picked by pointing at it), the piles they go to,
        // and the table's collider that starts the guests' talk; guests without draft talk of their own say the general lines, and
        // a draft talk ends back at the table
        static void ShopBoosterDraftNight(GameObject managers, GameObject room)
        {
            var draft = Manager<BoosterDraftManager>(managers);
            var rooms = Manager<GameStateManager>(managers).GetComponentInChildren<RoomStateManager>();
            GameObject table = Obj("DraftTable", room);
            rooms.boosterDraftSpawnPoints = SpawnPoints("DraftSeat", table, 3);
            rooms.boostersForDraftParent = Obj("DraftBoosters", table, false);
            rooms.boosterDraftCollider = Obj("StartDraft", table, false);
            rooms.boosterDraftCollider.tag = "3DMouseHover";
            Add<BoxCollider>(rooms.boosterDraftCollider);
            var start = Add<WorldCollider>(rooms.boosterDraftCollider);
            start.worldColliderSelection = true;
            UnityEventTools.AddPersistentListener(start.selectEvent = new UnityEngine.Events.UnityEvent(), draft.NextBoosterDraftStep);
            draft.playerRecievalPoint = Obj("PlayerPile", table).transform;
            draft.otherRecievalPoints = Enumerable.Range(0, 3).Select(i => Obj("GuestPile" + i, table).transform).ToList();
            GameObject hand = Obj("NpcHand");
            Add<BasicTranslation>(hand).curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f));
            draft.npcHand = EngineHost.MakeAsset(hand);
            draft.boosterObjects = Enumerable.Range(0, 12).Select(i =>
            {
                GameObject spot = Obj("DraftBoosterSpot", rooms.boostersForDraftParent, false);
                Add<BasicTranslation>(spot);
                GameObject booster = Obj("DraftBooster", spot);
                booster.tag = "3DMouseHover";
                Add<BoxCollider>(booster);
                var physical = Add<PhysicalBoosterHandler>(booster);
                physical.boosterName = Add<TMPro.TextMeshPro>(Obj("BoosterName", booster));
                physical.boosterArt = Add<PhysicalArtRenderer>(Obj("BoosterArt", booster));
                physical.boosterArt.cardArt = Add<MeshRenderer>(physical.boosterArt.gameObject);
                physical.boosterArt.transformToCheckForParralax = booster.transform;
                var pick = Add<DraftBoosterHandler>(booster);
                pick.boosterObject = spot;
                pick.worldColliderSelection = true;
                return spot;
            }).ToList();

            YarnProgram talk = Yarn("BoosterDraft");
            foreach (NPCUtility.NPC guest in Manager<NPCUtility>(managers).talkingNpcs)
            {
                var dialogue = guest.prefab.GetComponent<CustomerDialogue>();
                if (dialogue.boosterDraftStartEvents.Count == 0)
                {
                    dialogue.boosterDraftStartEvents.Add(NpcEvent(talk, "DraftStartChat"));
                }
                if (dialogue.boosterDraftEndEvents.Count == 0)
                {
                    dialogue.boosterDraftEndEvents.Add(NpcEvent(talk, "DraftEndChat"));
                }
                foreach (CustomerDialogue.DialogueEventTemplate draftTalk in dialogue.boosterDraftStartEvents.Concat(dialogue.boosterDraftEndEvents))
                {
                    draftTalk.dialogueEndSpecialEvent = CustomerDialogue.DialogueEndSpecialEvent.BoosterDraftDialogue;
                }
            }
        }

        // ---- A right pick's reputation: the reputation's particles burst ----
        static void ShopEventFeedback(GameObject managers, GameObject canvas)
        {
            var reputation = Manager<ReputationManager>(managers);
            if (reputation.repParticles == null)
            {
                reputation.repParticles = UiObj("RepParticles", canvas);
                Add<ParticleSystem>(reputation.repParticles);
            }
        }

        // ---- Store events: the calendar's booking of a tournament, a booster draft or a clearance night ----
        static void ShopEventBooking(GameObject managers, UIStateManager.UIState[] states)
        {
            var calendar = states[(int)UIStateManager.UIStateType.CalendarState].ManagerObject.GetComponent<CalendarManager>();
            GameObject ui = states[(int)UIStateManager.UIStateType.CalendarState].UIObject;
            if (calendar.calendarDayPrefab == null)
            {
                calendar.fullCalendarDaysParent = UiObj("CalendarDays", calendar.fullCalendar);
                calendar.calendarDayPrefab = CalendarDayPrefab(managers);
                calendar.eventMapping = Enum.GetValues(typeof(Types.CalendarDayEventType)).Cast<Types.CalendarDayEventType>()
                    .Select(type => new Types.CalendaryDayEventMapping { type = type, tooltipText = type.ToString(), sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero) }).ToList();
            }
            // A day's collider is on only while the day is offered for an event; offered for a clearance night, it shows how many cards it would sell
            var dayCollider = calendar.calendarDayPrefab.GetComponent<CalendarDayHandler>().dayCollider.GetComponent<CalendarDayCollider>();
            dayCollider.gameObject.SetActive(false);
            dayCollider.clearanceSaleElements = UiObj("ClearanceSale", dayCollider.gameObject, false);
            dayCollider.claranceSaleCardCount = Add<TMPro.TextMeshProUGUI>(UiObj("CardsSold", dayCollider.clearanceSaleElements));
            calendar.notificationText = Add<TMPro.TextMeshProUGUI>(UiObj("NotificationText", UiObj("CalendarNotification", ui)));

            // Each event's button (its lock message inside) starts the choice of a day
            if (calendar.eventButtonsParent == null)
            {
                calendar.eventButtonsParent = UiObj("EventButtons", ui);
                calendar.lockedTournamentMessage = EventButton(calendar.eventButtonsParent, "TournamentButton", out calendar.createTournamentButton);
                calendar.lockedBoosterDraftMessage = EventButton(calendar.eventButtonsParent, "BoosterDraftButton", out calendar.boosterDraftButton);
                calendar.lockedClearanceSaleMessage = EventButton(calendar.eventButtonsParent, "ClearanceNightButton", out calendar.clearanceSaleButton);
            }
            calendar.tournamentPlanText = EventSelection(calendar.createTournamentButton, calendar.StartTournamentDaySelection);
            calendar.boosterDraftPlanText = EventSelection(calendar.boosterDraftButton, calendar.StartBoosterDraftDaySelection);
            calendar.clearanceNightPlanText = EventSelection(calendar.clearanceSaleButton, calendar.StartClearanceDaySelection);
            PadLinks(false, calendar.createTournamentButton.GetComponent<GenericUIButton>(), calendar.boosterDraftButton.GetComponent<GenericUIButton>(),
                calendar.clearanceSaleButton.GetComponent<GenericUIButton>());

            // The tournament's sets (one selector a released set), its fee and the confirm button
            calendar.tournamentDialogueParent = UiObj("TournamentSets", ui, false);
            calendar.setSelectionDialogTitle = Add<TMPro.TextMeshProUGUI>(UiObj("Title", calendar.tournamentDialogueParent));
            calendar.setSelectionDialogSubTitle = Add<TMPro.TextMeshProUGUI>(UiObj("SubTitle", calendar.tournamentDialogueParent));
            GameObject scroll = UiObj("SetList", calendar.tournamentDialogueParent);
            var scrollLogic = Add<ScrollContainerLogic>(scroll);
            scrollLogic.scrollingSectionObject = UiObj("SetListView", scroll);
            calendar.setNameScrollingSection = scrollLogic.gridLayoutObject = UiObj("Sets", scrollLogic.scrollingSectionObject);
            calendar.nSetsSelectedText = Add<TMPro.TextMeshProUGUI>(UiObj("SetsSelected", calendar.tournamentDialogueParent));
            calendar.nSetsSelectedHighlight = UiObj("SetsMissing", calendar.nSetsSelectedText.gameObject, false);
            calendar.tournamentFeeText = Add<TMPro.TextMeshProUGUI>(UiObj("Fee", calendar.tournamentDialogueParent));
            Add<UIElementAnimate>(calendar.tournamentFeeText.gameObject);
            CutsceneChoiceButton("ConfirmTournament", "Confirm", calendar.tournamentDialogueParent, calendar.TryCreateNewEvent);

            GameObject selector = UiObj("SetSelector");
            var setName = Add<SetNameSelector>(selector);
            setName.canBeSelected = true;
            setName.highlightRing = UiObj("Selected", selector, false);
            setName.setText = Add<TMPro.TextMeshProUGUI>(UiObj("SetName", selector));
            setName.setLetter = Add<TMPro.TextMeshProUGUI>(UiObj("SetLetter", selector));
            setName.setImage = Add<UnityEngine.UI.Image>(UiObj("SetIcon", selector));
            calendar.setNameSelectionPrefab = Prefab(selector, managers);

            // The booster draft's set and price, and its confirm button
            calendar.boosterDraftDialogueParent = UiObj("BoosterDraftBooking", ui, false);
            calendar.boosterDraftSetName = Add<TMPro.TextMeshProUGUI>(UiObj("DraftSet", calendar.boosterDraftDialogueParent));
            calendar.boosterDraftNonDiscountPrice = Add<TMPro.TextMeshProUGUI>(UiObj("DraftPrice", calendar.boosterDraftDialogueParent));
            calendar.boosterDraftDialogueDiscount = UiObj("DraftDiscount", calendar.boosterDraftDialogueParent);
            calendar.boosterDraftDiscountPrice = Add<TMPro.TextMeshProUGUI>(UiObj("DiscountPrice", calendar.boosterDraftDialogueDiscount));
            CutsceneChoiceButton("ConfirmBoosterDraft", "Confirm", calendar.boosterDraftDialogueParent, calendar.TryCreateNewEvent);
        }

        static TMPro.TextMeshProUGUI EventButton(GameObject parent, string name, out GameObject button)
        {
            button = UiObj(name, parent, false);
            Add<UIElementAnimate>(button);
            return Add<TMPro.TextMeshProUGUI>(UiObj("LockedMessage", UiObj("Locked", button, false)));
        }

        // An event's button selected starts the choice of its day; it reads "plan a ..."
        static TMPro.TextMeshProUGUI EventSelection(GameObject button, UnityEngine.Events.UnityAction call)
        {
            var select = Add<GenericUIButton>(button);
            select.canBeSelected = true;
            UnityEventTools.AddPersistentListener(select.selectEvent, call);
            return Add<TMPro.TextMeshProUGUI>(button);
        }

        // A day of the calendar: its number, marks, event icons and (on a day offered for an event) the collider that books it
        static GameObject CalendarDayPrefab(GameObject managers)
        {
            GameObject day = UiObj("CalendarDay");
            var handler = Add<CalendarDayHandler>(day);
            handler.dayNumber = Add<TMPro.TextMeshProUGUI>(UiObj("DayNumber", day));
            handler.cross = UiObj("Past", day, false);
            handler.circle = UiObj("Today", day, false);
            handler.iconSpotsParent = UiObj("Events", day);
            handler.kogRankParent = UiObj("KingOfGamesRank", day, false);
            handler.kogRankLetter = Add<UnityEngine.UI.Image>(UiObj("RankLetter", handler.kogRankParent));
            for (int i = 0; i < 4; i++)
            {
                GameObject spot = UiObj("EventIcon", handler.iconSpotsParent, false);
                Add<UnityEngine.UI.Image>(spot);
                Add<CalendarIcon>(spot);
                Add<UIElementAnimate>(spot).curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f));
            }
            handler.dayCollider = UiObj("DayCollider", day, false);
            var collider = Add<CalendarDayCollider>(handler.dayCollider);
            collider.canBeSelected = true;
            collider.highlight = Add<UnityEngine.UI.Image>(UiObj("Highlight", handler.dayCollider));
            return Prefab(day, managers);
        }
    }
}
