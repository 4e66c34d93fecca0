/*
 * A selectable map node built on GenericUIButton. The scene supplies its type, nextNodes links,
 * opponent, arena and scoreToWin. IslandMapManager sets Id, MysteryNode and FirstBattle and may
 * change nodeType. Selecting the node hands it to IslandMapManager.NodeSelected.
 */
using System.Collections.Generic;
using ZenneTix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CardGameIsland
{
    public class IslandNodeCollider : GenericUIButton
    {
        [Header("Island Node Setup")]
        public IslandNodeType nodeType;
        public List<IslandNodeCollider> nextNodes;

        public Image icon;
        public Image modifierIcon;
        public GameObject selectableBlocker;
        public bool startingNode;
        public GameObject arrivalAnimation;
        public string opponentName;
        public TextMeshProUGUI descriptionText;
        public CardGameArenaManagers.ArenaType arenaType;
        /// <summary>
        /// Copied into CardGameManager.scoreToWin when the node resolves to a battle.
        /// </summary>
        public int scoreToWin = 20;

        private bool mysteryNode;
        private bool firstBattle;

        private int id;

        public int Id
        {
            get => id;
            set => id = value;
        }

        public bool MysteryNode
        {
            get => mysteryNode;
            set => mysteryNode = value;
        }

        public bool FirstBattle
        {
            get => firstBattle;
            set => firstBattle = value;
        }

        /// <summary>
        /// canBeSelected and selectableBlocker both take the given value.
        /// </summary>
        public void ToggleSelectable(bool toggle)
        {
            canBeSelected = toggle;
            selectableBlocker.SetActive(toggle);
        }

        public void ToggleActive(bool toggle)
        {
            // Unlit nodes tint the icon and modifier badge 70 % grey.
            var color = toggle ? Color.white : new Color(.7f, .7f, .7f);
            icon.color = color;
            modifierIcon.color = color;
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<IslandMapManager>().NodeSelected(this);
        }

        [System.Serializable]
        public enum IslandNodeType
        {
            Battle,
            Shop,
            Mystery,
            FinalBattle,
            BattleBrain,
            BattleBraun,
            BattleBeauty,
            Campfire,
            FreeCard,
            StartingNode,
            BattleNoModifier
        }
    }
}
