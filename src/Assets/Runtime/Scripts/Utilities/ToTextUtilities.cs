/*
 * Formatting helpers that turn game values into display text and UI colours. They cover the fixed
 * palette hex strings, localised day units, money and percentages, colours per card colour and
 * rarity, English ordinals, and text with rich-text tags removed.
 */
using System;
using System.Text;
using static Types;
using UnityEngine;

public static class ToTextUtilities
{
    private static readonly string turnUnit = "Day";
    private static readonly string turnUnitPlural = "Days";

    public static readonly string positiveColourHex = "#00C2AD";
    public static readonly string negativeColourHex = "#FF0054";
    public static readonly string neutralColourHex = "#7D7D7D";

    /// <summary>
    /// Parses the hex constant into a Unity Color. The parse result is ignored, so the returned
    /// colour is whatever the out parameter holds.
    /// </summary>
    public static Color GetPositiveColour()
    {
        ColorUtility.TryParseHtmlString(positiveColourHex, out Color colour);
        return colour;
    }

    public static Color GetNegativeColour()
    {
        ColorUtility.TryParseHtmlString(negativeColourHex, out Color colour);
        return colour;
    }

    public static Color GetNeutralColour()
    {
        ColorUtility.TryParseHtmlString(neutralColourHex, out Color colour);
        return colour;
    }

    /// <summary>
    /// The singular or plural key is localised, and a null result becomes an empty string.
    /// </summary>
    public static string GetTurnUnit(bool plural)
    {
        return LocalisationUtility.GetLocalisation(plural ? turnUnitPlural : turnUnit, false, false) ?? "";
    }

    public static string GetMoneyToString(this decimal money, bool justDollars = false, bool includeDollarSign = true)
    {
        string dollar = "";
        bool negative = false;

        if (includeDollarSign)
        {
            dollar = "@";
        }

        if (justDollars)
        {
            return dollar + money.ToString("n0");
        }
        else
        {
            if (money < 0)
            {
                money = -money;
                negative = true;
            }

            return (negative ? "-" : "") + dollar + money.ToString("n2");
        }
    }

    /// <summary>
    /// The "0" format shows no decimals, so 12.4 gives "12%".
    /// </summary>
    public static string GetPercentage(decimal amount)
    {
        return $"{amount:0}" + "%";
    }

    /// <summary>
    /// Green and Yellow ignore lightVariant, and any colour not listed here returns magenta.
    /// </summary>
    public static Color GetCardColourTextColour(CardColour colour, bool lightVariant)
    {
        switch (colour)
        {
            case CardColour.Black:
                if (lightVariant)
                    return Color.white;
                else
                    return Color.black;
            case CardColour.Blue:
                if (lightVariant)
                    return new Color(117.0f / 255.0f, 227.0f / 255.0f, 1);
                else
                    return new Color(0, 0, 0.85f);
            case CardColour.Green:
                return new Color(28.0f / 255.0f, 185.0f / 255.0f, 128.0f / 255.0f);
            case CardColour.Purple:
                if (lightVariant)
                    return new Color(178.0f / 255.0f, 93.0f / 255.0f, 1);
                else
                    return new Color(0.62f, 0, 1);
            case CardColour.Yellow:
                return new Color(1, 221.0f / 255.0f, 121.0f / 255.0f);
            default:
                return Color.magenta;
        }
    }

    /// <summary>
    /// Only Common uses darkVariant. Any rarity other than Common, Uncommon or Rare gets the brown
    /// default.
    /// </summary>
    public static Color GetRarityTextColour(CardRarity rarity, bool darkVariant)
    {
        switch (rarity)
        {
            case CardRarity.Common:
                if (darkVariant)
                    return new Color(0.7f, 0.7f, 0.7f);
                else
                    return new Color(1, 1, 1);
            case CardRarity.Uncommon:
                return new Color(1, 0.814f, 0.25f);
            case CardRarity.Rare:
                return new Color(0.66f, 0, 1);
            default:
                return new Color(0.47f, 0.2f, 0.13f);
        }
    }

    /// <summary>
    /// Zero and negative numbers come back without a suffix. Values ending in 11, 12 or 13 are
    /// checked first so that 112 gives "112th", while 22 reaches the last-digit switch and gives
    /// "22nd".
    /// </summary>
    public static string GetOrdinal(int num)
    {
        if (num <= 0) return num.ToString();

        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num.ToString() + "th";
        }

        switch (num % 10)
        {
            case 1:
                return num.ToString() + "st";
            case 2:
                return num.ToString() + "nd";
            case 3:
                return num.ToString() + "rd";
            default:
                return num.ToString() + "th";
        }
    }

    /// <summary>
    /// Drops everything from a '&lt;' through the next '&gt;', so "&lt;b&gt;Hi&lt;/b&gt;" gives
    /// "Hi". A '&lt;' that never closes drops the rest of the string, while a stray '&gt;' outside
    /// a tag is kept. A null input throws at the Length call, is logged and returns an empty
    /// string.
    /// </summary>
    public static string StripRichTagsFromStr(string richStr)
    {
        try
        {
            StringBuilder stripped = new StringBuilder(richStr.Length);

            bool tagText = false;

            for (int i = 0; i < richStr.Length; i++)
            {
                char curChar = richStr[i];
                if (tagText)
                {
                    // if in tag looking for closing brace
                    if (curChar == '>')
                    {
                        tagText = false;
                    }
                }
                else
                {

                    // if curChar is opening brace, set tagText
                    if (curChar == '<')
                    {
                        tagText = true;
                    }
                    // else add char to stripped string
                    else
                    {
                        stripped.Append(curChar);
                    }
                }
            }
            // return stripped string
            return stripped.ToString();
        }
        catch (Exception e)
        {
            Debug.LogError("[Common]**ERR @ StripRichTagsFromStr: " + e);
            return "";
        }
    }
}
