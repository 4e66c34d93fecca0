/*
 * Turns a picture frame into a world collider that accepts a dropped card. While the frame is
 * focused, releasing the selection during a physical card drag stores that card and renders its
 * art with a default vertical offset plus an extra offset for a few card ids. A helper crops a
 * sprite out of its texture onto a mesh and rescales the mesh to the sprite's aspect ratio.
 */
using System.Collections.Generic;
using UnityEngine;

public class PictureFrameHandler : WorldCollider
{
    /// <summary>
    /// Extra art offsets keyed by card id, applied after the default offset.
    /// </summary>
    Dictionary<int, Vector2> cardOffsetFudgeFactors = new Dictionary<int, Vector2>()
    {
        { 106, new Vector2(0, 0.02f) },
        { 6, new Vector2(0, -0.04f) }
    };

    public GameObject pictureObject;
    public GameObject setSymbol;
    public Types.Card card;
    public PhysicalArtRenderer artRenderer;

    void Awake()
    {
        base.Awake();

        cursorManager = ManagerUtility.GetManager<CursorManager>();
    }

    public override void HandleFocusStart()
    {
        base.HandleFocusStart();
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();
    }

    public override void HandleFocusUpdate()
    {
        base.HandleFocusUpdate();
        // A drop is detected on the frame the selection is released while this frame has focus and
        // a physical card is being dragged.
        if(cursorManager.draggingPhysicalCard && inputManager.GetSelectionUnpressed()){
            AddCard(cursorManager.currentlyDraggingCard.card);
        }
    }

    public void AddCard(Types.Card toAdd)
    {
        card = toAdd;
        artRenderer.SetArt(toAdd);

        // Apply default fudge factor
        Vector2 defaultFudgeFactor = new Vector2(0, 0.05f);
        // The default offset is applied to every card, and an id-specific offset follows only for
        // ids in the table.
        artRenderer.FudgeArtOffset(defaultFudgeFactor);

        if (cardOffsetFudgeFactors.ContainsKey(toAdd.id))
        {
            artRenderer.FudgeArtOffset(cardOffsetFudgeFactors[toAdd.id]);
        }
    }

    /// <summary>
    /// Copies the sprite's pixels from textureRect into a new texture, which needs a readable
    /// source texture. For a 200x100 sprite on a mesh with x scale 1, x becomes 2, then heightRatio
    /// is 0.4, x is clamped to 0.8 and the offset x is (1-0.5)/2 = 0.25. Portrait sprites take the
    /// same path on z with 0.88.
    /// </summary>
    private void AddAndCropSpriteToMesh(Sprite sprite, GameObject meshObject)
    {
        float spriteWidth = sprite.rect.width;
        float spriteHeight = sprite.rect.height;
        Texture2D croppedTexture = new Texture2D((int)spriteWidth, (int)spriteHeight);
        Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                (int)sprite.textureRect.y,
                                                (int)spriteWidth,
                                                (int)spriteHeight);
        croppedTexture.SetPixels(pixels);
        croppedTexture.Apply();

        meshObject.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", croppedTexture);

        // fix card aspect ratio
        Vector3 cardScale = meshObject.transform.localScale;
        if (spriteWidth > spriteHeight)
        {
            cardScale.x *= (spriteWidth / spriteHeight);
        }
        else
        {
            cardScale.z *= (spriteHeight / spriteWidth);
        }

        if (spriteWidth > spriteHeight)
        {
            float heightRatio = 0.8f / cardScale.x;
            cardScale.x = 0.8f;
            Vector2 frameTextureScale = new Vector2(heightRatio, 1);
            Vector2 frameTextureOffset = new Vector2((1 - (spriteHeight / spriteWidth)) / 2, 1);

            meshObject.GetComponent<MeshRenderer>().material.SetTextureScale("_BaseMap", frameTextureScale);
            meshObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_BaseMap", frameTextureOffset);
        }
        else
        {
            float widthRatio = 0.88f / cardScale.z;
            cardScale.z = 0.88f;
            Vector2 frameTextureScale = new Vector2(1, widthRatio);
            Vector2 frameTextureOffset = new Vector2(1, (1 - (spriteWidth / spriteHeight)) / 2);

            meshObject.GetComponent<MeshRenderer>().material.SetTextureScale("_BaseMap", frameTextureScale);
            meshObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_BaseMap", frameTextureOffset);
        }

        meshObject.transform.localScale = cardScale;
    }
}
