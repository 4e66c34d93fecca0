/*
 * Asset holding references to the text files the game reads, creatable from the Unity asset menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class TextAccessor : ScriptableObject
{
    public TextAsset cardList;
    public TextAsset abilities;
    public TextAsset setList;
    public TextAsset setDesciption;
    public TextAsset localisation;
    public TextAsset deckNames;
}
