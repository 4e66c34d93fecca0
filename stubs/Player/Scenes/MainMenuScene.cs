// Stand-in for the Unity player: the mainMenu scene, built in code.
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildMainMenu()
        {
            GameObject managers = Managers(typeof(MainMenuManagers), typeof(SaveSlotManager), typeof(ReorderSetsManager), typeof(CreditsManager),
                typeof(PauseManager), typeof(PlayerOptionsManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(AudioManager), typeof(ScreenBlackoutManager), typeof(TimerUtility), typeof(ScreenSizeUtility), typeof(ColourblindManager), typeof(LocalisedTMProUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            Blackout(managers, canvas);
            PauseMenu(managers, canvas);

            SaveSlots(managers, canvas);
            ReorderSets(managers, canvas);

            var credits = Manager<CreditsManager>(managers);
            credits.creditsParent = UiObj("CreditsPanel", canvas, false);
            credits.creditsText = Add<TMPro.TextMeshProUGUI>(UiObj("CreditsText", credits.creditsParent));
            credits.textAnimate = Add<UIElementAnimate>(credits.creditsText.gameObject);
            credits.creditsEntries = new List<CreditsManager.CreditsEntry>
            {
                new CreditsManager.CreditsEntry { title = "Made by", names = new List<string> { "Mile Ra" } },
                new CreditsManager.CreditsEntry { title = "Published by", names = new List<string> { "Torralor" } },
                new CreditsManager.CreditsEntry { title = "Thank you for playing!", names = new List<string>() },
            };

            var mainMenu = Manager<MainMenuManagers>(managers);
            mainMenu.textAccessor = TextAccessor();
            mainMenu.pauseManager = Manager<PauseManager>(managers);
            mainMenu.loadingBlackout = UiObj("LoadingBlackout", canvas, false);
            mainMenu.versionText = Add<TMPro.TextMeshProUGUI>(UiObj("VersionText", canvas));

            // The menu card rises and flips when selected; the buttons lie on it and answer once it has turned.
            GameObject cardMount = Obj("MenuCardMount");
            GameObject card = Obj("MenuCard", cardMount);
            card.tag = "RoomObject";
            Add<BoxCollider>(card);
            var cardAnimator = Add<MenuCardAnimator>(card);
            cardAnimator.worldColliderSelection = true;
            cardAnimator.riseAmount = 1f;
            cardAnimator.textButtons = mainMenu.textButtons;

            GameObject menu = Obj("Menu", cardMount);
            foreach (MenuCollider.MenuButtonType type in System.Enum.GetValues(typeof(MenuCollider.MenuButtonType)))
            {
                GameObject button = Obj(type.ToString(), menu);
                button.tag = "RoomObject";
                Add<BoxCollider>(button);
                Add<TMPro.TextMeshPro>(button).text = type == MenuCollider.MenuButtonType.NewGame ? "New Game" : type.ToString();
                Add<LocalisedTMPro>(button);
                var menuCollider = Add<MenuCollider>(button);
                menuCollider.menuButtonType = type;
                menuCollider.worldColliderSelection = true;
                mainMenu.textButtons.Add(button);
            }
            PadLinks(false, mainMenu.textButtons.ConvertAll(b => b.GetComponent<MenuCollider>()).ToArray());
        }

        // The save-slot screen: three slots, each with its King of Games toggle, and the warning shown before overwriting a save.
        static void SaveSlots(GameObject managers, GameObject canvas)
        {
            var slots = Manager<SaveSlotManager>(managers);
            slots.saveSlotParent = UiObj("SaveSlots", canvas, false);
            slots.slotScreenParent = UiObj("SlotScreen", slots.saveSlotParent);
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                GameObject slot = UiObj("SaveSlot", slots.slotScreenParent);
                slots.saveSlotColliders.Add(Add<BoxCollider2D>(slot));
                slots.saveSlotTexts.Add(Add<TMPro.TextMeshProUGUI>(slot));
                var button = Add<GenericUIButton>(slot);
                button.canBeSelected = true;
                UnityEventTools.AddPersistentListener(button.selectEvent, () => slots.SelectSlot(index));
                UnityEventTools.AddPersistentListener(button.hoverStartEvent, () => slots.SlotHovered(index));

                GameObject toggleObject = UiObj("KingOfGamesToggle", slot, false);
                Add<TMPro.TextMeshProUGUI>(toggleObject).text = "King of Games";
                Add<LocalisedTMPro>(toggleObject);
                var toggle = Add<KingOfGamesToggle>(toggleObject);
                toggle.tick = UiObj("KingOfGamesTick", toggleObject, false);
                slots.kingOfGamesToggles.Add(toggle);
                UnityEventTools.AddBoolPersistentListener(button.hoverStartEvent, toggle.ParentFocussed, true);
                UnityEventTools.AddBoolPersistentListener(button.hoverEndEvent, toggle.ParentFocussed, false);
                PadLinks(false, button, toggle);
            }
            // The slots stand in a row, each with its toggle below; the first takes the focus when the slots show again after the warning.
            PadLinks(true, slots.saveSlotColliders.ConvertAll(c => c.GetComponent<GenericUIButton>()).ToArray());
            slots.saveSlotColliders[0].GetComponent<GenericUIButton>().defaultFocusForUi = true;

            GameObject back = UiObj("SaveSlotsBack", slots.slotScreenParent);
            Text(back, "Back");
            var backButton = Add<GenericUIButton>(back);
            backButton.canBeSelected = true;
            UnityEventTools.AddPersistentListener(backButton.selectEvent, slots.CloseSlotScreen);

            slots.warningScreenParent = UiObj("WarningScreen", slots.saveSlotParent, false);
            Text(UiObj("WarningText", slots.warningScreenParent), "This slot holds a save. Start a new game over it?");
            GameObject confirm = UiObj("ConfirmNewGame", slots.warningScreenParent);
            Text(confirm, "Yes");
            var confirmButton = Add<GenericUIButton>(confirm);
            confirmButton.canBeSelected = true;
            UnityEventTools.AddPersistentListener(confirmButton.selectEvent, slots.StartNewGameInSelectedSlot);
            GameObject cancel = UiObj("CancelNewGame", slots.warningScreenParent);
            Text(cancel, "No");
            var cancelButton = Add<GenericUIButton>(cancel);
            cancelButton.canBeSelected = true;
            UnityEventTools.AddBoolPersistentListener(cancelButton.selectEvent, slots.ToggleWarningUi, false);
            PadLinks(true, confirmButton, cancelButton);
            cancelButton.defaultFocusForUi = true;

            slots.loadScreen = UiObj("LoadScreen", slots.saveSlotParent, false);
            Text(UiObj("LoadingText", slots.loadScreen), "Loading...");
        }

        // The reorder-sets screen: a scrolling list of one component a set not yet released, each with its up and down buttons.
        static void ReorderSets(GameObject managers, GameObject canvas)
        {
            var reorder = Manager<ReorderSetsManager>(managers);
            reorder.reorderSetParent = UiObj("ReorderSets", canvas, false);
            GameObject scroll = UiObj("SetScroll", reorder.reorderSetParent);
            GameObject section = UiObj("SetScrollSection", scroll);
            GameObject list = UiObj("SetList", section);
            var grid = Add<UnityEngine.UI.GridLayoutGroup>(list);
            grid.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 1;
            var scrollLogic = Add<ScrollContainerLogic>(scroll);
            scrollLogic.scrollingSectionObject = section;
            scrollLogic.gridLayoutObject = list;
            reorder.setComponentParent = list.transform;
            GameObject back = UiObj("ReorderSetsBack", reorder.reorderSetParent);
            Text(back, "Back");
            var backButton = Add<GenericUIButton>(back);
            backButton.canBeSelected = true;
            UnityEventTools.AddBoolPersistentListener(backButton.selectEvent, reorder.ToggleReorderSetsMenu, false);

            GameObject prefab = UiObj("SetReorderComponent");
            var elements = Add<SetReorderComponentElements>(prefab);
            elements.setName = Add<TMPro.TextMeshProUGUI>(UiObj("SetName", prefab));
            elements.moveSetUpButton = UiObj("MoveSetUp", prefab);
            elements.moveUpButton = Add<GenericUIButton>(elements.moveSetUpButton);
            UnityEventTools.AddBoolPersistentListener(elements.moveUpButton.selectEvent, elements.MoveSet, true);
            elements.moveSetDownButton = UiObj("MoveSetDown", prefab);
            elements.moveDownButton = Add<GenericUIButton>(elements.moveSetDownButton);
            UnityEventTools.AddBoolPersistentListener(elements.moveDownButton.selectEvent, elements.MoveSet, false);
            reorder.setComponentPrefab = EngineHost.MakeAsset(prefab);
        }
    }
}
