/*
 * Shows a legendary card in the UI by setting the image to the sprite that LegendaryCardManager
 * maps to its unlock condition.
 */
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using KkUtilities;

public class LegendaryCardUiComponent : MonoBehaviour
{
    public UnityEngine.UI.Image cardImage;

    public void SetLegendary(LegendaryCardUnlock unlockCondition)
    {
        cardImage.sprite = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCardMaterialMappings.FirstOrDefault((m) => m.legendaryCardUnlock == unlockCondition).sprite;
    }
}
