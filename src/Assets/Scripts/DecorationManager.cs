/*
 * Tracks which room decorations are owned and which are placed, and shows the placed ones in the
 * scene. Floor, rug, wall and curtain each hold one current choice; other categories sit in
 * DecorationSpotCollider spots. Instantiate runs once, from Awake or lazily from the save, load
 * and unlock queries. It gives each decoration its list position as Id, picks the category
 * defaults, fills in missing preview images and appends generated set posters; every later Id
 * lookup relies on it. Lookups search the decorations list first, then
 * IslandRewardsManagers.islandDecorations. Enabling the component enters decoration mode, and the
 * selector panel shares currentSpotCollider and currentlyBrowsingCategory with the add and remove
 * calls. MarketplaceDecorations holds the decoration shop's listings, which
 * RestockMarketplaceDecorations ages, prunes and refills to six.
 */
using CardGameIsland;
using ZenneTix;
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene component that owns the room's decoration state, the decoration selector panel and the
/// decoration shop stock.
/// </summary>
public class DecorationManager : MonoBehaviour
{

    /// <summary>
    /// Master list; Instantiate overwrites each Id with its position here, and generated set
    /// posters are appended after that.
    /// </summary>
    public List<Decoration> decorations;
    public Sprite defaultWallTexture;
    /// <summary>
    /// Each segment gets its own copied material in Instantiate, so the texture and colour set by
    /// SetWall are written per segment.
    /// </summary>
    public List<GameObject> wallSegments;
    public GameObject decorationSpotsParent;
    public GameObject decorationTitle;
    public GameObject decorationImage;
    public ClaimDecorationButton claimDecorationButton;
    public GameObject noDecorationMessage;
    public GameObject decorationCrossIcon;
    public GameObject decorationModeButton;
    public GoalManager goalManager;

    public GameObject decorationSelectorParent;
    public GameObject decorationSelectorPrefab;
    public GameObject decorationSelectorScrollingSection;
    public GameObject decorationSelectorRemoveButton;
    public GameObject setPosterPrefab;
    public Sprite wallDecorSprite;

    /// <summary>
    /// Double curtains, whose materials receive the selected curtain's shader properties; only the
    /// group matching the curtain's curtainCategory is shown.
    /// </summary>
    public List<GameObject> curtains;
    public List<GameObject> smallSingleCurtains;
    public List<GameObject> largeSingleCurtains;

    /// <summary>
    /// Switch colliders open the selector for a whole category instead of a single spot; they are
    /// shown only for categories with owned non-default decorations.
    /// </summary>
    public List<DecorationSwitchCollider> decorationSwitches;

    public List<MarketplaceListing> MarketplaceDecorations { get => marketplaceDecorations; set => marketplaceDecorations = value; }

    private UIStateManager uiStateManager;

    /// <summary>
    /// Spot the selector was last opened from; AddDecorationToCurrentSpot and
    /// RemoveDecorationFromCurrentSpot act on it, and opening from a switch leaves it unchanged.
    /// </summary>
    private DecorationSpotCollider currentSpotCollider;
    /// <summary>
    /// Category shown in the selector; RemoveDecorationFromCurrentSpot treats FloorCovering
    /// specially.
    /// </summary>
    private DecorationCategory currentlyBrowsingCategory;
    /// <summary>
    /// Current single-choice slots; each setter flags the old value out of the room before
    /// replacing it.
    /// </summary>
    private Decoration currentFloor;
    private Decoration currentRug;
    private Decoration currentWall;
    private Decoration currentCurtain;
    private List<DecorationSpotCollider> decorationSpots;
    /// <summary>
    /// Decoration shop listings, kept across turns and rebuilt by RestockMarketplaceDecorations.
    /// </summary>
    private List<MarketplaceListing> marketplaceDecorations = new();
    /// <summary>
    /// Seconds left before the "no decoration" message hides; GetNextOwnedPrefabOfType resets it to
    /// noDecorationTimerMax.
    /// </summary>
    private float noDecorationTimer;
    private float noDecorationTimerMax = 1f;

    /// <summary>
    /// Guards Instantiate so Ids, defaults and posters are set up only once.
    /// </summary>
    private bool instantiated;
    private bool decorationsUnlocked;
    private bool setPostersGenerated;
    private bool selectorOpen;

    public bool CursorInDecorationSelector { get => cursorInDecorationSelector; set => cursorInDecorationSelector = value; }

    /// <summary>
    /// While true, TryOpenDecorationSelector refuses to switch spots.
    /// </summary>
    private bool cursorInDecorationSelector;

    /// <summary>
    /// Shader property names read from each curtain decoration's curtainMaterial and written into
    /// the room curtains in SetCurtain, and used to build curtain preview images.
    /// </summary>
    private const string curtainTextureName = "Texture2D_d505fa92349f41bf9925018199b8f06f";
    private const string curtainAlphaName = "Vector1_52cc7e821a744e7fa6a0b3e9f9280d57";
    private const string curtainTilingName = "Vector2_f8e3828ba69840b6947cc2537b07f54a";
    private const string curtainOffsetName = "Vector2_2102678c14ea4a868b75ef784e123e0e";
    private const string curtainColourName = "Color_aa081acc316f4881ac5ed343b9ccbda0";

    private void Awake()
    {
        // Must run before the loop so Ids exist and defaults are already claimed; the loop then
        // also marks starting decorations as owned and in the room.
        Instantiate();

        // Add all the decorations that are default and/or have startWithDecoration to owned and inroom.
        foreach (Decoration decoration in decorations)
        {
            if (decoration.defaultForCategory || decoration.startWithDecoration)
            {
                decoration.SetInRoom(true);
                decoration.SetOwned(true);
            }
        }
    }

    public void TryOpenDecorationEditorFromDpad()
    {
    }

    /// <summary>
    /// Counts candidates from GetDecorationsToUnlock and needs more than one: with a single
    /// lockable decoration left this returns false.
    /// </summary>
    public bool DecorationsLeftToUnlock(bool includeDeclanOnlyDecorations = false)
    {
        return GetDecorationsToUnlock(includeDeclanOnlyDecorations).Count > 1;

    }

    public bool GetDecorationsUnlocked()
    {
        return decorationsUnlocked;
    }

    /// <summary>
    /// Also shows or hides the decoration mode button at once, ignoring the UI-state check that
    /// ToggleDecorationButton applies.
    /// </summary>
    public void SetDecorationsUnlocked(bool toSet)
    {
        decorationsUnlocked = toSet;
        decorationModeButton.SetActive(toSet);
    }

    /// <summary>
    /// The button appears only when asked for, decorations are unlocked and the current UI state
    /// allows these buttons; any other case hides it.
    /// </summary>
    public void ToggleDecorationButton(bool toggle)
    {
        if (toggle && decorationsUnlocked && ManagerUtility.GetManager<UIStateManager>().CurrentState.showDecorationAndMagazineButtons)
        {
            decorationModeButton.SetActive(true);
        }
        else
        {
            decorationModeButton.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false as soon as any spot, or the current curtain, floor or wall, holds nothing or a
    /// default or starting decoration.
    /// </summary>
    public bool AllSlotsFilled()
    {
        foreach (DecorationSpotCollider decorationSpotCollider in decorationSpots)
        {
            if (!DecorationHasBeenCustomized(decorationSpotCollider.DecorationInSpot))
            {
                return false;
            }
        }

        if (!DecorationHasBeenCustomized(currentCurtain))
        {
            return false;
        }

        if (!DecorationHasBeenCustomized(currentFloor))
        {
            return false;
        }

        if (!DecorationHasBeenCustomized(currentWall))
        {
            return false;
        }

        if (!DecorationHasBeenCustomized(currentWall))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Null counts as not customised, so an empty spot or unset slot fails the check.
    /// </summary>
    private bool DecorationHasBeenCustomized(Decoration decoration)
    {
        if (decoration == null || decoration.startWithDecoration || decoration.defaultForCategory)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// First throws if no decoration has queensLetter set; the mail item wraps a saved copy of it
    /// and arrives after one turn.
    /// </summary>
    public void GoToQueensLetterUnlockScreen()
    {

        Decoration dec = decorations.First(d => d.queensLetter);

        MailManager mailManager = ManagerUtility.GetManager<MailManager>();

        Types.MailItem mailItem = new()
        {
            turnsToArrive = 1,
            maxTurnsToArrive = 1,

            contents = new List<MarketplaceListing>{
            new(){decoration= new(dec)}
        }
        };

        mailManager.AddToRecievedMail(mailItem);

        // The mail screen is opened straight away so the new letter is seen.
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.MailState);
    }


    /// <summary>
    /// Builds one poster decoration per card set and runs once, guarded by setPostersGenerated.
    /// </summary>
    private void GenerateSetPosters()
    {
        if (setPostersGenerated)
        {
            return;
        }
        CardLibraryManager.GlobalSetList.ForEach(set =>
        {
            // The poster shows the set's first rare card; First throws if a set has no rare card.
            Types.Card card = CardLibraryManager.GetCardById(set.cards.First(c => CardLibraryManager.GetCardById(c).rarity == CardRarity.Rare));

            // The poster prefab is instantiated in the scene here, filled with the card and the
            // set icon, and used as the decoration's prefab.
            GameObject picturePrefab = Instantiate(setPosterPrefab);
            picturePrefab.GetComponent<PictureFrameHandler>().AddCard(card);
            picturePrefab.GetComponent<PictureFrameHandler>().setSymbol.GetComponent<SpriteRenderer>().sprite = CardLibraryManager.GetSetIcon(set);

            // Offsets poster Ids away from the list-position Ids given in Instantiate, e.g. set id
            // 3 gives 10003.
            int decorationId = 10000 + set.id;

            Decoration decoration = new()
            {
                Id = decorationId,
                category = DecorationCategory.Poster,
                defaultForCategory = false,
                description = set.name + " " + LocalisationUtility.GetLocalisation("Poster", false, false),
                name = set.name + " " + LocalisationUtility.GetLocalisation("Poster", false, false),
                image = CardLibraryManager.GetCardArtSprite(card),
                prefab = picturePrefab,
                setPoster = true
            };

            decorations.Add(decoration);

        });

        setPostersGenerated = true;
    }

    public Decoration GetSetPoster(Set set)
    {
        // Matches by name containing the set name and returns the first such poster, or null.
        return decorations.Find(d => d.setPoster && d.name.Contains(set.name));
    }

    private void Instantiate()
    {
        if (instantiated)
        {
            return;
        }

        // Each Id becomes the list position, e.g. the third entry gets 2, so saved Ids only map
        // back correctly while the list order stays the same; CurrentSpotIndex -1 means no spot.
        int index = 0;
        foreach (Decoration decoration in decorations)
        {
            decoration.CurrentSpotIndex = -1;
            decoration.Id = index;
            index++;
        }

        // Find yields null where a category has no default; the curtain slot is not set here.
        currentFloor = decorations.Find(d => d.category == DecorationCategory.Floor && d.defaultForCategory);
        currentRug = decorations.Find(d => d.category == DecorationCategory.FloorCovering && d.defaultForCategory);
        currentWall = decorations.Find(d => d.category == DecorationCategory.Wall && d.defaultForCategory);

        List<Decoration> defaultDecorations = decorations.FindAll(d => d.defaultForCategory);
        foreach (Decoration decoration in defaultDecorations)
        {
            // Marks each default as owned; no button pop follows because ClaimDecoration skips
            // that for defaults.
            ClaimDecoration(decoration, false);
        }


        foreach (GameObject go in wallSegments)
        {
            Material mat = new(go.GetComponent<MeshRenderer>().material);
            go.GetComponent<MeshRenderer>().material = mat;
        }

        // Spot order follows the hierarchy order, and these indices are what saves store as
        // decorSpotIndex.
        decorationSpots = decorationSpotsParent.GetComponentsInChildren<DecorationSpotCollider>().ToList();

        // Fills in missing preview images; walls are skipped because SetImageForDecoration draws
        // them from wallTexture or wallColour.
        foreach (Decoration decoration in decorations)
        {
            if (decoration.image == null && decoration.category != DecorationCategory.Wall)
            {
                if (decoration.category == DecorationCategory.Curtain)
                {
                    // Curtains take their preview from the curtain material texture and skip the
                    // prefab check below.
                    decoration.image = ImageUtility.CreateSpriteFromTexture(ImageUtility.ToTexture2D(decoration.curtainMaterial.GetTexture(curtainTextureName)));
                    continue;

                }
                else if (decoration.prefab == null)
                {
                    throw new Exception("No prefab from which to create image for " + decoration.name);
                }

                MeshRenderer[] mfs = decoration.prefab.GetComponentsInChildren<MeshRenderer>();
                // The preview needs exactly one MeshRenderer in the prefab; zero or several
                // throws.
                if (mfs.Length != 1)
                {
                    throw new Exception("Too many or too little mesh renderers from which to create image for " + decoration.name);
                }

                decoration.image = ImageUtility.CreateSpriteFromTexture(ImageUtility.ToTexture2D(mfs[0].sharedMaterial.mainTexture));
            }

        }

        // Posters are added after the Id loop, so their 10000-based Ids are not overwritten by
        // list positions.
        GenerateSetPosters();
        instantiated = true;
    }

    private void OnEnable()
    {
        // Claims starting decorations, which does nothing for ones already owned, before entering
        // decoration mode.
        AddStartingDecorations();
        ToggleDecorationState(true);
    }

    private void OnDisable()
    {
        ToggleDecorationState(false);
    }

    private void AddStartingDecorations()
    {
        foreach (Decoration decoration in decorations)
        {
            if (decoration.startWithDecoration)
            {
                ClaimDecoration(decoration, false);
            }
        }
    }

    /// <summary>
    /// Builds the save list from owned decorations in both lists, instantiating first so Ids are
    /// valid.
    /// </summary>
    public SaveUtility.SavedDecoration[] GetOwnedDecorations()
    {
        if (!instantiated)
        {
            Instantiate();
        }

        List<SaveUtility.SavedDecoration> ownedDecorations = new();

        foreach (Decoration decoration in decorations)
        {
            if (decoration.GetOwned())
            {
                ownedDecorations.Add(new(decoration));
            }
        }

        ownedDecorations.AddRange(ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.Where(d => d.GetOwned()).Select(d => new SaveUtility.SavedDecoration(d)));

        return ownedDecorations.ToArray();
    }

    /// <summary>
    /// Restores ownership and placement from a save; entries whose Id matches no decoration are
    /// logged and skipped.
    /// </summary>
    public void LoadOwnedDecorations(SaveUtility.SavedDecoration[] savedDecorations)
    {
        if (!instantiated)
        {
            Instantiate();
        }

        for (int i = 0; i < savedDecorations.Length; i++)
        {
            Decoration dec = GetDecorationFromSaved(savedDecorations[i]);

            if (dec != null)
            {
                dec.SetOwned(true);
                dec.SetInRoom(savedDecorations[i].inRoom);

                if (savedDecorations[i].inRoom)
                {
                    // Placed entries go by saved category to the matching setter, or to the saved
                    // spot index for spot categories, where -1 means no spot.
                    switch (savedDecorations[i].decorationCategory)
                    {
                        case DecorationCategory.Wall:
                            SetWall(dec);
                            break;

                        case DecorationCategory.Floor:
                            SetFloor(dec);
                            break;

                        case DecorationCategory.FloorCovering:
                            SetRug(dec);
                            break;

                        case DecorationCategory.Curtain:
                            SetCurtain(dec);
                            break;

                        default:
                            if (savedDecorations[i].decorSpotIndex != -1)
                            {
                                decorationSpots[savedDecorations[i].decorSpotIndex].AddDecorationToSpot(dec);
                            }

                            break;
                    }
                }
                else if (dec.startWithDecoration || dec.defaultForCategory)
                {
                    switch (savedDecorations[i].decorationCategory)
                    {
                        // Floor, wall and curtain need nothing, because the saved in-room choice
                        // for that slot replaces it through its setter.
                        case DecorationCategory.Floor:
                            break;

                        case DecorationCategory.Wall:
                            break;

                        case DecorationCategory.Curtain:
                            break;

                        case DecorationCategory.FloorCovering:
                            // Hides whatever rug is current at this point in the loop.
                            currentRug?.SetInRoom(false);
                            currentRug?.prefab?.SetActive(false);
                            break;

                        default:
                            
                            // Clears every spot that holds this decoration by Id.
                            foreach (DecorationSpotCollider decorationSpotCollider in decorationSpots)
                            {
                                if (decorationSpotCollider?.DecorationInSpot?.Id == dec.Id)
                                {
                                    decorationSpotCollider?.DecorationInSpot?.SetInRoom(false);
                                    decorationSpotCollider?.RemoveDecorationFromSpot();
                                }
                            }
                            break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Searches the main list, then the island rewards; returns null after logging when neither has
    /// the Id.
    /// </summary>
    public Decoration GetDecorationFromSaved(SaveUtility.SavedDecoration savedDecoration)
    {
        Decoration dec = decorations.FirstOrDefault(d => d.Id == savedDecoration.id);

        if (dec == null)
        {
            dec = ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.FirstOrDefault(d => d.Id == savedDecoration.id);

            if (dec == null)
            {
                Debug.LogError("Cannot find saved decoration " + savedDecoration.name);
            }
        }
        return dec;
    }

    /// <summary>
    /// Clears only the in-room flag in both lists, matched by Id, then refreshes the selector
    /// dimming; spot contents are not changed here.
    /// </summary>
    public void RemoveDecorationFromRoom(Decoration toRemove)
    {
        Decoration dec = decorations.FirstOrDefault(d => d.Id == toRemove.Id);
        dec?.SetInRoom(false);

        Decoration dec2 = ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.FirstOrDefault(d => d.Id == toRemove.Id);
        dec2?.SetInRoom(false);

        RerenderSelector();

    }


    /// <summary>
    /// Flags the old curtain out, then copies the five curtain properties into each double curtain
    /// material.
    /// </summary>
    public void SetCurtain(Decoration curtainToSet)
    {
        currentCurtain?.SetInRoom(false);
        currentCurtain = curtainToSet;

        foreach (GameObject go in curtains)
        {
            Material mat = go.GetComponent<MeshRenderer>().material;
            mat.SetTexture(curtainTextureName, curtainToSet.curtainMaterial.GetTexture(curtainTextureName));
            mat.SetFloat(curtainAlphaName, curtainToSet.curtainMaterial.GetFloat(curtainAlphaName));
            mat.SetVector(curtainTilingName, curtainToSet.curtainMaterial.GetVector(curtainTilingName));
            mat.SetVector(curtainOffsetName, curtainToSet.curtainMaterial.GetVector(curtainOffsetName));
            mat.SetColor(curtainColourName, curtainToSet.curtainMaterial.GetColor(curtainColourName));

            // Exactly one curtain group stays visible, e.g. a SmallSingle curtain hides the double
            // and large groups and shows the small ones.
            go.SetActive(curtainToSet.curtainCategory == CurtainCategory.Double);
        }

        foreach (GameObject go in smallSingleCurtains)
        {
            go.SetActive(curtainToSet.curtainCategory == CurtainCategory.SmallSingle);
        }

        foreach (GameObject go in largeSingleCurtains)
        {
            go.SetActive(curtainToSet.curtainCategory == CurtainCategory.LargeSingle);
        }

        curtainToSet.SetInRoom(true);
    }

    public void SwitchFloorTexture()
    {
        // GetNextOwnedPrefabOfType already updates the in-room flags; a null result leaves the
        // floor unchanged.
        Decoration nextDec = GetNextOwnedPrefabOfType(DecorationCategory.Floor, currentFloor);
        if (nextDec != null)
        {
            SetFloor(nextDec);
        }
    }

    /// <summary>
    /// Hides the previous floor prefab and shows the new one, so only one floor is active at a
    /// time.
    /// </summary>
    public void SetFloor(Decoration floorToSet)
    {
        currentFloor?.SetInRoom(false);
        currentFloor?.prefab.SetActive(false);

        currentFloor = floorToSet;

        currentFloor?.prefab.SetActive(true);

        floorToSet.SetInRoom(true);
    }

    public void SwitchRug()
    {
        Decoration nextDec = GetNextOwnedPrefabOfType(DecorationCategory.FloorCovering, currentRug);

        if (nextDec != null)
        {
            SetRug(nextDec);
        }
    }

    /// <summary>
    /// Like SetFloor, but also marks the rug owned; the old rug's prefab is hidden before the swap.
    /// </summary>
    public void SetRug(Decoration rugToSet)
    {
        currentRug?.SetInRoom(false);
        currentRug.prefab.SetActive(false);

        currentRug = rugToSet;

        currentRug.prefab.SetActive(true);

        rugToSet.SetOwned(true);
        rugToSet.SetInRoom(true);
    }

    public void SwitchWallColour()
    {
        Decoration nextWallColour = GetNextOwnedPrefabOfType(DecorationCategory.Wall, currentWall);
        if (nextWallColour == null)
        {
            return;
        }
        SetWall(nextWallColour);
    }

    /// <summary>
    /// Each wall segment takes the decoration's texture, or defaultWallTexture when it has none,
    /// and is tinted through the _BaseColor shader property.
    /// </summary>
    public void SetWall(Decoration toSet)
    {
        currentWall?.SetInRoom(false);
        currentWall = toSet;

        foreach (GameObject go in wallSegments)
        {
            // Use default texture if wall has no texture
            if (toSet.wallTexture != null)
            {
                go.GetComponent<MeshRenderer>().material.mainTexture = toSet.wallTexture.texture;
            }
            else
            {
                go.GetComponent<MeshRenderer>().material.mainTexture = defaultWallTexture.texture;
            }
            go.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", currentWall.wallColour);
        }

        toSet.SetInRoom(true);
    }

    /// <summary>
    /// Rugs have no spot, so in the rug category removing hides the current rug; other categories
    /// clear currentSpotCollider's spot.
    /// </summary>
    public void RemoveDecorationFromCurrentSpot()
    {
        if (currentlyBrowsingCategory == DecorationCategory.FloorCovering)
        {
            currentRug.prefab.SetActive(false);
            currentRug?.SetInRoom(false);
            return;
        }
        currentSpotCollider.RemoveDecorationFromSpot();
    }

    /// <summary>
    /// Clears the decoration from any spot that holds it first, so one decoration occupies at most
    /// one spot.
    /// </summary>
    public void AddDecorationToCurrentSpot(Decoration dec)
    {
        foreach (DecorationSpotCollider spot in decorationSpots)
        {
            if (spot.DecorationInSpot == dec)
            {
                spot.RemoveDecorationFromSpot();
            }
        }

        currentSpotCollider.AddDecorationToSpot(dec);
    }

    /// <summary>
    /// Records the spot's index in decorationSpots for saving; a collider not in the list gives -1.
    /// </summary>
    public void AddDecorationToSpot(DecorationSpotCollider collider, Decoration dec)
    {
        dec.CurrentSpotIndex = decorationSpots.IndexOf(collider);
    }

    /// <summary>
    /// Opened from a switch, the selector sits on the left at x -290 and the previous spot loses
    /// its highlight.
    /// </summary>
    public void OpenDecorationSelector(DecorationSwitchCollider switchCollider)
    {
        if (currentSpotCollider != null)
        {
            currentSpotCollider.Selected = false;
        }

        Vector3 selectorPosition = decorationSelectorParent.transform.localPosition;

        selectorPosition.x = -290;

        decorationSelectorParent.transform.localPosition = selectorPosition;
        OpenDecorationSelector(switchCollider.category);
    }

    /// <summary>
    /// Returns false, leaving the selection unchanged, while the cursor is flagged inside the
    /// selector; otherwise the spot becomes current and the panel opens on its chosen side.
    /// </summary>
    public bool TryOpenDecorationSelector(DecorationSpotCollider spotCollider)
    {
        if (CursorInDecorationSelector)
        {
            return false;
        }

        if (currentSpotCollider != null)
        {
            currentSpotCollider.Selected = false;
        }

        currentSpotCollider = spotCollider;

        Vector3 selectorPosition = decorationSelectorParent.transform.localPosition;

        float offset = 290;

        selectorPosition.x = spotCollider.selectorToTheRight ? offset : -offset;

        decorationSelectorParent.transform.localPosition = selectorPosition;

        OpenDecorationSelector(spotCollider.category);
        return true;
    }

    /// <summary>
    /// Rebuilds the panel with one entry per owned decoration of the category from both lists.
    /// </summary>
    private void OpenDecorationSelector(DecorationCategory decorationCategory)
    {
        selectorOpen = true;

        currentlyBrowsingCategory = decorationCategory;

        foreach (Transform child in decorationSelectorScrollingSection.transform)
        {
            Destroy(child.gameObject);
        }

        // Destroy only takes effect at the end of the frame, so the children are detached now to
        // keep the old entries out of this frame's layout and lookups.
        decorationSelectorScrollingSection.transform.DetachChildren();

        List<Decoration> decs = decorations.FindAll(d => d.category == decorationCategory && d.GetOwned());

        decs.AddRange(ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.FindAll(d => d.category == decorationCategory && d.GetOwned()));

        decs.ForEach(decoration =>
        {
            GameObject go = Instantiate(decorationSelectorPrefab);
            DecorationSelector decorationSelector = go.GetComponent<DecorationSelector>();
            decorationSelector.SetDecoration(decoration);

            DecorationManager decorationManager = ManagerUtility.GetManager<DecorationManager>();

            decorationManager.SetImageForDecoration(decoration, decorationSelector.highlightImage, false);

            decorationSelector.DisableTooltip();

            Color col = decorationSelector.decorationImage.color;
            // Entries already in the room are drawn at 0.6 alpha.
            col.a = decoration.GetInRoom() ? 0.6f : 1f;
            decorationSelector.decorationImage.color = col;
            go.transform.SetParent(decorationSelectorScrollingSection.transform, false);
        });

        decorationSelectorParent.SetActive(true);


        // The remove button is hidden for floor, wall and curtain, which can only be swapped.
        decorationSelectorRemoveButton.SetActive(decorationCategory != DecorationCategory.Floor &&
            decorationCategory != DecorationCategory.Wall && decorationCategory != DecorationCategory.Curtain);


        // Grid values are recomputed for the new entries, then the controller switches to
        // action-driven navigation.
        decorationSelectorScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
        decorationSelectorScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().ResetToDefaultValues();
        ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);

        decorationSelectorScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().SetupDirectionalControllerSelection(true);

        //mask cursor-out area fix
        float screenHeight = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize().y;
        // Mask band is the section's height as a fraction of the screen, plus or minus 0.1; e.g. y
        // 540 on a 1080-high screen gives 0.4 to 0.6.
        float posProportion = decorationSelectorScrollingSection.transform.position.y / screenHeight;

        decorationSelectorScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().minYScreenProportionForMask = (posProportion - 0.1f);
        decorationSelectorScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().maxYScreenProportionForMask = (posProportion + 0.1f);
    }

    public void AltSelectPressed()
    {
        // Removes only when the panel is open and its remove button is visible.
        if (selectorOpen && decorationSelectorRemoveButton.activeSelf)
        {
            RemoveDecorationFromCurrentSpot();

        }
    }

    public void BackButtonPressed()
    {
        // The first back press closes the selector; a press with it closed returns to the room
        // state.
        if (selectorOpen)
        {
            CloseDecorationSelector();
        }
        else
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }
    }

    public void RerenderSelector()
    {
        // Updates entry alpha after in-room flags change: 0.4 when in the room, otherwise 1.
        DecorationSelector[] decorationSelectors = decorationSelectorScrollingSection.GetComponentsInChildren<DecorationSelector>();

        foreach (DecorationSelector decorationSelector in decorationSelectors)
        {
            Color col = decorationSelector.decorationImage.color;
            col.a = decorationSelector.GetDecoration().GetInRoom() ? 0.4f : 1f;
            decorationSelector.decorationImage.color = col;
        }
    }

    /// <summary>
    /// Cycles to the next owned decoration of a category that is not in the room, flags it in the
    /// room and returns it; the previous one is flagged out first.
    /// </summary>
    public Decoration GetNextOwnedPrefabOfType(DecorationCategory category, Decoration lastDecorationInSpot)
    {
        if (lastDecorationInSpot != null)
        {
            decorations.Find(d => d.Id == lastDecorationInSpot.Id).SetInRoom(false);
        }

        // The previous decoration was just flagged out, so it is among the candidates again.
        List<Decoration> ownedDecsOfType = decorations.FindAll(d => d.GetOwned() && d.category == category && !d.GetInRoom());

        if (ownedDecsOfType.Count == 0)
        {
            // No candidates shows the message for noDecorationTimerMax seconds and returns null.
            noDecorationMessage.SetActive(true);
            noDecorationTimer = noDecorationTimerMax;
            return null;
        }

        if (ownedDecsOfType.Count == 1)
        {
            ownedDecsOfType[0].SetInRoom(true);

            return ownedDecsOfType[0];
        }

        int startIndex = 0;
        if (lastDecorationInSpot != null)
        {

            // Starts just after the previous one, e.g. candidates A, B, C after B gives C, and
            // after C wraps to A; a previous one not found starts at 0.
            startIndex = (ownedDecsOfType.FindIndex(d => d.Id == lastDecorationInSpot.Id)) + 1;
        }

        int initialStartIndex = startIndex;


        if (startIndex >= ownedDecsOfType.Count)
        {
            startIndex = 0;
        }

        // Walks forward with wraparound past any candidate in the room and returns null once it
        // comes back to the start.
        while (ownedDecsOfType[startIndex].GetInRoom())
        {
            startIndex++;

            if (startIndex >= ownedDecsOfType.Count)
            {
                startIndex = 0;
            }

            if (startIndex == initialStartIndex)
            {
                return null;
            }

        }
        Decoration toReturn = ownedDecsOfType[startIndex];
        decorations.Find(d => d.Id == toReturn.Id).SetInRoom(true);
        return toReturn;
    }

    public Decoration GetDecorationFromPrefab(GameObject prefab)
    {
        // Matches by prefab name in the main list, then the island rewards, and throws when
        // neither has it.
        Decoration decoration = decorations.FirstOrDefault(d => d.prefab != null && d.prefab.name == prefab.name);

        if (decoration == null)
        {
            decoration = ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.FirstOrDefault(d => d.prefab != null && d.prefab.name == prefab.name);
        }

        if (decoration == null)
        {
            throw new Exception("Could not find decoration from prefab " + prefab.name);
        }

        return decoration;
    }


    /// <summary>
    /// Enters or leaves decoration mode; each child of decorationSpotsParent is expected to hold a
    /// DecorationSpotCollider.
    /// </summary>
    private void ToggleDecorationState(bool toggle)
    {
        selectorOpen = false;

        foreach (Transform g in decorationSpotsParent.transform)
        {
            DecorationSpotCollider dec = g.gameObject.GetComponent<DecorationSpotCollider>();

            if (toggle)
            {
                // On entering, only spots whose category has something worth placing are switched
                // on; leaving switches every spot off.
                if (SpotShouldBeEnabled(dec.category))
                {
                    dec.ToggleDecorationMode(true);
                }
            }
            else
            {
                dec.ToggleDecorationMode(false);
            }
        }

        foreach (DecorationSwitchCollider dec in decorationSwitches)
        {
            // Switches are shown or hidden only on entering; leaving does not change them.
            if (toggle)
            {
                dec.gameObject.SetActive(SpotShouldBeEnabled(dec.category));
            }
        }

        CloseDecorationSelector();

        decorationCrossIcon.SetActive(toggle);

        // Card stand colliders are off while decorating and back on after.
        ManagerUtility.GetManager<CardsForSaleManager>().ToggleStandColliders(!toggle);
    }


    private bool SpotShouldBeEnabled(DecorationCategory spot)
    {
        // True when either list has an owned decoration of this category that is not a default,
        // with posters counting even when default.
        return decorations.Any(d => d.category == spot && d.GetOwned() && (d.category == DecorationCategory.Poster || !d.defaultForCategory)) ||
            ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.Any(d => d.category == spot && d.GetOwned() && (d.category == DecorationCategory.Poster || !d.defaultForCategory));
    }

    /// <summary>
    /// Hides the panel, clears the spot highlight and returns the controller to cursor mode.
    /// </summary>
    public void CloseDecorationSelector()
    {
        selectorOpen = false;
        decorationSelectorParent.SetActive(false);

        if (currentSpotCollider != null)
        {
            currentSpotCollider.Selected = false;
        }

        ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.Cursor);

        ToggleCursorInDecorationSelecor(false);

    }

    /// <summary>
    /// Lists decorations that could still be offered: not owned, not starting, not a set poster or
    /// queen's letter, and not already coming by mail.
    /// </summary>
    public List<Decoration> GetDecorationsToUnlock(bool includeDeclanOnlyDecorations)
    {
        if (!instantiated)
        {
            Instantiate();
        }

        List<Types.MailItem> incomingMail = ManagerUtility.GetManager<MailManager>().GetIncomingMail();

        List<Decoration> decorationsInMail = new();

        foreach (Types.MailItem mailItem in incomingMail)
        {
            if (mailItem != null && mailItem.contents != null)
            {
                foreach (MarketplaceListing listing in mailItem.contents)
                {
                    if (listing.IsDecorationAd())
                    {
                        decorationsInMail.Add(GetDecorationFromSaved(listing.decoration));
                    }
                }
            }
        }

        List<Decoration> locked = new();
        locked.AddRange(decorations.FindAll(d => !d.GetOwned() && !d.startWithDecoration && !d.setPoster && !d.queensLetter && !decorationsInMail.Contains(d)));

        // The current weekly goal's reward is also left out.
        Decoration weekGoalDecoration = ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal?.decorationReward;

        if (weekGoalDecoration != null && locked.Contains(weekGoalDecoration))
        {
            locked.Remove(weekGoalDecoration);
        }

        // Drops any decoration already listed in the shop, by Id.
        foreach (MarketplaceListing marketplaceDecoration in MarketplaceDecorations)
        {
            locked.RemoveAll(d => d.Id == marketplaceDecoration.decoration.id);

        }

        // Unless the flag is set, decorations marked declanOnly or islandOnly are left out too.
        if (!includeDeclanOnlyDecorations)
        {
            locked.RemoveAll(d => d.declanOnly || d.islandOnly);
        }

        return locked;
    }

    /// <summary>
    /// Picks up to n distinct decorations, preferring a category not yet picked on each round.
    /// </summary>
    public List<Decoration> RandomlyGetDecorationsToUnlock(int n, bool includeDeclanOnlyDecorations)
    {
        List<Decoration> decorationsToReturn = new();
        List<Decoration> allDecorations = GetDecorationsToUnlock(includeDeclanOnlyDecorations);

        for (int j = 0; j < n; j++)
        {
            List<Decoration> decorationsToChooseFrom = new(allDecorations);
            
            // Removes candidates whose category was already picked; if that leaves nothing, the
            // round falls back to the whole remaining pool.
            for (int i = decorationsToChooseFrom.Count - 1; i >= 0; i--)
            {
                if (decorationsToReturn.Any(d => d.category == decorationsToChooseFrom[i].category))
                {
                    decorationsToChooseFrom.RemoveAt(i);
                }
            }
            
            if (decorationsToChooseFrom == null || decorationsToChooseFrom.Count == 0)
            {
                decorationsToChooseFrom = new(allDecorations);

            }
                
             if (decorationsToChooseFrom == null || decorationsToChooseFrom.Count == 0)
            {
                break;

            }
                
            // E.g. with rugs R1 and R2 and poster P, picking R1 first makes P the only choice
            // next, then R2 comes from the fallback.
            Decoration random = RandomUtility.SelectRandomElementFromList(decorationsToChooseFrom);

            decorationsToReturn.Add(random);

            // Removing the pick prevents duplicates, and an empty pool ends the loop before n
            // picks.
            allDecorations.Remove(random);
            if (allDecorations == null || allDecorations.Count == 0)
            {
                break;
            }
        }

        return decorationsToReturn;
    }


    public void SeasonGoalCompleted()
    {
        // Shows the decoration reward when the weekly goal has one, otherwise its booster reward.
        Decoration decorationReward = goalManager.GetWeeklyGoal().decorationReward;

        if (decorationReward != null)
        {
            goalManager.SetDecorationUIForCollection(decorationReward);
        }
        else
        {
            goalManager.SetBoosterUIForCollection(goalManager.GetWeeklyGoal().boosterReward);
        }
    }

    /// <summary>
    /// Claims every decoration in both lists with an immediate button pop, then pops once more.
    /// </summary>
    public void UnlockAllDecorations()
    {
        foreach (Decoration decoration in decorations)
        {
            ClaimDecoration(decoration, true);
        }

        foreach (Decoration decoration in ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations)
        {
            ClaimDecoration(decoration, true);

        }
        MakeDecorationButtonPop();
    }

    /// <summary>
    /// The Id must exist in one of the two lists; owning it already makes this a no-op.
    /// </summary>
    public void ClaimDecoration(Decoration decoration, bool forceButtonNow)
    {
        Decoration dec = decorations.FirstOrDefault(d => d.Id == decoration.Id);

        if (dec == null)
        {
            dec = ManagerUtility.GetManager<IslandRewardsManagers>().islandDecorations.FirstOrDefault(d => d.Id == decoration.Id);
        }

        if (dec.GetOwned())
        {
            return;
        }

        dec.SetOwned(true);

        // Non-default claims pop the decoration button, either now or through a callback the next
        // time the UI switches to RoomState.
        if (!decoration.defaultForCategory)
        {
            if (uiStateManager == null)
            {
                uiStateManager = ManagerUtility.GetManager<UIStateManager>();
            }
            if (forceButtonNow)
            {
                MakeDecorationButtonPop();
            }
            else
            {
                UnityEvent newRoomDecorationEvent = new();
                newRoomDecorationEvent.AddListener(delegate { MakeDecorationButtonPop(); });
                uiStateManager.SetStateChangeCallback(new List<UnityEvent>() { newRoomDecorationEvent }, UIStateManager.UIStateType.RoomState);

            }
        }
    }

    /// <summary>
    /// Resets the button's start size to zero before animating so it grows into view, then
    /// activates it.
    /// </summary>
    public void MakeDecorationButtonPop()
    {
        decorationModeButton.GetComponent<UIElementAnimate>().SetStartSize(new Vector3(0, 0, 0));
        decorationModeButton.GetComponent<UIElementAnimate>().StartAnimation();
        decorationModeButton.SetActive(true);
    }

    private void Update()
    {
        // The timer counts down while non-negative and hides the message when it reaches zero,
        // then stays below zero until reset.
        if (noDecorationTimer >= 0)
        {
            noDecorationTimer -= Time.deltaTime;
            if (noDecorationTimer <= 0)
            {
                noDecorationMessage.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each listing loses a turn; expired listings and ones for decorations now owned are removed.
    /// </summary>
    public void RestockMarketplaceDecorations()
    {
        MarketplaceDecorations.ForEach(d => d.turnsUntilExpiry--);
        MarketplaceDecorations.RemoveAll(d => d.turnsUntilExpiry <= 0);
        MarketplaceDecorations.RemoveAll(d => GetDecorationFromSaved(d.decoration).GetOwned());


        // With fewer than two lockable decorations left, the shop is not refilled.
        if (!ManagerUtility.GetManager<DecorationManager>().DecorationsLeftToUnlock(false))
        {
            return;
        }

        // Refills to six listings, e.g. four left gives two new picks; zero or less picks nothing.
        int amt = 6 - MarketplaceDecorations.Count;


        List<Decoration> decorationsForAdded = RandomlyGetDecorationsToUnlock(amt, false);

        // shopId is the index of the decoration shop in the marketplace, or -1 if none is marked.
        int decorationShopIndex = ManagerUtility.GetManager<MarketplaceManager>().shops.FindIndex(s => s.decorationShop);

        int minDaysUntilRestock = 2;
        int maxDaysUntilRestock = 5;

        decimal baseDecorationPrice = 20;

        bool dealOfTheDay = true;

        decorationsForAdded.ForEach(decoration =>
        {
            MarketplaceListing listing = new()
            {
                booster = null,
                card = null,
                discount = false,
                marketPrice = baseDecorationPrice,
                price = baseDecorationPrice,
                seen = false,
                shopId = decorationShopIndex,
                decoration = new(decoration),
                turnCreated = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn,
                turnsUntilExpiry = RandomUtility.Range(minDaysUntilRestock, maxDaysUntilRestock)
            };

            // Only the first new listing is the deal: 75 percent off rounded to five cents, so a
            // price of 20 becomes 5, and it expires after one turn.
            if (dealOfTheDay)
            {
                listing.discount = true;
                decimal discountAmt = 75 / 100m;
                listing.price -= MathUtilities.RoundToFiveCents(listing.price * discountAmt);
                listing.turnsUntilExpiry = 1;
            }
            dealOfTheDay = false;

            MarketplaceDecorations.Add(listing);
        });
    }

    /// <summary>
    /// Walls show their texture in white, or wallDecorSprite tinted with wallColour when
    /// untextured; other categories show their image. With setColour false the image's current
    /// colour is kept.
    /// </summary>
    public void SetImageForDecoration(Decoration decoration, Image image, bool setColour = true)
    {
        if (decoration.category == DecorationCategory.Wall)
        {
            if (decoration.wallTexture != null)
            {
                image.sprite = decoration.wallTexture;
                image.color = setColour ? Color.white : image.color;
            }
            else
            {
                image.sprite = wallDecorSprite;
                image.color = setColour ? decoration.wallColour : image.color;
            }
        }
        else
        {
            image.sprite = decoration.image;
            image.color = setColour ? Color.white : image.color;
        }
    }

    /// <summary>
    /// Set from outside the class when the cursor enters or leaves the selector, and cleared when
    /// the selector closes.
    /// </summary>
    public void ToggleCursorInDecorationSelecor(bool toggle)
    {
        CursorInDecorationSelector = toggle;
    }

}
