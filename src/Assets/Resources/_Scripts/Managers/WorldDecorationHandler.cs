/*
 * Shows a decoration in the world, either as a set poster holding the card from the decoration
 * prefab's picture frame or as a sprite taken from a UI Image that DecorationManager fills.
 */
using Rewired;
using static Types;
using UnityEngine;
using UnityEngine.UI;
public class WorldDecorationHandler : MonoBehaviour
{
    public GameObject worldDec;
    public GameObject setPoster;
    public Image throwawayImage;
    public SpriteRenderer decorationImage;

    public void RenderDecoration(Decoration decoration)
    {
        if (decoration.setPoster)
        {
            setPoster.SetActive(true);
            decorationImage.gameObject.SetActive(false);
            setPoster.GetComponent<PictureFrameHandler>().AddCard(decoration.prefab.GetComponent<PictureFrameHandler>().card);
        }
        else
        {
            setPoster.SetActive(false);
            decorationImage.gameObject.SetActive(true);
            ManagerUtility.GetManager<DecorationManager>().SetImageForDecoration(decoration, throwawayImage, true);
            decorationImage.sprite = throwawayImage.sprite;
            // The scale is divided by the texture height over 500, so a 1000-pixel-tall texture
            // halves the current scale.
            float factor = throwawayImage.sprite.texture.height / 500f;
            decorationImage.transform.localScale /= factor;
        }
    }
}
