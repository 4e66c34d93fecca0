/*
 * Shows one tip per island map node. The tip texts are localised once into localisedTips.
 * SetTipToDisplay then picks a tip by the position of the map manager's current node in nodes,
 * wrapping with modulo. Initialize runs from Start and again from SetTipToDisplay, so a tip can be
 * shown before Start. The initialized flag keeps the list from being filled twice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using KkUtilities;
using Random = System.Random;

namespace CardGameIsland
{
    public class CgiTipsManager : MonoBehaviour
    {
        public List<IslandNodeCollider> nodes;
        public TextMeshProUGUI nodeTextUi;
        public GameObject tipParent;

        /// <summary>
        /// Source texts passed through localisation. Their order decides which node index shows
        /// which tip.
        /// </summary>
        private List<string> cgiTips = new List<string>()
        {
            "During your End Phase, you Draw 1 Card, plus 1 extra Card for each colour of Creature on your field",
            "When a Player's Deck runs out, all Cards on the Field are Destroyed, and each Player's Discard Pile returns to their Deck Zone",
            "You can spend 1 Warlock Token at any time in the Main Phase to activate your Legendary Card's Effect",
            "The Arena Bonus adds +3 to the Power of all Creature Cards with the corresponding Ability",
            "When you defeat an Opponent's Creature, it's total Power (including Supports) is added to your Trophy Count",
            "The Island Master awaits you on the Eastern side of Card Game Island...",
            "This island is home to 3 unique species of flower: Nelumbo Brawniara, Cassia Beautula, and Plumeriinae Brainius",
            "Arena Power Bonus' and Support Cards count toward Trophies earned",
            "You can us a Mango to discard Cards you don't need, and draw a new Card",
            "Cards in your Hand can be played as either Creatures or Support",
            "Card Game Island is located off the coast of Thailand"
        };

        private List<string> localisedTips = new List<string>();
        private bool initialized;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (initialized)
            {
                return;
            }

            foreach (string _tip in cgiTips)
            {
                localisedTips.Add(LocalisationUtility.GetLocalisation(_tip, false, false));
            }

            initialized = true;
        }

        public void DisableTip()
        {
            tipParent.SetActive(false);
        }

        public void SetTipToDisplay()
        {
            Initialize();

            tipParent.SetActive(true);
            // If the current node is not in nodes, IndexOf gives -1. In C#, -1 % 11 stays -1, so
            // ElementAtOrDefault returns null and the text is set to null.
            int index = nodes.IndexOf(ManagerUtility.GetManager<IslandMapManager>().CurrentNode);

            // Wraps past the end of the list: with 11 tips, node index 13 gives 13 % 11 = 2, the
            // third tip.
            string tipToSet = localisedTips.ElementAtOrDefault(index % localisedTips.Count);

            nodeTextUi.text = tipToSet;
        }
    }
}
