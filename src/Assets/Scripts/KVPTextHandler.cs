/*
 * Writes text and colours to TextMeshProUGUI components on the key and value objects, and sets the
 * width of the value's RectTransform. Components are looked up with GetComponent on each call, and
 * the key's width is never changed.
 */
using UnityEngine;
using TMPro;

public class KVPTextHandler : MonoBehaviour
{
    public GameObject key;
    public GameObject value;

    public void SetText(string keyText, string valueText)
    {
        key.GetComponent<TextMeshProUGUI>().text = keyText;
        value.GetComponent<TextMeshProUGUI>().text = valueText;
    }
    
    public void SetColours(Color keyColour, Color valueColour)
    {
        key.GetComponent<TextMeshProUGUI>().color = keyColour;
        value.GetComponent<TextMeshProUGUI>().color = valueColour;
    }
    
    public void SetWidth(float width)
    {
        Vector2 s = value.GetComponent<RectTransform>().sizeDelta;
        s.x = width;
        value.GetComponent<RectTransform>().sizeDelta = s;
    }
}
