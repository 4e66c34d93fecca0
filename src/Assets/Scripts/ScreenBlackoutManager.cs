/*
 * Runs a timed screen fade driven by the curve on the blackout object's UIElementAnimate.
 * StartBlackout resets the timer, sets the fade colour and clears the callback lists. Update then
 * advances the timer, fires the halfway callbacks, shows the primary-text parent between the
 * curve's second and third keys, and fires the end callbacks. Pausing stops both the timer and the
 * animation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScreenBlackoutManager : MonoBehaviour
{
    private float fadeTimerMax; 
    private PauseManager pauseManager;
    /// <summary>
    /// Starting at float.MaxValue keeps Update idle until StartBlackout resets the timer to 0.
    /// </summary>
    private float fadeTimer = float.MaxValue;
    public GameObject blackoutObject;
    public GameObject blackoutPrimaryTextGo;
    public GameObject blackoutSecondaryTextGo;
    public Image trafficIcon;
    private float showDayTextTime;
    private float hideDayTextTime;
    private bool showingDayText;
    private bool halfWayPointReached;
    private bool paused;
    private List<UnityEvent> halfwayEvents;
    private List<UnityEvent> endEvents;

    private void Awake()
    {
        var gameFaderAnim = blackoutObject.GetComponent<UIElementAnimate>();
        // The curve must have at least three keys. The last key gives the total length, and keys 1
        // and 2 bound the window in which the primary-text parent is shown.
        fadeTimerMax = gameFaderAnim.curve.keys[gameFaderAnim.curve.keys.Length - 1].time;
        showDayTextTime = gameFaderAnim.curve.keys[1].time;
        hideDayTextTime = gameFaderAnim.curve.keys[2].time;
        pauseManager = ManagerUtility.GetManager<PauseManager>();
    }
    
    public void SetPrimaryText(string input) { blackoutPrimaryTextGo.GetComponent<TextMeshProUGUI>().text = input; }
    public void SetSecondaryText(string input)
    {
        blackoutSecondaryTextGo.GetComponent<TextMeshProUGUI>().text = input;
        // Empty secondary text hides the traffic icon. Non-empty text does not reshow it.
        if (string.IsNullOrEmpty(input))
        {
            trafficIcon.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Call this after StartBlackout. StartBlackout creates the list and discards listeners added
    /// before it.
    /// </summary>
    public void AddHalfwayEvent(UnityAction call)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(call);
        halfwayEvents.Add(unityEvent);
    }
    
    public void AddEndEvent(UnityAction call)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(call);
        endEvents.Add(unityEvent);
    }

    private void Update()
    { 
        // The timer only advances while the blackout is not paused here or by the PauseManager,
        // and stops once it reaches fadeTimerMax.
        if(!paused && fadeTimer < fadeTimerMax && !pauseManager.paused)
        {
            fadeTimer += Time.deltaTime;
            // With a length of 2, the halfway callbacks fire once, on the first frame where the
            // timer is at least 1.
            if (!halfWayPointReached &&
                fadeTimer >= fadeTimerMax / 2)
            {
                halfWayPointReached = true;
                if (halfwayEvents != null)
                {
                    foreach (var i in halfwayEvents)
                    {
                        i.Invoke();
                    }
                }
            }
            
            if(!showingDayText && fadeTimer > showDayTextTime)
            {
                showingDayText = true; 
                blackoutPrimaryTextGo.transform.parent.gameObject.SetActive(true);
            }
            if (showingDayText && fadeTimer > hideDayTextTime)
            {
                showingDayText = false;
                blackoutPrimaryTextGo.transform.parent.gameObject.SetActive(false);
            }  
            
            // Once the timer reaches the maximum, the guard in the outer if fails on later frames,
            // so the end callbacks run on a single frame.
            if(fadeTimer >= fadeTimerMax && endEvents != null)
            { 
                foreach (var i in endEvents)
                {
                    i.Invoke();
                }
            }
        }
    }
    
    public void StartBlackout(Color? blackoutColor = null)
    {
        
        fadeTimer = 0;
        halfWayPointReached = false;
        // The custom colour starts fully transparent and fades to the same colour with alpha 1.
        // With no colour, the fade goes from transparent black to opaque black.
        if (blackoutColor != null)
        {
            blackoutObject.GetComponent<Image>().color = blackoutColor.GetValueOrDefault();
            var replaceAlphaColor = blackoutObject.GetComponent<Image>().color;
            replaceAlphaColor.a = 0f;
            blackoutObject.GetComponent<Image>().color = replaceAlphaColor;
            replaceAlphaColor.a = 1f;
            blackoutObject.GetComponent<UIElementAnimate>().finalColour = replaceAlphaColor;
        }
        else
        {
            blackoutObject.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            var replaceAlphaColor = blackoutObject.GetComponent<Image>().color;
            replaceAlphaColor.a = 1;
            blackoutObject.GetComponent<UIElementAnimate>().finalColour = replaceAlphaColor;
        }
        blackoutObject.GetComponent<UIElementAnimate>().StartAnimation();
        // Old listeners are removed before the lists are replaced, so callbacks from a previous
        // blackout never fire for this one.
        if (halfwayEvents != null) halfwayEvents.ForEach(he => he.RemoveAllListeners());
        halfwayEvents = new List<UnityEvent>();
        if (endEvents != null) endEvents.ForEach(ee => ee.RemoveAllListeners());
        endEvents = new List<UnityEvent>();
        paused = false;
    }

    public void PauseBlackout()
    {
        paused = true;
        blackoutObject.GetComponent<UIElementAnimate>().Paused = true;
    }
    
    public void ResumeBlackout()
    {
        paused = false;
        blackoutObject.GetComponent<UIElementAnimate>().Paused = false;
    }

    public void StartBlackoutHalfway()
    {
        StartBlackout();
        // Both the animation and the timer jump to 70% of the length. Marking the halfway point as
        // reached means the halfway callbacks do not fire.
        blackoutObject.GetComponent<UIElementAnimate>().SkipToPointInAnimation(0.7f);
        fadeTimer = fadeTimerMax * 0.7f;
        halfWayPointReached = true;
    }

}
