/*
 * Fits card art to fixed proportions and converts between Unity sprite and texture types. Each
 * method is stateless and works only on the objects passed in. ScaleVectorToAspect resizes a
 * vector so its shorter side matches a goal size. The two crop methods branch on whether the art
 * is landscape or portrait. They then put the image on a mesh material or on a sprite renderer,
 * with tiling or size values taken from the aspect ratio.
 */
using UnityEngine;

public static class ImageUtility
{
    #region Card Art
    /// <summary>
    /// Divides both components by one factor, so the ratio is kept while the shorter side (height
    /// when landscape, width otherwise) ends up equal to the matching goalSize component; e.g.
    /// (200,100) with goal (50,50) gives factor 2 and returns (100,50).
    /// </summary>
    public static Vector2 ScaleVectorToAspect(Vector2 sizeRect, Vector2 goalSize)
    {
        if (sizeRect.x > sizeRect.y)
        {
            float factor = sizeRect.y / goalSize.y;
            sizeRect.x /= factor;
            sizeRect.y /= factor;
        }
        else
        {
            float factor = sizeRect.x / goalSize.x;
            sizeRect.x /= factor;
            sizeRect.y /= factor;
        }
        return sizeRect;
    }
    /// <summary>
    /// Builds a sprite over the whole texture with its pivot at the centre.
    /// </summary>
    public static Sprite CreateSpriteFromTexture(Texture2D texture)
    {
        return Sprite.Create(
            texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(0.5f, 0.5f)
        );
    }
    /// <summary>
    /// Wraps the same native GPU resource in a Texture2D typed as RGB24 with no mipmaps and
    /// non-linear colour, so no pixel copy is made here.
    /// </summary>
    public static Texture2D ToTexture2D(Texture texture)
    {
        return Texture2D.CreateExternalTexture(
            texture.width,
            texture.height,
            TextureFormat.RGB24,
            false, false,
            texture.GetNativeTexturePtr());
    }
    /// <summary>
    /// Reading .material gives this renderer its own material instance, so the texture and tiling
    /// changes do not touch the shared material asset.
    /// </summary>
    public static Material AddAndCropSpriteToMesh(Types.CardArtTexture texture, GameObject meshObject)
    {
        meshObject.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", texture.texture);
        Vector3 localScale = meshObject.transform.localScale;
        // Landscape art gets the tiling built from heightAspect; e.g. localScale.x 1 and a 2:1
        // texture give 2, then heightAspect 0.71 / 2 = 0.355 and a texture scale of (0.30175,
        // 0.85).
        if (texture.width > texture.height)
        {
            //Fit rectangles based on the height.
            localScale.x *= (texture.width / texture.height);

            float xDimension = 0.71f; //Wider
            float heightAspect = xDimension / localScale.x;
            localScale.x = xDimension;

            float scaleDownMultiplier = 0.85f;
            Vector2 newScale = new Vector2(heightAspect, 1) * scaleDownMultiplier;
            Vector2 textureOffset = new Vector2((1 - (texture.height / texture.width)) / 2, 1);

            float offsetMultipler = 1.18f;
            textureOffset.x *= offsetMultipler;
            

            float offsetMultiplerY = 1.05f;
            textureOffset.y *= offsetMultiplerY;



            meshObject.GetComponent<MeshRenderer>().material.SetTextureScale("_BaseMap", newScale);
        }
        else
        {
            //Fit rectangles based on the width.
            localScale.z *= (texture.height / texture.width);

            float yDimension = 0.74f; //Taller
            float widthAspect = yDimension / localScale.z;
            localScale.z = yDimension;

            Vector2 newScale = new Vector2(1, widthAspect);
            meshObject.GetComponent<MeshRenderer>().material.SetTextureScale("_BaseMap", newScale);
        }
        return meshObject.GetComponent<MeshRenderer>().material;
    }

    public static void AddAndCropSpriteToSpriteRenderer(Sprite sprite, GameObject spriteRenderer)
    {
        // Rect sizes are truncated to ints for the copy, so any fractional part of the sprite rect
        // is dropped.
        float width = sprite.rect.width;
        float height = sprite.rect.height;
        Texture2D texture2D = new Texture2D((int)width, (int)height);
        // Copies only the sprite's own region out of its source texture, which may be an atlas;
        // GetPixels needs that texture to be readable.
        Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
            (int)sprite.textureRect.y,
            (int)width,
            (int)height);
        texture2D.SetPixels(pixels);
        // Apply uploads the copied pixels to the GPU; without it the new texture would render
        // blank.
        texture2D.Apply();

        // A property block overrides _MainTex for this one renderer without creating or editing a
        // material.
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        mpb.SetTexture("_MainTex", texture2D);
        spriteRenderer.GetComponent<SpriteRenderer>().SetPropertyBlock(mpb);

        Vector3 localScale = spriteRenderer.transform.localScale;
        if (width > height)
        {
            localScale.x *= (width / height);
        }
        else
        {
            localScale.z *= (height / width);
        }

        if (width > height)
        {//Fit rectangles based on the width.

            localScale.x = 0.5f; //Wider

            // Landscape size: e.g. 200x100 gives ((1 - 0.5) / 2, 1) = (0.25, 1).
            Vector2 textureOffset = new Vector2((1 - (height / width)) / 2, 1);
            spriteRenderer.GetComponent<SpriteRenderer>().size = textureOffset;
        }
        else
        {//Fit rectangles based on the height.

            localScale.z = 0.6f; //Taller

            // Portrait size: e.g. 100x200 gives (1, 0.25).
            Vector2 textureOffset = new Vector2(1, (1 - (width / height)) / 2);
            spriteRenderer.GetComponent<SpriteRenderer>().size = textureOffset;
        }

        spriteRenderer.transform.localScale = localScale;
    }
    #endregion
}
