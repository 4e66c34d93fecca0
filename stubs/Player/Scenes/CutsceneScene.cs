// Stand-in for the Unity player: the cutscene scene, with one CutsceneData a cutscene and its events as the inspector wired them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using Yarn.Unity;
using ZenneTix;
using static CutsceneManager;

namespace Player
{
    public static partial class SceneBuilders
    {
        /// <summary>
        /// The cutscene scene is assembled here in code at run time, whereas the Unity player
        /// deserializes a scene file saved by the editor; each field set below takes the place of a
        /// value the inspector would have serialized into that file.
        /// </summary>
        static void BuildCutscene()
        {
            GameObject managers = Managers(typeof(CutsceneManager), typeof(ScreenBlackoutManager), typeof(InputManager), typeof(ControllerManager),
                typeof(CursorManager), typeof(PauseManager), typeof(PlayerOptionsManager), typeof(AudioManager), typeof(CreditsManager),
                typeof(ClearanceNightAnimationManager), typeof(GiuseppeHumanManager), typeof(TimerUtility), typeof(ScreenSizeUtility),
                typeof(ColourblindManager), typeof(LocalisedTMProUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            Blackout(managers, canvas);
            // The cutscene's fade holds longer, so that its title is read before the scene shows
            Manager<ScreenBlackoutManager>(managers).blackoutObject.GetComponent<UIElementAnimate>().curve =
                new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(6f, 1f), new Keyframe(6.5f, 0f));
            PauseMenu(managers, canvas);
            DialogueUI dialogueUi = DialogueBox(managers, canvas);
            Npcs(managers);

            var cutscene = Manager<CutsceneManager>(managers);
            cutscene.textAccessor = TextAccessor();
            cutscene.loadingScreenParent = UiObj("LoadingScreen", canvas, false);
            cutscene.dialogueUi = dialogueUi.dialogueContainer.transform.parent.gameObject;

            GameObject office = Obj("WarlockOffice"), beach = Obj("Beach"), clearance = Obj("ClearanceNightRoom");
            cutscene.cutsceneLocations = new List<CutsceneLocationData>
            {
                new CutsceneLocationData { location = CutsceneLocation.WarlockOffice, locationObjectsToEnable = new List<GameObject> { office } },
                new CutsceneLocationData { location = CutsceneLocation.Beach, locationObjectsToEnable = new List<GameObject> { beach } },
                new CutsceneLocationData { location = CutsceneLocation.ClearanceNight, locationObjectsToEnable = new List<GameObject> { clearance } },
            };
            cutscene.humanGiuseppeBeach = Obj("GiuseppeHuman", beach);
            cutscene.birdGiuseppeBeach = Obj("GiuseppeBird", beach);
            cutscene.pizzaParentBeach = Obj("Pizza", beach);
            cutscene.chippyParentBeach = Obj("Chips", beach);
            cutscene.beachNpcGuestParent = Obj("BeachGuest", beach).transform;
            cutscene.beachCardsScript = Yarn("BeachCards");
            cutscene.beachCardsScriptNode = "BeachCards";
            cutscene.beachLegendaryScript = Yarn("BeachLegendary");
            cutscene.beachLegendaryScriptNode = "BeachLegendary";
            cutscene.beachReputationScript = Yarn("BeachReputation");
            cutscene.beachReputationScriptNode = "BeachReputation";

            YarnProgram intro = Yarn("IntroWarlockCompany"), marlowe = Yarn("Marlowe");
            cutscene.cutscenes = new List<CutsceneData>
            {
                CutsceneOf(CutsceneManager.Cutscene.IntroWarlockCompany, CutsceneLocation.WarlockOffice, "Warlock Company Headquarters", "Ten years ago",
                    CutsceneTalk(intro, "IntroWarlockCompany", "Christopher Marlowe"), CutsceneEventAt(0.5f, cutscene.FinishCutscene)),
                CutsceneOf(CutsceneManager.Cutscene.MarlowePhantomMaskMeeting, CutsceneLocation.WarlockOffice, "Warlock Company Headquarters", "",
                    CutsceneTalk(marlowe, "MarlowePhantomMaskMeeting", "Christopher Marlowe"), CutsceneEventAt(0.5f, cutscene.FinishCutscene)),
                CutsceneOf(CutsceneManager.Cutscene.MarloweCeoMeeting, CutsceneLocation.WarlockOffice, "Warlock Company Headquarters", "",
                    CutsceneTalk(marlowe, "MarloweCeoMeeting", "Christopher Marlowe"), CutsceneEventAt(0.5f, cutscene.FinishCutscene)),
                CutsceneOf(CutsceneManager.Cutscene.BeachScene, CutsceneLocation.Beach, "Muscle Beach", ""),
                CutsceneCredits(managers, canvas, cutscene),
                CutsceneClearanceNight(managers, canvas, cutscene),
            };
        }

        static CutsceneData CutsceneOf(CutsceneManager.Cutscene type, CutsceneLocation location, string primaryText, string secondaryText, params object[] events)
        {
            var data = new CutsceneData
            {
                cutscene = type, location = location, cutsceneIntroPrimaryText = primaryText, cutsceneIntroSecondaryText = secondaryText,
                cutsceneEvents = new List<CutsceneEvent>(), objectsToEnable = new List<GameObject>(),
            };
            foreach (object cutsceneEvent in events)
            {
                if (cutsceneEvent is CutsceneEvent single) data.cutsceneEvents.Add(single);
                else data.cutsceneEvents.AddRange((List<CutsceneEvent>)cutsceneEvent);
            }
            return data;
        }

        static CutsceneEvent CutsceneEventAt(float timeBeforeEvent, Action call)
        {
            return new CutsceneEvent { timeBeforeEvent = timeBeforeEvent, cutsceneEvent = new BetterEventEntry(call) };
        }

        // Two seconds in, the dialogue's nodes are analysed, its script added and the dialogue started
        static List<CutsceneEvent> CutsceneTalk(YarnProgram script, string node, string speaker)
        {
            return new List<CutsceneEvent>
            {
                CutsceneEventAt(2f, () => ManagerUtility.GetManager<DialogueUI>().AnalyseNodes(script)),
                CutsceneEventAt(0f, () => ManagerUtility.GetManager<DialogueRunner>().AddScript(script, node, new Dictionary<string, CustomerDialogue.DialogueVariable>())),
                CutsceneEventAt(0f, () => ManagerUtility.GetManager<DialogueRunner>().StartDialogue(node, speaker, UIStateManager.UIStateType.RoomState)),
            };
        }

        // The credits roll, then the choice: back to the shop in King of Games mode, or to the menu
        static CutsceneData CutsceneCredits(GameObject managers, GameObject canvas, CutsceneManager cutscene)
        {
            var credits = Manager<CreditsManager>(managers);
            credits.creditsParent = UiObj("CreditsPanel", canvas, false);
            credits.creditsText = Add<TextMeshProUGUI>(UiObj("CreditsText", credits.creditsParent));
            credits.textAnimate = Add<UIElementAnimate>(credits.creditsText.gameObject);
            credits.textAnimate.animatePosition = true;
            credits.textAnimate.positionDelta = new Vector3(0f, 2000f, 0f);
            credits.textAnimate.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(10f, 1f)) { postWrapMode = WrapMode.ClampForever };
            credits.creditsEntries = new List<CreditsManager.CreditsEntry>
            {
                new CreditsManager.CreditsEntry { title = "Made by", names = new List<string> { "Mile Ra" } },
                new CreditsManager.CreditsEntry { title = "Published by", names = new List<string> { "Torralor" } },
                new CreditsManager.CreditsEntry { title = "Thank you for playing!", names = new List<string>() },
            };
            GameObject choice = UiObj("CreditsChoice", credits.creditsParent, false);
            credits.continueKogButton = CutsceneChoiceButton("ContinueKingOfGames", "King of Games", choice, cutscene.BackToGameKog);
            CutsceneChoiceButton("BackToMenu", "Main Menu", choice, cutscene.BackToMenu).GetComponent<GenericUIButton>().defaultFocusForUi = true;
            PadLinks(true, choice.GetComponentsInChildren<GenericUIButton>());

            CutsceneData data = CutsceneOf(CutsceneManager.Cutscene.EndCredits, CutsceneLocation.WarlockOffice, "Credits", "",
                CutsceneEventAt(0f, credits.textAnimate.StartAnimation), CutsceneEventAt(10f, () => choice.SetActive(true)));
            data.objectsToEnable.Add(credits.creditsParent);
            return data;
        }

        static GameObject CutsceneChoiceButton(string name, string text, GameObject parent, UnityEngine.Events.UnityAction call)
        {
            var button = Add<GenericUIButton>(UiObj(name, parent));
            button.canBeSelected = true;
            Add<TextMeshProUGUI>(button.gameObject).text = text;
            Add<LocalisedTMPro>(button.gameObject);
            // UnityEventTools belongs to the UnityEditor namespace, which Unity leaves out of
            // player builds; here it is called at run time to add the persistent listener that the
            // inspector would otherwise have stored with the button's select event.
            UnityEventTools.AddPersistentListener(button.selectEvent, call);
            return button.gameObject;
        }

        // The clearance night's crowd: the sold cards fly in, each pays out, and the exit circle ends the cutscene
        static CutsceneData CutsceneClearanceNight(GameObject managers, GameObject canvas, CutsceneManager cutscene)
        {
            var crowd = Manager<ClearanceNightAnimationManager>(managers);
            GameObject panel = UiObj("ClearanceNightPanel", canvas);
            crowd.cardSpawn = UiObj("CardSpawn", panel);
            crowd.moneySpawn = UiObj("MoneySpawn", panel);
            crowd.moneyCount = Add<TextMeshProUGUI>(UiObj("MoneyCount", panel));
            crowd.repCount = Add<TextMeshProUGUI>(UiObj("RepCount", panel));
            crowd.gainMoneyAnimation = Add<UIElementAnimate>(crowd.moneyCount.gameObject);
            crowd.gainRepAnimation = Add<UIElementAnimate>(crowd.repCount.gameObject);
            crowd.repParticles = Add<ParticleSystem>(crowd.repCount.gameObject);
            crowd.exitCircleAnimation = Add<UIElementAnimate>(UiObj("ExitCircle", panel));
            crowd.exitCircleAnimation.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)) { postWrapMode = WrapMode.ClampForever };
            // Assigning a new UnityEvent first discards any listener already on the field; the
            // persistent listener is then added with the editor-only UnityEventTools, which a
            // Unity player build does not contain.
            UnityEventTools.AddPersistentListener(crowd.exitCircleAnimation.onAnimationFinished = new UnityEngine.Events.UnityEvent(), cutscene.FinishCutscene);
            crowd.cardPrefab = EngineHost.MakeAsset(UiObj("ClearanceCard"));
            Add<UIElementAnimate>(crowd.cardPrefab).curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f)) { postWrapMode = WrapMode.ClampForever };
            CutsceneCardImage(crowd.cardPrefab);
            crowd.spawnFrequencyCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(5f, 0.1f));
            crowd.moneyPrefab = EngineHost.MakeAsset(UiObj("Money"));
            Add<UIElementAnimate>(crowd.moneyPrefab).curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f)) { postWrapMode = WrapMode.ClampForever };

            CutsceneData data = CutsceneOf(CutsceneManager.Cutscene.ClearanceNight, CutsceneLocation.ClearanceNight, "Clearance Night", "",
                CutsceneEventAt(0f, crowd.SetupClearanceNight), CutsceneEventAt(1f, crowd.StartAnimating));
            data.objectsToEnable.Add(panel);
            return data;
        }

        // A card's face: the CardImageHandler with the parts it fills in
        static void CutsceneCardImage(GameObject parent)
        {
            var card = Add<CardImageHandler>(UiObj("Card", parent));
            foreach (string image in new[] { "cardArtGO", "powerGO", "abilityGO", "cardTemplateGO", "setIcon" })
            {
                Set(card, image, Add<UnityEngine.UI.Image>(UiObj(image.Replace("GO", ""), card.gameObject)));
            }
            foreach (string text in new[] { "titleGO", "artistNameGO", "descriptionGO", "setLetter", "colourName" })
            {
                Set(card, text, Add<TextMeshProUGUI>(UiObj(text.Replace("GO", ""), card.gameObject)));
            }
            foreach (string part in new[] { "cardArtResizeParent", "colourblindParent", "damageTexture", "nameTearImage", "shinyTexture", "trendingIndicator", "trendingFireParticles" })
            {
                Set(card, part, UiObj(part, card.gameObject, false));
            }
            card.cardArtRenderer = Add<TwoDCardArtRenderer>(UiObj("Art", card.gameObject));
            card.cardArtRenderer.rt = card.cardArtRenderer.GetComponent<RectTransform>();
            card.cardArtRenderer.image = Add<UnityEngine.UI.Image>(card.cardArtRenderer.gameObject);
            card.cardArtRenderer.artOffset = card.cardArtRenderer.transform;
            card.trendingMessage = Add<TextMeshProUGUI>(UiObj("TrendingMessage", card.gameObject));
        }
    }
}
