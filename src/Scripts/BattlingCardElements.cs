/*
 * Fills in the sticker overlays on a battling card. The card art goes through the image handler,
 * and the power and ability stickers are shown only when a value is passed in. ResetElements hides
 * both stickers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattlingCardElements : MonoBehaviour
{
    public GameObject powerStickerParent;
    public GameObject abilityStickerParent;
    public Image abilityStickerIcon;
    public TextMeshProUGUI powerStickerAmount;
    public CardImageHandler cardImageHandler;

    public void ResetElements()
    {
        powerStickerParent.SetActive(false);
        abilityStickerParent.SetActive(false);
    }

    public void SetPower(int power)
    {
        powerStickerParent.SetActive(true);
        powerStickerAmount.text = power.ToString();
    }

    public void SetAbility(int abilityId)
    {
        abilityStickerParent.SetActive(true);
        abilityStickerIcon.sprite = CardLibraryManager.GetAbilitySprite(abilityId);
    }

    /// <summary>
    /// int.MinValue means "no override". For example, SetCard(card, 3) shows a power sticker of 3
    /// and leaves the ability sticker as it already was, since nothing here hides it.
    /// </summary>
    public void SetCard(Types.PhysicalCard card, int overridePower = int.MinValue, int overrideAbility = int.MinValue)
    {
        cardImageHandler.SetPhysicalCard(card);
        
        if (overrideAbility != int.MinValue)
        {
            SetAbility(overrideAbility);
        }

        if (overridePower != int.MinValue)
        {
            SetPower(overridePower);
        }
    }
}
