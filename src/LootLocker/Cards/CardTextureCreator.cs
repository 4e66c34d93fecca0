/*
 * Renders a card face into a render texture and assigns it to the material's _BaseColorMap. The
 * texture is chosen by card id, so renderTextures needs an entry at every id rendered. While that
 * id's flag in textureCreated is false, the card is set on cardParent and the camera renders into
 * the texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardTextureCreator : MonoBehaviour
{
    public Camera camera;
    public CardImageHandler cardParent;
    public List<RenderTexture> renderTextures;
    private List<bool> textureCreated;

    private bool initialized = false;

    public Material RenderCard(Types.PhysicalCard card, Material material)
    {
        if(!initialized)
        {
            Initialize();
        }

        int index = card.card.id;

        RenderTexture texture = this.renderTextures[index];
        bool created = this.textureCreated[index] ;

        if(!created)
        {
            cardParent.SetPhysicalCard(card);

            this.camera.targetTexture = texture;

            camera.Render();
        }

        material.SetTexture("_BaseColorMap", texture);

        return material;
    }

    /// <summary>
    /// Creates one false flag per render texture, keeping the flag list index-aligned with
    /// renderTextures.
    /// </summary>
    private void Initialize()
    {
        this.textureCreated = new List<bool>();
        foreach (RenderTexture r in this.renderTextures)
        {
            this.textureCreated.Add(false);
        }
    }
}
