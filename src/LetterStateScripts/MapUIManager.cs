/*
 * Holds scene references for the map screen: the mail manager object, the marketplace manager, a
 * marker prefab, the destination and map mesh, and location objects grouped into close, medium and
 * far lists.
 */
using System.Collections.Generic;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapUIManager : MonoBehaviour
{
    public GameObject mailManagerGo;
    public MarketplaceManager marketplaceManager;
    public GameObject mapSourceMarkerPrefab;
    private bool prefabsLoaded;

    public GameObject destinationObject;
    
    public GameObject mapMesh;

    public List<GameObject> closeLocations;
    public List<GameObject> mediumLocations;
    public List<GameObject> farLocations;
}
