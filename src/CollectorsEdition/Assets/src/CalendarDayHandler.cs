/*
 * Sets up one calendar day cell. It shows the day number, a circle for the current turn, a cross
 * for past days and an optional rank letter, and fills up to four icon spots with the day's event
 * icons. Each icon gets its event mapping, its tooltip and a rotation from the caller's list.
 * Unseen events on days that are not in the past play an entry animation that ends with a sound.
 * IsSetReleaseNight reports whether any event placed by SetCalendarDay was a set release.
 */
using ZenneTix;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using static Types;
using UnityEngine.Events;

public class CalendarDayHandler : MonoBehaviour
{
    public GameObject cross;
    public GameObject circle;
    public GameObject dayCollider;
    public TextMeshProUGUI dayNumber;
    public UnityEngine.GameObject iconSpotsParent;

    public GameObject kogRankParent;
    public UnityEngine.UI.Image kogRankLetter;

    private bool setReleaseNight = false;
    
    private CalendarManager calendarManager;
    private CalendarDay calendarDay;

    /// <summary>
    /// zRotations must have an entry at index 4, used for the cross, and one for each event index.
    /// The collider is given the manager and the _dayNumber argument, while the shown text comes
    /// from calendarDay.dayNumber.
    /// </summary>
    public void SetCalendarDay(CalendarDay _calendarDay, bool past, bool currentTurn, List<Types.CalendaryDayEventMapping> eventMapping,
        List<float> zRotations, CalendarManager _manager, int _dayNumber, bool showKogRank, Sprite kogLetterSprite)
    {
        calendarManager = _manager;
        dayCollider.GetComponent<CalendarDayCollider>().SetUp(_manager, _dayNumber);
        this.calendarDay = _calendarDay;
        this.dayNumber.text = this.calendarDay.dayNumber.ToString();
        circle.SetActive(currentTurn);
        kogRankParent.SetActive(showKogRank);
        if (showKogRank)
        {
            kogRankLetter.sprite = kogLetterSprite;
        }
        if (past)
        {
            cross.SetActive(true);
            var localEulerAngles = cross.transform.localEulerAngles;
            // The cross always takes the fifth rotation, kept apart from the first four that the
            // event icons use.
            localEulerAngles.z = zRotations[4];
            cross.transform.localEulerAngles = localEulerAngles;
        }
        else
        {
            cross.SetActive(false);
        }

        // The spot is i modulo 4 because startIndex is 0, so a fifth event would reuse the first
        // spot.
        int nSpots = 4;
        int startIndex = 0;
        for (int i = 0; i < calendarDay.dayEvents.Count; i++)
        {
            Types.CalendarDayEventType eType = calendarDay.dayEvents[i].type;
            int forIndex = (i + startIndex) % nSpots;
            GameObject currentSpot = iconSpotsParent.transform.GetChild(forIndex).gameObject;
            currentSpot.SetActive(true);
            var localEulerAngles = currentSpot.transform.localEulerAngles;
            localEulerAngles.z = zRotations[i];
            currentSpot.transform.localEulerAngles = localEulerAngles;
            // Each event's icon and tooltip are looked up by its type in the caller's mapping
            // list.
            CalendaryDayEventMapping eventMapped = eventMapping.Find(e => e.type == eType);
            if (eventMapped.type == CalendarDayEventType.SetRelease)
            {
                // The flag is only ever set to true here, never cleared, so it reports whether any
                // event placed in this cell was a set release.
                setReleaseNight = true;
            }
            currentSpot.GetComponent<Image>().sprite = eventMapped.sprite;
            currentSpot.GetComponent<CalendarIcon>().SetEventType(eventMapped, calendarDay.dayEvents[i].overrideTooltipText);
            UnityEvent onAnimationFinished = new UnityEvent();
            onAnimationFinished.AddListener(() =>
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardboardImpact");
            });
            currentSpot.GetComponent<UIElementAnimate>().onAnimationFinished = onAnimationFinished;
            // The animation, and so the impact sound, runs only for events not yet seen on days
            // that are not in the past.
            if (!calendarDay.dayEvents[i].seen && !past)
            {
                currentSpot.GetComponent<UIElementAnimate>().StartAnimation();
            }
        }
    }

    public bool IsSetReleaseNight()
    {
        return setReleaseNight;
    }
}
