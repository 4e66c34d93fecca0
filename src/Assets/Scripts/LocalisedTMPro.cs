/*
 * Captures the TMP_Text's authored text once at Start, shows its localisation, registers with
 * LocalisedTMProUtility for later refreshes, then disables itself.
 */
using TMPro;
using UnityEngine;

public class LocalisedTMPro : MonoBehaviour
{
    private string englishText;

    private void Start()
    {
        englishText = GetComponent<TMP_Text>().text;
        LocaliseText();

        ManagerUtility.GetManager<LocalisedTMProUtility>().Register(this);
        enabled = false;
    }

    public void LocaliseText()
    {
        TMP_Text text = GetComponent<TMP_Text>();

        string localisedText = LocalisationUtility.GetLocalisation(englishText);

        text.text = localisedText;
    }
}
