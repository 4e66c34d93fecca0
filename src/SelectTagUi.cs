/*
 * Offers a random choice of tags, one per UI element, grants the picked tag, then hands control
 * back to a customer dialogue; CustomerToReturnTo must be set before a selection is made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Types;
using ZenneTix;

public class SelectTagUi : MonoBehaviour
{
    public List<TagUIElement> tagElements;

    TagManager tagManager;

    CustomerDialogue customerToReturnTo;

    public CustomerDialogue CustomerToReturnTo { get => customerToReturnTo; set => customerToReturnTo = value; }

    void Awake()
    {
        tagManager = ManagerUtility.GetManager<TagManager>();
    }

    public void PopulateTagsForSelection()
    {
        // Copied so popping gives each element a distinct tag without changing tagManager.tags.
        List<Tag> rareTags = new List<Tag>(tagManager.tags);

        foreach (TagUIElement te in tagElements)
        {
            Tag tag = RandomUtility.PopRandomElementFromList(rareTags);
            te.SetUpElement(tag, tag.numberOfCopiesInPack);
            te.PassHoverInfo();
        }
    }

    public void SelectTagElement(int index)
    {
        Tag tagToAdd = tagElements[index].tag;

        // Adds and pings once per copy, so a tag with 3 copies per pack is added three times.
        for (int i = 0; i < tagToAdd.numberOfCopiesInPack; i++)
        {
            tagManager.ModifyOwnedTags(tagToAdd, true);
            tagManager.PingNotification();
        }

        // Checked before the unlock below, so only a selection made while decorations are still
        // locked plays "DeclanGoodbye".
        if (ManagerUtility.GetManager<DecorationManager>().GetDecorationsUnlocked())
        {
            CustomerToReturnTo.StartSpecificEvent("DeclanGoodbyeNoPaintbrush");
        }
        else
        {
            CustomerToReturnTo.StartSpecificEvent("DeclanGoodbye");
        }
        ManagerUtility.GetManager<DecorationManager>().SetDecorationsUnlocked(true);
    }
}
