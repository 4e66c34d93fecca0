/*
 * Shows a count badge that hides itself at zero and, when flagged, switches to a highlighted look.
 * In that state it plays a burst, then after a two-second cooldown drives its scale from
 * notificationAnimation every frame. Turning the flag off restores the grey fill and the 0.8
 * scale.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Used for general purpose notifications
public class NotificationCircle : MonoBehaviour
{
    // Customizable notification variables
    public AnimationCurve notificationAnimation;
    public GameObject number;
    public GameObject burst;

    float scaleNotification = 1f;
    float scaleDefault = 0.8f;
    float animCooldownMax = 2f;

    bool notification;
    bool initialized;

    RectTransform rt;

    float animTimer;
    float animCooldown;

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// The guard lets ToggleNotification run safely before Awake, since rt is fetched only once.
    /// </summary>
    void Initialize()
    {
        if (initialized)
            return;

        rt = GetComponent<RectTransform>();

        initialized = true;
    }

    public void SetNumber(int toSet)
    {
        number.GetComponent<TextMeshProUGUI>().text = toSet.ToString();
        // Only zero hides the badge; negative counts stay visible.
        gameObject.SetActive(toSet != 0);
    }

    public void ToggleNotification(bool toggle)
    {
        Initialize();

        notification = toggle;

        if (notification)
        {
            GetComponent<Image>().color = Color.white;
            number.GetComponent<TextMeshProUGUI>().color = new Color(0.5f, 0.5f, 0.5f);
            rt.localScale = new Vector2(scaleNotification, scaleNotification);
            // Each circle starts at a random point between 0 and 5 on the curve, so circles
            // toggled at the same moment pulse out of step.
            animTimer = RandomUtility.Range(0f, 5f);
            animCooldown = 0;
            burst.SetActive(true);
            burst.GetComponent<UIElementAnimate>().StartAnimation();

        }
        else
        {
            GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
            number.GetComponent<TextMeshProUGUI>().color = Color.white;
            rt.localScale = new Vector2(scaleDefault, scaleDefault);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (notification)
        {
            // animCooldown is reset only in ToggleNotification, so after the first two seconds the
            // scale follows the curve on every frame until the flag is turned off.
            if (animCooldown < animCooldownMax)
            {
                animCooldown += Time.deltaTime;
            } else
            {
                animTimer += Time.deltaTime;
                float scale = notificationAnimation.Evaluate(animTimer);
                rt.localScale = new Vector2(scale, scale);
            }
        }
    }
}
