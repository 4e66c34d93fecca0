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
            typeof(GameStateManager), typeof(GameTurnManager), typeof(DayEventManager), 
            typeof(RoomStateManager), typeof(DoorClockManager), typeof(AudioManager),
            typeof(ControllerManager), typeof(CardsForSaleManager),
            typeof(BoosterDraftManager), typeof(ScreenBlackoutManager), typeof(ReputationManager), typeof(TagManager), typeof(LegendaryCardManager),
            typeof(GoalManager), typeof(SetReleaseManagers), typeof(TrendManager), typeof(CustomerManager), typeof(ClearanceSaleManager),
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
            { UIStateManager.UIStateType.RoomState, new[] { typeof(RoomFocusManager) } },
            { UIStateManager.UIStateType.LaptopState, new[] { typeof(LaptopUIManager), typeof(MarketplaceManager) } },
            { UIStateManager.UIStateType.MailState, new[] { typeof(MailManager) } },
            { UIStateManager.UIStateType.CardBinderState, new[] { typeof(CardBinderManager) } },
            { UIStateManager.UIStateType.ShopExteriorState, new[] { typeof(TurnSummaryManager) } },
            { UIStateManager.UIStateType.CardPreviewState, new[] { typeof(CardDisplayManager) } },
            { UIStateManager.UIStateType.DeckComparisonState, new[] { typeof(DeckComparisonManager) } },
            { UIStateManager.UIStateType.EditDecorationsState, new[] { typeof(DecorationManager) } },
            { UIStateManager.UIStateType.CalendarState, new[] { typeof(CalendarManager) } },
            { UIStateManager.UIStateType.MagazineState, new[] { typeof(MagazineManager) } },
        };

        static void BuildShop()
        {
            GameObject managers = Managers(shopManagers);
            // Siblings the game reaches with GetComponent (and the room's managers, a child that reaches them through its parent)
            GameObject core = Manager<GameStateManager>(managers).gameObject;
            core.AddComponent<InputManager>();
            core.AddComponent<CursorManager>();
            core.AddComponent<UIStateManager>();
            Manager<GameTurnManager>(managers).gameObject.AddComponent<ClockAnimator>();
            Manager<GameTurnManager>(managers).gameObject.AddComponent<WeekManager>();
            Manager<GameTurnManager>(managers).gameObject.AddComponent<InventoryManager>();
            Manager<GameTurnManager>(managers).gameObject.AddComponent<OwnedCardsUIManager>();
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
            ShopBuying(managers, canvas, states);
            ShopMail(managers, states);
            ShopLetters(managers, states);
            ShopRequests(managers, canvas);
            ShopPhoneCalls(managers);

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
            turns.roomManager = Manager<RoomStateManager>(managers).gameObject;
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
                transform = transforms[i], category = c, cardDisplay = null,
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
            GameObject balance = UiObj("Balance", canvas);
            Add<UIElementAnimate>(balance);
            inventory.balanceUiGo = UiObj("BalanceText", balance);
            Add<TMPro.TextMeshProUGUI>(inventory.balanceUiGo);
            inventory.balanceDeltaUiGo = UiObj("BalanceDelta", canvas);
            Add<TMPro.TextMeshProUGUI>(inventory.balanceDeltaUiGo);

            // The mini notification ("Game saved...")
            var notifications = Manager<NotificationManager>(managers);
            notifications.miniNotiText = UiObj("MiniNotification", canvas, false);
            Add<TMPro.TextMeshProUGUI>(notifications.miniNotiText);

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
            EngineHost.RegisterAssets("Music/MusicWeMade", new AudioClip { name = "Track1" }, new AudioClip { name = "Track2" });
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

            // The balance flashes in its frame as money is spent or comes in
            var inventory = Manager<InventoryManager>(managers);
            GameObject balance = UiObj("Balance", canvas);
            Add<UIElementAnimate>(balance);
            inventory.balanceUiGo.transform.SetParent(balance.transform, false);
            inventory.balanceBlip = UiObj("BalanceBlip", balance, false);
            Add<UIElementAnimate>(inventory.balanceBlip);
            laptop.backToMenuButton = LaptopButton("BackToHome", screen, laptop.BackToHome).gameObject;
            LaptopButton("CloseLaptop", screen, laptop.BackButtonPressed);
            LaptopButton("Checkout", screen, laptop.GoToCheckout);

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
            mail.letterMaterials = new List<Material> { new Material { name = "Letter" } };

            GameObject letter = MailObject("Letter");
            var collision = Add<LetterCollision>(letter);
            collision.openingParticlesParent = Obj("OpeningParticles", letter, false);
            collision.dragRing = Obj("DragRing", letter);
            collision.dragArrow = Obj("DragArrow", letter, false);
            collision.letterMesh = Obj("LetterMesh", letter);
            Add<MeshRenderer>(collision.letterMesh);
            collision.boxMesh = Obj("BoxMesh", letter, false);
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

            // The legendary cards the mail checks for (a booster's last card, a letter's legendary), each still locked
            var legendaries = Manager<LegendaryCardManager>(managers);
            legendaries.legendaryCards = Enum.GetValues(typeof(Types.LegendaryCardUnlock)).Cast<Types.LegendaryCardUnlock>()
                .Select(unlock => new Types.LegendaryCard { name = "Legendary " + unlock, unlockCondition = unlock }).ToList();
            legendaries.roomLegendaryParent = Obj("RoomLegendaries");
            legendaries.roomLegendaries = legendaries.legendaryCards.Select(l => Add<WorldCardHandler>(Obj("RoomLegendary", legendaries.roomLegendaryParent))).ToList();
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
            panel.hoverCloseArea.transform.SetParent(panel.bountiesUI.transform, false);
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
            // A request's reputation flies to the reputation bar as particles
            var reputation = Manager<ReputationManager>(managers);
            reputation.repParticles = Obj("RepParticles", reputation.reputationUiGo);
            Add<ParticleSystem>(reputation.repParticles);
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
            balance.customerValues = Entries(("customerWaitAtTableTime", 20f), ("LostRepFromUnservedCustomer", 2), ("nRushHourCustomers", 4), ("rushHourTime", 2),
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
    }
}
