using UnityEngine;

// Attaches render textures and slightly varies brightness for variety.
public class DecorativeWorldCardHandler : MonoBehaviour
{
    public void SetCard(RenderTexture texture) {
        GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", texture);

        // Grey tint from 0.8 to 1.2, varying each card's brightness by up to 20%.
        float modifier = RandomUtility.Range(0.8f, 1.2f);
        GetComponent<MeshRenderer>().material.SetColor("_BaseColor", new Color(modifier, modifier, modifier));
    }
}
