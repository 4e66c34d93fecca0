// Stand-in for the Unity player: the NPC roster (NPCUtility) with the NPC prefabs and their dialogue events, as every scene holds it.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static CustomerDialogue;

namespace Player
{
    public static partial class SceneBuilders
    {
        // The NPCUtility under the managers with its lists: talking customers, scheduled NPCs (Giuseppe, Marlowe),
        // task-based NPCs (the postie, Declan) and the generated customers' prefab, names and animations.
        public static NPCUtility Npcs(GameObject managers)
        {
            var npcs = Add<NPCUtility>(Obj("NPCUtility", managers));
            npcs.talkingNpcs = new List<NPCUtility.NPC>();
            npcs.scheduledNpcs = new List<NPCUtility.NPC>();
            npcs.taskBasedNpcs = new List<NPCUtility.NPC>();
            YarnProgram kei = Yarn("Kei"), kevin = Yarn("Kevin"), piccolo = Yarn("Piccolo");
            YarnProgram giuseppe = Yarn("Giuseppe"), marlowe = Yarn("Marlowe"), postie = Yarn("Postie"), declan = Yarn("Declan");

            var sellOffer = NpcEvent(kei, "KeiSellOffer", DialogueEndSpecialEvent.None,
                new DialogueOutcome { nodeName = "KeiSellAccept", playerGainVariables = new List<string> { "price" }, playerLossVariables = new List<string> { "card" }, hearts = 1 });
            sellOffer.dialogueVariables.Add(new DialogueVariableTemplates { variableType = DialogueVariableType.Card, variableName = "card", cardFromPlayersInventory = true, potentialCardRarities = new List<Types.CardRarity>(), relativeVariable = "" });
            sellOffer.dialogueVariables.Add(new DialogueVariableTemplates { variableType = DialogueVariableType.MoneyRangeOfMarketPrice, variableName = "price", relativeVariable = "card", rangeMin = 1.1f, rangeMax = 1.3f, potentialCardRarities = new List<Types.CardRarity>() });
            CustomerDialogue keiDialogue = Npc("Kei", npcs.talkingNpcs).GetComponent<CustomerDialogue>();
            keiDialogue.potentialEvents.Add(sellOffer);
            keiDialogue.flavourEvents.Add(NpcEvent(kei, "KeiFlavour"));
            keiDialogue.boosterDraftStartEvents.Add(NpcEvent(kei, "KeiDraftStart"));
            keiDialogue.boosterDraftEndEvents.Add(NpcEvent(kei, "KeiDraftEnd"));
            CustomerDialogue kevinDialogue = Npc("Kevin", npcs.talkingNpcs).GetComponent<CustomerDialogue>();
            kevinDialogue.potentialEvents.Add(NpcEvent(kevin, "KevinChat", DialogueEndSpecialEvent.None, new DialogueOutcome { nodeName = "KevinChatKind", playerGainVariables = new List<string>(), playerLossVariables = new List<string>(), hearts = 1 }));
            kevinDialogue.flavourEvents.Add(NpcEvent(kevin, "KevinFlavour"));
            Npc("Piccolo", npcs.talkingNpcs).GetComponent<CustomerDialogue>().flavourEvents.Add(NpcEvent(piccolo, "PiccoloFlavour"));

            GameObject giuseppeNpc = Npc("Giuseppe Facing Right", npcs.scheduledNpcs);
            giuseppeNpc.GetComponent<CustomerDialogue>().specificEvents.Add(NpcEvent(giuseppe, "IslandFailStart"));
            Add<ScriptedNpcSchedule>(giuseppeNpc).scripts = new List<Types.NpcScript>();
            Add<ScriptedNpcSchedule>(Npc("Christopher Marlowe", npcs.scheduledNpcs)).scripts = new List<Types.NpcScript>
            {
                new Types.NpcScript { day = 5, timeToVisit = 12f, dialogueEvent = NpcEvent(marlowe, "MarloweVisit") },
            };

            CustomerDialogue postieDialogue = Npc("Postie Gustaf", npcs.taskBasedNpcs).GetComponent<CustomerDialogue>();
            postieDialogue.potentialEvents.Add(NpcEvent(postie, "PostieDelivery", DialogueEndSpecialEvent.Mail));
            postieDialogue.flavourEvents.Add(NpcEvent(postie, "PostieFlavour"));
            // Declan's specific events in the order of CustomerDialogue.SpecificEvent
            CustomerDialogue declanDialogue = Npc("Declan O'Regan", npcs.taskBasedNpcs).GetComponent<CustomerDialogue>();
            declanDialogue.specificEvents.Add(NpcEvent(declan, "DeclanCounterInspection", DialogueEndSpecialEvent.GoToWeeklyGoalSelection));
            declanDialogue.specificEvents.Add(NpcEvent(declan, "DeclanGoalFail", DialogueEndSpecialEvent.GoToWeeklyGoalSelection));
            declanDialogue.specificEvents.Add(NpcEvent(declan, "DeclanGoalPass", DialogueEndSpecialEvent.GoToSeasonReward));
            declanDialogue.specificEvents.Add(NpcEvent(declan, "DeclanBargainBin", DialogueEndSpecialEvent.UnlockBargainBin));

            npcs.generatedNpcPrefab = NpcPrefab("Customer");
            npcs.generatedNpcNames = new List<string> { "Ava", "Ben", "Cal", "Dot" };
            npcs.generatedNpcAnimationStates = new List<NPCUtility.AnimationStateParent>
            {
                new NPCUtility.AnimationStateParent { animationStates = NpcAnimationStates(), footstepSound = "" },
            };
            npcs.nGeneratedNpcs = 4;
            return npcs;
        }

        static GameObject Npc(string name, List<NPCUtility.NPC> list)
        {
            GameObject prefab = NpcPrefab(name);
            list.Add(new NPCUtility.NPC { name = name, prefab = prefab, footstepSound = "" });
            return prefab;
        }

        // A dialogue event template: the Yarn script and its starting node, what ends it, and what each end node gives and takes
        static DialogueEventTemplate NpcEvent(YarnProgram script, string startingNode, DialogueEndSpecialEvent end = DialogueEndSpecialEvent.None, params DialogueOutcome[] outcomes)
        {
            return new DialogueEventTemplate
            {
                potentialYarnScripts = new List<YarnProgram> { script },
                startingNode = startingNode,
                dialogueEndSpecialEvent = end,
                outcomes = new List<DialogueOutcome>(outcomes),
                dialogueVariables = new List<DialogueVariableTemplates>(),
                script = new Types.NpcScript(),
            };
        }

        static List<CustomerAnimation.AnimationState> NpcAnimationStates()
        {
            var states = new List<CustomerAnimation.AnimationState>();
            foreach (CustomerAnimation.AnimationType type in System.Enum.GetValues(typeof(CustomerAnimation.AnimationType)))
            {
                states.Add(new CustomerAnimation.AnimationState { type = type, frames = new List<Texture> { new Texture2D(128, 128), new Texture2D(128, 128) } });
            }
            return states;
        }

        static T NpcAnimate<T>(GameObject go) where T : Component
        {
            T animate = Add<T>(go);
            Set(animate, "curve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f)));
            return animate;
        }

        // An NPC prefab (an asset, out of the scene) with the parts its components use; its collider, the object
        // the player points at to talk, is named after the NPC.
        static GameObject NpcPrefab(string name)
        {
            GameObject npc = Obj(name);
            var elements = Add<CustomerElements>(npc);
            elements.npcName = name;
            GameObject spritePivot = Obj("SpritePivot", npc);
            Add<Billboard>(spritePivot);
            elements.bopAnimation = NpcAnimate<BasicScaleAnimate>(spritePivot);
            elements.sprite = Obj("Sprite", spritePivot);
            Add<MeshRenderer>(elements.sprite);
            elements.shadow = Obj("Shadow", npc);
            elements.heart = Obj("Heart", npc, false);
            elements.speechBubble = Obj("SpeechBubble", npc, false);
            elements.floatingCard = Obj("FloatingCard", npc, false);
            elements.floatingTag = Obj("FloatingTag", npc, false);
            elements.reputationIndicator = Obj("ReputationIndicator", npc, false);
            elements.tooExpensive = Add<NpcSpeechBubbleHandler>(Obj("TooExpensive", npc));
            elements.tooExpensive.text = Add<TextMeshPro>(Obj("Text", elements.tooExpensive.gameObject));
            elements.footDust = Add<ParticleSystem>(Obj("FootDust", npc));
            elements.controllerButtonUiElements = new List<ControllerButtonUiElement>();
            elements.debugText = Add<TextMeshPro>(Obj("DebugText", npc));

            GameObject collider = Obj(name, npc, false);
            collider.tag = "RoomObject";
            Add<BoxCollider>(collider);
            var customerCollider = Add<CustomerCollider>(collider);
            customerCollider.parent = npc;
            customerCollider.spritePivot = spritePivot;
            customerCollider.highlightRing = Obj("HighlightRing", collider, false);
            customerCollider.worldColliderSelection = true;
            elements.colliders = new List<GameObject> { collider };

            var animation = Add<CustomerAnimation>(npc);
            animation.sprite = elements.sprite;
            animation.spritePivot = spritePivot;
            animation.shadowSprite = elements.shadow;
            animation.animationStates = NpcAnimationStates();
            animation.beachAnimationStates = new List<CustomerAnimation.AnimationState>();
            animation.timeToChangeFrame = 0.2f;
            animation.increaseSizeCurve = NpcAnimate<WorldObjectAnimate>(elements.sprite);
            animation.decreaseSizeCurve = NpcAnimate<WorldObjectAnimate>(elements.shadow);

            var dialogue = Add<CustomerDialogue>(npc);
            dialogue.spritePivot = spritePivot;
            dialogue.potentialEvents = new List<DialogueEventTemplate>();
            dialogue.flavourEvents = new List<DialogueEventTemplate>();
            dialogue.boosterDraftStartEvents = new List<DialogueEventTemplate>();
            dialogue.boosterDraftEndEvents = new List<DialogueEventTemplate>();
            dialogue.cgiBattleDialogues = new List<DialogueEventTemplate>();
            dialogue.specificEvents = new List<DialogueEventTemplate>();
            return EngineHost.MakeAsset(npc);
        }
    }
}
