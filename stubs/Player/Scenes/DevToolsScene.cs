// Stand-in for the Unity player: the devTools scene (the card and set editors), built in code.
using System.IO;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildDevTools()
        {
            GameObject managers = Managers(typeof(DevToolsManager), typeof(BalanceUtility), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(AudioManager), typeof(ScreenSizeUtility), typeof(ColourblindManager), typeof(TimerUtility), typeof(CardsForSaleManager), typeof(BargainBinManager));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            var cursorManager = Manager<CursorManager>(managers);
            cursorManager.tooltipContainer = UiObj("Tooltip", canvas);
            cursorManager.tooltipBodyContainerObject = UiObj("TooltipBody", cursorManager.tooltipContainer, false);
            cursorManager.tooltipTitleContainerObject = UiObj("TooltipTitle", cursorManager.tooltipContainer, false);
            cursorManager.dragCardTile = CardView("DraggedCard", canvas, false);
            cursorManager.cardHoverClone = Add<CardHoverCloneHandler>(UiObj("CardHoverClone", canvas));
            cursorManager.cardHoverClone.parentContainer = UiObj("HoverCard", cursorManager.cardHoverClone.gameObject, false);

            // Dragging a card from the list lights the shop's stands and bargain bin: this scene has none.
            var bargainBin = Manager<BargainBinManager>(managers);
            bargainBin.bargainBinCanBeFocussedIndicator = Obj("BargainBinIndicator", bargainBin.gameObject, false);
            bargainBin.binSelectable = Add<DirectionalSelectableForController>(Obj("BargainBinSelectable", bargainBin.gameObject, false));

            GameObject devTools = Manager<DevToolsManager>(managers).gameObject;
            var devToolsManager = devTools.GetComponent<DevToolsManager>();
            var setCreation = Add<SetCreationManager>(devTools);
            setCreation.enabled = false;
            var cardCreation = Add<CardCreationManager>(devTools);
            var ownedCards = Add<OwnedCardsUIManager>(devTools);
            devToolsManager.textAccessor = TextAccessor();
            devToolsManager.utilities = Manager<BalanceUtility>(managers).gameObject;
            // The card prices the dev tools give every card read these balance entries.
            Manager<BalanceUtility>(managers).cardValues = Entries(("baseCommonPrice", 0.5f), ("baseUncommonPrice", 1.5f), ("baseRarePrice", 5f),
                ("randomPriceModifier", 0.3f), ("poorConditionPriceModifier", 0.5f), ("shinyPriceModifier", 3f));

            devToolsManager.menuUI = UiObj("Menu", canvas);
            MenuButton("CardCreationButton", devToolsManager.menuUI, devToolsManager.GoToCardCreation);
            MenuButton("SetCreationButton", devToolsManager.menuUI, devToolsManager.GoToSetCreation);
            PadLinks(false, devToolsManager.menuUI.GetComponentsInChildren<GenericUIButton>());

            // The card list that both editors fill: a scroll container of card tiles.
            GameObject cardList = UiObj("CardList", canvas, false);
            devToolsManager.ownedCardsUI = cardList;
            ScrollContainerLogic collection = ScrollContainer("CardCollection", cardList, out GameObject cardGrid);
            ownedCards.ownedCardsUI = cardList;
            ownedCards.ownedCardsOffset = cardList.GetComponent<RectTransform>();
            ownedCards.ownedCardsOpenAnimation = Add<BasicTranslation>(UiObj("OwnedCardsSlide", cardList));
            ownedCards.cardScrollingSection = cardGrid;
            ownedCards.ownedCardsScrollContainer = collection;
            ownedCards.ownedCardsScrollMidpoint = UiObj("ScrollMidpoint", cardList).transform;
            ownedCards.closeFocussedAreaLeft = UiObj("CloseFocussedAreaLeft", cardList, false);
            ownedCards.collectionAnchor = UiObj("CollectionAnchor", cardList, false);
            ownedCards.cardTilePrefab = CardTilePrefab();

            devToolsManager.cardCreationUI = CardCreationUI(canvas, cardCreation, devToolsManager);
            cardCreation.textAccessor = devToolsManager.textAccessor;
            cardCreation.devToolsManager = devToolsManager;
            cardCreation.cardList = cardList;
            cardCreation.collectionScrollArea = collection.gameObject;

            devToolsManager.setCreationUI = SetCreationUI(canvas, setCreation, devToolsManager);
            setCreation.collectionScrollArea = collection.gameObject;
            // The set editor starts a new set: the game's sets are larger than its 1 rare, 4 uncommon and 7 common slots.
            setCreation.textAccessor = ScriptableObject.CreateInstance<TextAccessor>();
            SetIconFolder();
        }

        static GenericUIButton MenuButton(string name, GameObject parent, UnityAction onSelect)
        {
            var button = Add<GenericUIButton>(UiObj(name, parent));
            button.canBeSelected = true;
            UnityEventTools.AddPersistentListener(button.selectEvent, onSelect);
            return button;
        }

        static TMP_InputField InputField(string name, GameObject parent, UnityAction onEndEdit)
        {
            var field = Add<TMP_InputField>(UiObj(name, parent));
            UnityEventTools.AddPersistentListener(field.onEndEdit, onEndEdit);
            return field;
        }

        // A scroll container (with a collider for the scroll wheel), its moving section and the grid of items in it.
        static ScrollContainerLogic ScrollContainer(string name, GameObject parent, out GameObject grid)
        {
            var scroll = Add<ScrollContainerLogic>(UiObj(name, parent));
            scroll.scrollingSectionObject = UiObj(name + "Section", scroll.gameObject);
            grid = UiObj(name + "Grid", scroll.scrollingSectionObject);
            var layout = Add<GridLayoutGroup>(grid);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 4;
            scroll.gridLayoutObject = grid;
            return scroll;
        }

        // A card drawn in the UI: frame, art, name, texts, power and ability icons, with the marks a card can carry.
        public static GameObject CardView(string name, GameObject parent, bool active = true)
        {
            GameObject card = UiObj(name, parent, active);
            var view = Add<CardImageHandler>(card);
            GameObject artOffset = UiObj("ArtOffset", card);
            var art = Add<TwoDCardArtRenderer>(artOffset);
            art.artOffset = artOffset.transform;
            art.image = Add<Image>(UiObj("Art", artOffset));
            art.rt = art.image.GetComponent<RectTransform>();
            view.cardArtRenderer = art;
            Set(view, "cardArtGO", art.image);
            Set(view, "cardArtResizeParent", artOffset);
            Set(view, "cardTemplateGO", Add<Image>(UiObj("CardTemplate", card)));
            Set(view, "titleGO", Add<TextMeshProUGUI>(UiObj("CardName", card)));
            Set(view, "artistNameGO", Add<TextMeshProUGUI>(UiObj("ArtistName", card)));
            Set(view, "descriptionGO", Add<TextMeshProUGUI>(UiObj("Description", card)));
            Set(view, "setLetter", Add<TextMeshProUGUI>(UiObj("SetLetter", card)));
            Set(view, "setIcon", Add<Image>(UiObj("SetIcon", card)));
            Set(view, "powerGO", Add<Image>(UiObj("Power", card)));
            Set(view, "abilityGO", Add<Image>(UiObj("Ability", card)));
            GameObject colourblind = UiObj("Colourblind", card, false);
            Set(view, "colourblindParent", colourblind);
            Set(view, "colourName", Add<TextMeshProUGUI>(UiObj("ColourName", colourblind)));
            foreach (string mark in new[] { "damageTexture", "nameTearImage", "shinyTexture", "trendingIndicator", "trendingFireParticles" })
            {
                Set(view, mark, UiObj(char.ToUpper(mark[0]) + mark.Substring(1), card, false));
            }
            return card;
        }

        // The tile of a card in the card list, which the list manager clones as many times as it needs.
        static GameObject CardTilePrefab()
        {
            GameObject tile = UiObj("CardTile");
            var button = Add<CardOwnedButton>(tile);
            button.canBeSelected = true;
            button.smallCollider = Add<BoxCollider2D>(tile);
            button.bigCollider = Add<BoxCollider2D>(tile);
            button.tile = UiObj("Tile", tile);
            Add<Image>(button.tile);
            button.focusAnimation = Add<UIElementAnimate>(button.tile);
            button.cardUiElement = CardView("Card", tile);
            button.gradientTexture = UiObj("Gradient", tile);
            button.forSaleIndicator = UiObj("ForSale", tile, false);
            button.chartIndicator = UiObj("Chart", tile, false);
            button.newIndicator = UiObj("New", tile, false);
            button.soldInClearanceSaleIndicator = UiObj("SoldInClearanceSale", tile, false);
            button.fireParticles = UiObj("Fire", tile, false);
            button.favouriteIndicator = UiObj("Favourite", tile, false);
            button.offsetFavouriteIndicator = UiObj("OffsetFavourite", tile, false);
            return EngineHost.MakeAsset(tile);
        }

        static SliderHandler Slider(string name, GameObject parent)
        {
            var slider = Add<SliderHandler>(UiObj(name, parent));
            slider.selector = UiObj("Selector", slider.gameObject);
            slider.endPoint = UiObj("SliderStart", slider.gameObject);
            slider.startPoint = UiObj("SliderEnd", slider.gameObject);
            slider.startPoint.transform.localPosition = new Vector3(100f, 0f, 0f);
            return slider;
        }

        static GameObject CardCreationUI(GameObject canvas, CardCreationManager cards, DevToolsManager devTools)
        {
            GameObject ui = UiObj("CardCreationUI", canvas, false);
            cards.cardCreationUI = ui;
            cards.uiCard = CardView("EditedCard", ui).GetComponent<CardImageHandler>();
            cards.cardName = InputField("CardNameField", ui, cards.UpdateName);
            cards.artistName = InputField("ArtistNameField", ui, cards.UpdateArtistName);
            cards.flavourText = InputField("FlavourTextField", ui, cards.UpdateFlavourText);
            cards.abilityImage = Add<Image>(MenuButton("AbilityButton", ui, cards.IterateAbility).gameObject);
            cards.colourImage = Add<Image>(MenuButton("ColourButton", ui, cards.IterateColour).gameObject);
            cards.powerImage = Add<Image>(UiObj("PowerIcon", ui));
            MenuButton("IncreasePowerButton", ui, cards.IncreasePower);
            MenuButton("DecreasePowerButton", ui, cards.DecreasePower);
            MenuButton("ArtButton", ui, cards.OpenArtSelection);
            MenuButton("LoadCardButton", ui, cards.RenderCardList);
            MenuButton("SaveCardButton", ui, cards.OpenSaveCardDialogue);
            MenuButton("BackButton", ui, devTools.GoToMenu);
            PadLinks(false, System.Array.FindAll(ui.GetComponentsInChildren<GenericUIButton>(), b => b.transform.parent == ui.transform));
            cards.sizeFactorSlider = Slider("ArtSizeSlider", ui);
            cards.artXPositionSlider = Slider("ArtXSlider", ui);
            cards.artYPositionSlider = Slider("ArtYSlider", ui);

            cards.saveCardUI = UiObj("SaveCardUI", canvas, false);
            Add<TextMeshProUGUI>(UiObj("SaveCardPrompt", cards.saveCardUI)).text = "Choose the card to save over";
            MenuButton("SaveAsNewCardButton", cards.saveCardUI, cards.SaveAsNewCard);
            cards.savingNoti = UiObj("SavingNotification", canvas, false);

            cards.artSelectionUI = UiObj("ArtSelectionUI", canvas, false);
            cards.artScrollManager = UiObj("ArtChoices", cards.artSelectionUI);
            GameObject artChoice = UiObj("ArtChoice");
            var artHandler = Add<CardCreatorArtHandler>(artChoice);
            artHandler.canBeSelected = true;
            artHandler.art = Add<Image>(UiObj("Art", artChoice));
            artHandler.darkArt = Add<Image>(UiObj("DarkArt", artChoice));
            cards.artPrefab = EngineHost.MakeAsset(artChoice);

            // The card as it is photographed: a canvas of its own, with the screenshot script that Left Alt fires.
            GameObject screenshotCanvas = UiObj("ScreenshotCanvas");
            screenshotCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(714f, 1000f);
            var screenshot = Add<CardScreenshotOnAlt>(screenshotCanvas);
            Add<CanvasScreenshot>(screenshotCanvas);
            screenshot.canvasToSreenShot = Add<Canvas>(screenshotCanvas);
            screenshot.card = cards;
            // It writes into the data folder's CardImages folder, which the editor's machine held: no code of the game makes it.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "CardImages"));
            cards.screenshotCard = CardView("ScreenshotCard", screenshotCanvas).GetComponent<CardImageHandler>();
            return ui;
        }

        static GameObject SetCreationUI(GameObject canvas, SetCreationManager sets, DevToolsManager devTools)
        {
            GameObject ui = UiObj("SetCreationUI", canvas, false);
            sets.currentSetImage = Add<Image>(MenuButton("SetSymbolButton", ui, sets.ToggleCurrentSetSymbol).gameObject);
            sets.backArrow = Add<Image>(MenuButton("PreviousSetButton", ui, () => sets.SwitchSet(false)).gameObject);
            sets.forwardArrow = Add<Image>(MenuButton("NextSetButton", ui, () => sets.SwitchSet(true)).gameObject);
            sets.setName = InputField("SetNameField", ui, sets.UpdateCurrentSetName);
            MenuButton("NewSetButton", ui, sets.AddNewSet);
            MenuButton("RemoveSetButton", ui, sets.RemoveCurrentSet);
            MenuButton("SaveSetButton", ui, sets.Save);
            MenuButton("BackButton", ui, devTools.GoToMenu);
            PadLinks(false, System.Array.FindAll(ui.GetComponentsInChildren<GenericUIButton>(), b => b.transform.parent == ui.transform));
            ScrollContainer("Rares", ui, out sets.raresScrollArea);
            ScrollContainer("Uncommons", ui, out sets.uncommonsScrollArea);
            ScrollContainer("Commons", ui, out sets.commonsScrollArea);

            GameObject notification = UiObj("Notification", ui, false);
            sets.noti = Add<DevToolsNotification>(notification);
            sets.noti.textArea = Add<TextMeshProUGUI>(UiObj("NotificationText", notification));

            // A set's slot for a card of one rarity, which takes a card dragged from the list.
            GameObject slot = UiObj("SetEditorCard");
            var editorCard = Add<SetEditorCard>(slot);
            editorCard.dragText = UiObj("DragText", slot);
            Add<TextMeshProUGUI>(editorCard.dragText);
            editorCard.cardImage = CardView("SlotCard", slot, false);
            sets.setEditorCardPrefab = EngineHost.MakeAsset(slot);
            return ui;
        }

        // The set editor lists the set icons of the editor's project folder (its working folder): one blank icon a set of the game.
        static void SetIconFolder()
        {
            // The folder sits under the process's base directory, and the loop below puts one file
            // in it for each set listed in setList.json, named from the set's symbol plus .png.
            string icons = Path.Combine(System.AppContext.BaseDirectory, "Assets", "Resources", "Set Icons");
            Directory.CreateDirectory(icons);
            foreach (Types.SetJson set in JsonHelper.FromJson<Types.SetJson>(DataAsset("setList.json").text))
            {
                // Each icon file is written with no bytes, so its name is all it carries; there is
                // no image data in it to load.
                File.WriteAllBytes(Path.Combine(icons, set.symbol + ".png"), new byte[0]);
            }
            // Unity's editor runs with the project folder as its working directory, so this makes
            // the base directory the working directory, and relative paths such as
            // Assets/Resources/Set Icons then reach the folder made above.
            Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
        }
    }
}
