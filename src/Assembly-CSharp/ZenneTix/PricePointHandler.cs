/*
 * One point on a card's price graph: it draws the segment from the previous point, places the
 * purchase-price line and builds the hover tooltip from price events. SetPointHoverText must run
 * before LoadPriceEvents, because it replaces the tooltip lists that the events are then appended
 * to.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
	public class PricePointHandler : GenericUIButton
	{
		public List<GameObject> enableIfTrending;
		public RectTransform lineSprite;
		public RectTransform trendingLineSprite;
		public RectTransform linePivot;
		public GameObject point;
		public GameObject purchasedAtLine;
		public RectTransform purchasedAtText;
		public float xOffset;

		public void TogglePurchasedAtLine(bool toggle)
		{
			purchasedAtLine.SetActive(toggle);
		}

		public void SetPurchasedAtYOffset(float offset)
		{
			// Moves the line down in local space by the offset, so a positive offset lowers it.
			purchasedAtLine.transform.localPosition = new Vector3(purchasedAtLine.transform.localPosition.x, purchasedAtLine.transform.localPosition.y - offset, purchasedAtLine.transform.localPosition.z);
		}

		// fix text combining with bar
		public void OffsetPurchasedAtText()
		{
			purchasedAtText.anchoredPosition = new Vector2(purchasedAtText.anchoredPosition.x - xOffset, purchasedAtText.anchoredPosition.y);
		}

		// gets the line between two points
		public void RenderLine(Vector3 nextPosition, Vector3 lastPosition, float extraLineDistance, Color? colourOverride = null)
		{
			// An override colour wins; otherwise a falling segment is negative coloured, and a
			// flat or rising one (equal y included) is positive coloured.
			if (colourOverride.HasValue)
			{
				lineSprite.GetComponent<Image>().color = colourOverride.Value;
			}
			else if (((nextPosition.y < lastPosition.y) ? true : false))
			{
				lineSprite.GetComponent<Image>().color = ToTextUtilities.GetNegativeColour();
			}
			else
			{
				lineSprite.GetComponent<Image>().color = ToTextUtilities.GetPositiveColour();
			}

			// find angle between points
			float psi = Mathf.Atan2((nextPosition.y - lastPosition.y), (nextPosition.x - lastPosition.x)) * 180 / Mathf.PI;
			linePivot.localRotation = Quaternion.Euler(0, 0, psi);

			// calc distance between points
			var distance = Vector2.Distance(nextPosition, lastPosition) * (1 / lineSprite.localScale.x);
			lineSprite.sizeDelta = new Vector2(distance + extraLineDistance, lineSprite.sizeDelta.y);

			if (trendingLineSprite != null)
			{
				trendingLineSprite.sizeDelta = new Vector2(distance + extraLineDistance, trendingLineSprite.sizeDelta.y);
			}
		}

		public void SetPointHoverText(string xValue, string yValue)
		{
			ToggleCollision(true);
			tooltipStatNames = new System.Collections.Generic.List<string> { xValue };
			tooltipStatValues = new System.Collections.Generic.List<string> { yValue };
		}

		public void LoadPriceEvents(List<CardPriceEvent> eventsOnPoint)
		{
			// With a null or empty list the point stays as it was and the tooltip gets no extra
			// rows.
			if ((eventsOnPoint != null) && (eventsOnPoint.Count > 0))
			{
				point.SetActive(true);

				List<string> _statNames = new List<string>();
				List<string> _statValues = new List<string>();

				for (int i = 0; i < eventsOnPoint.Count; i++)
				{
					// Only highlighted events are listed; a zero change gets no plus sign and the
					// negative colour.
					if (eventsOnPoint[i].highlightOnGraph)
					{
						_statNames.Add(eventsOnPoint[i].eventDescription);

						bool positiveChange = eventsOnPoint[i].priceChangeAmount > 0;

						// The amount is rounded to five cents before it is formatted as money.
						_statValues.Add("<" + (positiveChange ? ToTextUtilities.positiveColourHex : ToTextUtilities.negativeColourHex) + ">" + (positiveChange ? "+" : "") + ToTextUtilities.GetMoneyToString(MathUtilities.RoundToFiveCents(eventsOnPoint[i].priceChangeAmount), false, true));
					}
				}

				tooltipStatNames.AddRange(_statNames);
				tooltipStatValues.AddRange(_statValues);

				// Any trending event, highlighted or not, turns on the trending visuals and adds a
				// label row with an empty value.
				if (eventsOnPoint.Any((CardPriceEvent e) => e.trending))
				{
					enableIfTrending.ForEach(g => g.SetActive(true));

					tooltipStatNames.Add(LocalisationUtility.GetLocalisation("Trending", false, false));
					tooltipStatValues.Add("");
				}
			}
		}

		private void ToggleCollision(bool toggle)
		{
			// Making the point focusable also slows the cursor over it.
			this.slowCursor = toggle;
			this.canBeFocussed = toggle;
		}
	}
}
