/*
 * Shows a tag's sprite and, for a whole pack, stacks one clone per extra copy, each shifted 0.06
 * further along all three local axes; three copies give clones at 0.06 and 0.12.
 */
using static Types;
using UnityEngine;

public class WorldTagHandler : MonoBehaviour
{
    public GameObject worldTag;

    float offset = 0.06f;

    public void RenderTag(Tag tag, bool renderWholePack)
    {
        worldTag.GetComponent<SpriteRenderer>().sprite = ManagerUtility.GetManager<TagManager>().GetSpriteForTag(tag);

        if (renderWholePack)
        {
            for (int i = 0; i < tag.numberOfCopiesInPack - 1; i++)
            {
                GameObject extra = Instantiate(worldTag, worldTag.transform.parent);
                extra.transform.Translate(new Vector3((i + 1) * offset, (i + 1) * offset, (i + 1) * offset), Space.Self);
            }
        }
    }
}
