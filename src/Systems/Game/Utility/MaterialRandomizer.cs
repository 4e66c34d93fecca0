/*
 * On Awake, gives this renderer a material picked at random from materialsList.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialRandomizer : MonoBehaviour
{
    public List<Material> materialsList;

    void Awake()
    {
        GetComponent<MeshRenderer>().material = RandomUtility.SelectRandomElementFromList<Material>(materialsList);
    }
}
