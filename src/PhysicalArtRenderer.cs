/*
 * Shows card art on a mesh by cropping a texture into a material, then setting its offset and
 * tiling from the card's data. When parralaxArt is on, it shifts the art horizontally each frame
 * from a watched transform's yaw.
 */
using UnityEngine;
public class PhysicalArtRenderer : MonoBehaviour
{
    public MeshRenderer cardArt;
    public float foilOffsetFactor;
    public Transform transformToCheckForParralax;
    Vector2 defaultTiling;
    Material artMaterial;
    Vector2 defaultArtOffset;
    public bool parralaxArt;
    const float rotationMidpoint = 180f;

    private void Update()
    {
        if (parralaxArt)
        {
            // The offset is zero when the yaw is 180. For example, a yaw of 170 with
            // foilOffsetFactor 100 moves the art +0.1 in x from its default offset.
            var angle = rotationMidpoint - transformToCheckForParralax.eulerAngles.y;
            var offset = new Vector2(defaultArtOffset.x, defaultArtOffset.y);
            offset.x += angle / foilOffsetFactor;
            artMaterial.SetTextureOffset("_BaseMap", offset);
        }
    }

    /// <summary>
    /// The order matters here: SetCardArt creates the material and its default tiling, which the
    /// offset and size setters then modify.
    /// </summary>
    public void SetArt(Types.Card cardToSet)
    {
        SetCardArt(CardLibraryManager.GetCardArtTexture(cardToSet));
        SetXOffset(cardToSet.artXPosition);
        SetYOffset(cardToSet.artYPosition);
        SetArtSizeFactor(cardToSet.artSize);
   
        // Captured after the card's offsets are applied, so parallax moves relative to the card's
        // own art position.
        defaultArtOffset = artMaterial.GetTextureOffset("_BaseMap"); 
    }

    public void FudgeArtOffset(Vector2 offset)
    {
        var artOffset = cardArt.material.GetTextureOffset("_BaseMap");
        artOffset.x += offset.x;
        artOffset.y += offset.y;
        cardArt.material.SetTextureOffset("_BaseMap", artOffset);
    }

    public void SetCardArt(Types.CardArtTexture cardTexture)
    {
        artMaterial = ImageUtility.AddAndCropSpriteToMesh(cardTexture, cardArt.gameObject);
        defaultTiling = artMaterial.GetTextureScale("_BaseMap");
    }

    public void SetArtSizeFactor(float factor)
    {
        // Tiling is divided by factor, so a factor of 2 halves the tiling and shows the art twice
        // as large.
        artMaterial.SetTextureScale("_BaseMap", defaultTiling * (1/factor));
    }

    public void SetXOffset(float factor)
    {
        var offset = cardArt.material.GetTextureOffset("_BaseMap");
        // The card position is stored negated.
        offset.x = -factor;
        cardArt.material.SetTextureOffset("_BaseMap", offset);
    }

    public void SetYOffset(float factor)
    {
        var offset = cardArt.material.GetTextureOffset("_BaseMap");
        offset.y = -factor;
        cardArt.material.SetTextureOffset("_BaseMap", offset);
    }
}
