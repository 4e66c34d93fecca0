/*
 * Stores one colourblind-mode flag, read and written through the ColourblindMode property.
 */
using UnityEngine;

public class ColourblindManager : MonoBehaviour
{
    private bool colourblindMode;
    public bool ColourblindMode { get => colourblindMode; set => colourblindMode = value; }
}
