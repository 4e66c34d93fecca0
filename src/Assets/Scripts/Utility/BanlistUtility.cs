/*
 * Holds banned card ids as one static list, which LoadBanlist replaces with a new list built from
 * the saved array. The add and remove calls log and skip a duplicate or absent id, keeping each id
 * at most once.
 */
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;

public static class BanlistUtility
{
    /// <summary>
    /// Returns the live list, so changes made through it bypass those checks.
    /// </summary>
    public static List<int> Banlist => banlist;
        
    static private List<int> banlist = new List<int>();

    public static void LoadBanlist(int[] savedBanlist)
    {
        banlist = savedBanlist.ToList();
    }

    public static bool CardIsOnBanlist(Card card)
    {
        return Banlist.Contains(card.id);
    }

    public static void AddCardToBanlist(Card card)
    {
        if (CardIsOnBanlist(card))
        {
            Debug.LogError("Trying to add card to banlist multiple times: " + card.name);

            return;
        }

        Banlist.Add(card.id);
    }

    public static void RemoveCardFromBanlist(Card card)
    {
        if (!CardIsOnBanlist(card))
        {
            Debug.LogError("Trying to remove card not present on banlist: " + card.name);

            return;
        }

        Banlist.Remove(card.id);
    }
}
