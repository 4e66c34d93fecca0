/*
 * Makes one decoration spot in the room selectable and keeps the decoration in it. Hover and
 * selection show or hide the highlight and selection meshes. Selecting a spot either opens the
 * decoration selector or cycles to the next owned decoration, depending on the category. Swapping
 * a decoration destroys the old instance under decorParent, spawns the new prefab there and tells
 * DecorationManager about the change, so the room state and the visible object stay matched.
 */
using UnityEngine;
using static Types;

public class DecorationSpotCollider : WorldCollider {

    public DecorationCategory category;
    public bool selectorToTheRight;
    public Vector2 selectorOffset;
    public GameObject highlightMesh;
    public GameObject selectionMesh;
    public GameObject decorParent;
    public GameObject shadow;
    public WorldObjectAnimate decorBop;
    private DecorationManager decorationManager;

    private Decoration decorationInSpot;
    public Decoration DecorationInSpot { get { return decorationInSpot; } set { decorationInSpot = value; } }

	private bool selected;
	/// <summary>
	/// The setter also shows or hides selectionMesh, so assigning Selected is enough to update the
	/// visual.
	/// </summary>
	public bool Selected { get { return selected; } set { selected = value; selectionMesh.SetActive(selected); } }

    private void Awake()
    {
        base.Awake();

        // A decoration already placed under decorParent in the scene is mapped back to its
        // Decoration, so the spot starts out filled without a call to AddDecorationToSpot.
        if (DecorationInSpot == null && decorParent.transform.childCount != 0) 
        {
            DecorationInSpot = ManagerUtility.GetManager<DecorationManager>().GetDecorationFromPrefab(decorParent.transform.GetChild(0).gameObject);
        }
    }


    /// <summary>
    /// Turns the spot's highlight and its BoxCollider on or off together, so spots can only be
    /// focused or selected in decoration mode. The selection mesh is hidden either way, but
    /// Selected is reset only when entering the mode.
    /// </summary>
    public void ToggleDecorationMode(bool toggle) {
		highlightMesh.SetActive(toggle);
		selectionMesh.SetActive(false);
		GetComponent<BoxCollider>().enabled = toggle;

		if (toggle) Selected = false;
    }


	public override void HandleFocusUpdate() {
		base.HandleFocusUpdate();
		IncreaseHoverTimer();
	}


	public override void HandleFocusStart() {
		base.HandleFocusStart();
		// The selection mesh is not shown on hover while the cursor is over the decoration
		// selector.
		if(!ManagerUtility.GetManager<DecorationManager>().CursorInDecorationSelector) selectionMesh.SetActive(true);
	}


	public override void HandleFocusEnd() {
		base.HandleFocusEnd();
		// A selected spot keeps its selection mesh after the cursor leaves it.
		if (!Selected) selectionMesh.SetActive(false);
    }


    public void IncreaseHoverTimer() 
    {
    }


	public override void HandleSelection() 
	{
		base.HandleSelection();
		
        if (decorationManager == null) decorationManager = ManagerUtility.GetManager<DecorationManager>();

		// Big, small and poster spots open the selector, and Selected is set to whether it opened.
		// Other categories cycle to the next owned prefab after the current one, and nothing
		// happens when there is none.
		if (category == DecorationCategory.BigDecoration || category == DecorationCategory.SmallDecoration || category == DecorationCategory.Poster) {
			Selected = decorationManager.TryOpenDecorationSelector(this);
		} else {
			Decoration next = decorationManager.GetNextOwnedPrefabOfType(category, DecorationInSpot);
			if (next == null) return;
			AddDecorationToSpot(next);
			Selected = true;
		}
	}


	/// <summary>
	/// Replaces whatever is in the spot. The previous decoration is marked as no longer in the room
	/// before the new one is registered with DecorationManager, then the prefab is spawned, centred
	/// and animated in.
	/// </summary>
	public void AddDecorationToSpot(Decoration toAdd) {
		GameObject added;
		
		foreach (Transform childTransform in decorParent.transform) Destroy(childTransform.gameObject);

        if (DecorationInSpot != null) DecorationInSpot.SetInRoom(false);
		DecorationInSpot = toAdd;
        ManagerUtility.GetManager<DecorationManager>().AddDecorationToSpot(this, DecorationInSpot);
        added = Instantiate(DecorationInSpot.prefab);

        // Posters keep their prefab's local transform under the parent, while other decorations
        // keep their world transform. The local position and rotation are zeroed in both cases
        // just after this.
        if (toAdd.setPoster) added.transform.SetParent(decorParent.transform, false);
        else added.transform.SetParent(decorParent.transform, true);


        added.transform.localPosition = new Vector3 (0, 0, 0);
		added.transform.localEulerAngles = new Vector3 (0, 0, 0);
		
		shadow.SetActive(true);
		// The bop animation is reset before the decoration is placed and started after it, so
		// every swap plays the animation from the beginning.
		decorBop.ResetAnimation();
		DecorationInSpot.SetInRoom(true);
		
		if (added.GetComponent<Billboard>() != null) added.GetComponent<Billboard>().BillBoard();

		ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("DecorationSpawn");

		decorBop.StartForwardAnimation();
    }


	public void RemoveDecorationFromSpot() {
        // An empty spot is left as it is, so the manager is never asked to remove a null
        // decoration.
        if (DecorationInSpot == null) return;

        if (decorationManager == null) decorationManager = ManagerUtility.GetManager<DecorationManager>();

        decorationManager.RemoveDecorationFromRoom(DecorationInSpot);
        foreach (Transform childTransform in decorParent.transform) Destroy(childTransform.gameObject);
		shadow.SetActive(false);
        DecorationInSpot = null;
    }
}
