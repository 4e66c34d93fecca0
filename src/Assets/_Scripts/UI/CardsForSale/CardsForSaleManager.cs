/*
 * Tracks which card, if any, is listed on each sale stand, keyed by the stand's GameObject, and
 * keeps that map in step with each stand's CreateCardForSale component. Initialize fills the map
 * along with parallel component and collider lists in cardDisplays order. The controller selection
 * code pairs the n-th enumerated map entry with cardDisplayComponents[n]. Stands report changes
 * back through UpdateListing, and lookups match cards by serial number. Saving records each listed
 * stand with its cardDisplays index, and loading re-adds those cards through the stands before
 * refreshing which stands are selectable.
 */
using System.Collections.Generic;
using UnityEngine;
using KkUtilities;
using ZenneTix;

public class CardsForSaleManager : MonoBehaviour {
	public CardHoverCloneHandler hoverClone;
	public List<GameObject> cardDisplays;
	public List<BoxCollider> leftCollidersToToggle;
	public List<BoxCollider> rightCollidersToToggle;
	public GameObject hoverDragTip;

	public DirectionalSelectableForController lastFocussedStand = null;
	public bool controllerFocussingStands = false;
	/// <summary>
	/// Every stand starts mapped to null; a null value or a listing with a null card means the
	/// stand is empty.
	/// </summary>
	Dictionary<GameObject, Types.CardStoreListing> listings = new Dictionary<GameObject, Types.CardStoreListing>();
	bool initialized = false;
	List<CreateCardForSale> cardDisplayComponents;
	List<BoxCollider> cardDisplayColliders;

	Types.PhysicalCard cardForStandSelection; //for controller navigation

	void Awake() {
		Initialize();
	}

	/// <summary>
	/// The initialized flag lets the toggle methods call this lazily without rebuilding the lists
	/// or re-adding keys, which listings.Add would reject as duplicates.
	/// </summary>
	void Initialize() {
		if(initialized) { return; }

		cardDisplayComponents = new List<CreateCardForSale>();
		cardDisplayColliders = new List<BoxCollider>();

		foreach(GameObject cardDisplay in cardDisplays) {
			listings.Add(cardDisplay, null);
			cardDisplayComponents.Add(cardDisplay.GetComponent<CreateCardForSale>());
			cardDisplayColliders.Add(cardDisplay.GetComponent<BoxCollider>());
		}

		initialized = true;

		// Refreshes worldColliderSelection on every stand through the CardsForSaleManager instance
		// that ManagerUtility returns.
		ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables();
	}

	public void ToggleCardStandFocusableIndicators(bool toggle) {
		foreach(CreateCardForSale card in cardDisplayComponents) {
			card.canBeFocussedIndicator.SetActive(toggle);
		}

		ManagerUtility.GetManager<BargainBinManager>().ToggleCanBeFocussed(toggle);
	}

	public void StartCardStandSelection(Types.PhysicalCard cardToDrop) {
		cardForStandSelection = cardToDrop;

		// The search, focus and scheme change run in a 0.01 second timer callback, so they happen
		// after this call returns.
		TimerUtility.AddTimer(0.01f, delegate {
			//find first listing with no card:
			int firstOpenCard = -1;
			int currentCardComponent = 0;
			// The counter tracks enumeration position to index the matching component, and every
			// stand has skipOver cleared so any of them can be reached. For example, with A
			// holding a card and B and C empty, firstOpenCard becomes 1.
			foreach(KeyValuePair<GameObject, Types.CardStoreListing> pair in listings) {
				if(pair.Value == null || pair.Value.card == null) {
					if(firstOpenCard == -1) {
						firstOpenCard = currentCardComponent;
					}
				}
				cardDisplayComponents[currentCardComponent].skipOver = false;
				currentCardComponent++;
			}
			// When every stand is full, focus falls back to the first stand.
			if(firstOpenCard == -1) { firstOpenCard = 0; }
			
			ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(cardDisplayComponents[firstOpenCard]);
			ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
			controllerFocussingStands = true;
		});
	}

	public void StartCardStandSelection(Types.Tag tagToDrop) {
		TimerUtility.AddTimer(0.01f, delegate {
			//find first listing with a card:
			int firstAvailableCard = -1;
			int currentCardComponent = 0;
			// Only stands holding a card can take a tag, so empty stands get skipOver true and
			// navigation passes over them.
			foreach(KeyValuePair<GameObject, Types.CardStoreListing> pair in listings) {
				if(pair.Value != null && pair.Value.card != null) {
					if(firstAvailableCard == -1) {
						firstAvailableCard = currentCardComponent;
					}
					cardDisplayComponents[currentCardComponent].skipOver = false;
				} else {
					cardDisplayComponents[currentCardComponent].skipOver = true;
				}
				currentCardComponent++;
			}
			// With no card on any stand there is nothing to tag, so the room scheme is restored,
			// the tag drag stops and TagManager actions are unblocked before returning.
			if(firstAvailableCard == -1) { 
				ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.roomScheme);
				ManagerUtility.GetManager<CursorManager>().StopDraggingTag();
				ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(ManagerUtility.GetManager<TagManager>(), false);
				return; 
			}
			controllerFocussingStands = true;
			ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(cardDisplayComponents[firstAvailableCard]);
			ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
			
		});
	}

	public void StartNewTurn() {
		//update listing prices
		foreach(var pair in listings) {
			Types.CardStoreListing listing = listings[pair.Key];
			if(listing != null && listing.card != null) {
				// Reprices from CardPriceManager using id, condition and shiny, so listed prices
				// follow the current turn's values.
				listing.price = CardPriceManager.GetCardPrice(listing.card.card.id, listing.card.condition, listing.card.shiny);
				if(listing.GetTag() != null) {
					// Any existing tag is set again after the price changes, and then the stand is
					// rerendered.
					listing.SetTag(listing.GetTag());
				}
				pair.Key.GetComponent<CreateCardForSale>().RerenderListing();
			}
		}
	}

	public void SideAnchorStatesChanged() {
		//toggle side colliders:
		foreach(BoxCollider collider in leftCollidersToToggle) {
			// Left stand colliders stay off while the owned cards panel is open; right ones stay
			// off while bounties or the Twitter panel is open.
			collider.enabled = ! ManagerUtility.GetManager<OwnedCardsUIManager>().GetOwnedCardsOpen();
		}
		foreach(BoxCollider collider in rightCollidersToToggle) {
			collider.enabled = ! (ManagerUtility.GetManager<AcceptedBountiesUiManager>().GetBountiesOpen() || ManagerUtility.GetManager<NewsManager>().TwitterOpen);
		}
	}

	public Dictionary<GameObject, Types.CardStoreListing> GetListingsWithStands() {
		// A shallow copy: callers can change the map freely, but the listing objects are shared.
		Dictionary<GameObject, Types.CardStoreListing> copyListings = new Dictionary<GameObject, Types.CardStoreListing>();
		foreach(KeyValuePair<GameObject, Types.CardStoreListing> listingPair in listings) {
			copyListings.Add(listingPair.Key, listingPair.Value);
		}
		return copyListings;
	}

	public SaveUtility.SavedCardStand[] GetSavedCardStands() {
		//kinda messy, easier to save than needing to reconstruct it.
		SaveUtility.SavedCardStand[] savedCardStands = new SaveUtility.SavedCardStand[listings.Count];
		int currentStand = 0;
		foreach(var pair in listings) {
			if(pair.Value != null) {
				SaveUtility.SavedCardStand savedCardStand = new SaveUtility.SavedCardStand {
					card = new SaveUtility.SavedPhysicalCard(pair.Value.card),
					tag = pair.Value.GetTag(),
					standIndex = cardDisplays.IndexOf(pair.Key)
				};
				savedCardStands[currentStand] = savedCardStand;
				currentStand++;
			}
		}
		return savedCardStands;
	}

	public void LoadSavedCardStands(SaveUtility.SavedCardStand[] savedCardStands) {
		// Null entries are skipped, and each card goes back to its standIndex at a freshly
		// computed price rather than a saved one.
		for(int i = 0; i < savedCardStands.Length; i++) {
			if(savedCardStands[i] != null) {
				GameObject cardStand = cardDisplays[savedCardStands[i].standIndex];
				Types.PhysicalCard card = SaveUtility.LoadCard(savedCardStands[i].card);
				cardStand.GetComponent<CreateCardForSale>().AddCard(card, CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny));
				if(savedCardStands[i].tag != null) {
					cardStand.GetComponent<CreateCardForSale>().AddTagToStand(savedCardStands[i].tag);
				}
			}
		}
		ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables();
	}

	public void UpdateListing(Types.CardStoreListing listingToUpdate, GameObject cardStand) {
		// Any listing change ends controller stand focus; a stand not yet in the map is added.
		controllerFocussingStands = false;

		if(listings.ContainsKey(cardStand)) {
			listings[cardStand] = listingToUpdate;
		} else {
			listings.Add(cardStand, listingToUpdate);
		}
	}

	public void CardRemovedFromInventory(Types.PhysicalCard card) {
		//remove from hover too
		if(CardInListings(card)) {
			RemoveCardFromSale(card);
		}
	}

	public void RemoveCardFromSale(Types.PhysicalCard card, bool reclaimTag = true) {
		//remove card from cards for sale, false keeps the tag on the stand
		GameObject cardStand = null;
		// Matches by serial number, and if several stands match, the last one enumerated wins.
		foreach(var pair in listings) {
			if(pair.Value != null && pair.Value.card.serialNumber == card.serialNumber) {
				cardStand = pair.Key;
			}
		}

		//stop potential focus boost:
		hoverClone.EndFocus(card);
		
		//remove listing:
		cardStand.GetComponent<CreateCardForSale>().ClearStand(reclaimTag);
		// Resetting the entry to null makes the stand count as empty for the selection and save
		// code.
		listings[cardStand] = null;
	}

	public bool CardInListings(Types.PhysicalCard card) {
		foreach(var pair in listings) {
			if(pair.Value != null && pair.Value.card.serialNumber == card.serialNumber) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike CardInListings, a miss throws instead of returning a default.
	/// </summary>
	public Types.CardStoreListing GetCardListing(Types.PhysicalCard card) {
		foreach(var pair in listings) {
			if(pair.Value != null && pair.Value.card.serialNumber == card.serialNumber) {
				return pair.Value;
			}
		}

		throw new System.Exception("Listing not found");
	}

	public void AddCardToDisplay(Types.PhysicalCard card, int displayIndex) {
		cardDisplays[displayIndex].GetComponent<CreateCardForSale>().AddCard(card, CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny));
	}

	/// <summary>
	/// Returns the index in cardDisplays, the same index that AddCardToDisplay and saved standIndex
	/// use.
	/// </summary>
	public int GetCardDisplayIndex(Types.PhysicalCard card) {
		foreach(var pair in listings) {
			if(pair.Value != null && pair.Value.card.serialNumber == card.serialNumber) {
				return cardDisplays.IndexOf(pair.Key);
			}
		}
		throw new System.Exception("Display not found");
	}


	public Dictionary<GameObject, Types.CardStoreListing> GetListingDictionary() {
		return new Dictionary<GameObject, Types.CardStoreListing>(listings);
	}

	/// <summary>
	/// Null entries for empty stands are left out, and the order follows map enumeration.
	/// </summary>
	public List<Types.CardStoreListing> GetListings() {
		List<Types.CardStoreListing> listingsList = new List<Types.CardStoreListing>();
		foreach(var pair in listings) {
			if(pair.Value != null) {
				listingsList.Add(pair.Value);
			}
		}
		return listingsList;
	}

	public void ToggleDragTextOnStands(bool toggle) {
		// Builds the component lists on demand so this works even if called before Awake.
		if(!initialized) { Initialize(); }

		hoverDragTip.SetActive(toggle);

		foreach(CreateCardForSale cardCreator in cardDisplayComponents) {
			cardCreator.ToggleDragText(toggle);
		}
	}

	public void ToggleStandColliders(bool toggle) {
		if(!initialized) { Initialize(); }

		foreach(BoxCollider cardDisplayCollider in cardDisplayColliders) {
			cardDisplayCollider.enabled = toggle;
		}
	}

	public void UpdateCardStandSelectables(bool forceEnable = false) {
		foreach(CreateCardForSale cardCreator in cardDisplayComponents) {
			// A stand is world-selectable when it has a current listing, or for every stand when
			// forceEnable is true.
			cardCreator.worldColliderSelection = (forceEnable || cardCreator.CurrentListing != null);
		}
	}
}
