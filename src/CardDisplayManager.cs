/*
 * Shows one owned card in a close-up view: a spinning 3D model, its name, condition, rarity,
 * market value, purchase price and gain or loss, plus a price chart over recent turns. SetCard
 * must be called before the object is enabled, because OnEnable pushes the stored card into the 3D
 * model, the text fields and the chart. Each frame, Update adjusts a shared rotation target in
 * fixed order: the idle sway first, then scroll or drag input, then the rotation step that moves
 * the card toward that target.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;

public class CardDisplayManager : MonoBehaviour
{
    public GameObject cardTextureCreator;
    public GameObject titleText;
    public GameObject conditionText;
    public GameObject rarityText;
    public GameObject marketValueText;
    public GameObject purchasedAtText;
    public GameObject valueDeltaText;
    public GameObject spotlight;
    public GameObject card3D;

    public float dragSpeed;
    public float rotationSpeedMax;
    public float rotationSpeedAccel;
    public float rotationSpeedDecel;

    /// <summary>
    /// Rotation speed in degrees per second that is actually applied; it eases toward goalRotation
    /// each frame.
    /// </summary>
    private float currentRotation;
    /// <summary>
    /// Target rotation speed; input adds to it, the idle sway overwrites it, and RotateCard divides
    /// it by rotationSpeedDecel every frame.
    /// </summary>
    private float goalRotation;

    private InputManager inputManager;
    private CursorManager cursorManager;

    private PhysicalCard renderedCard;

    /// <summary>
    /// Captured once in Awake so that every OnEnable can restore the same starting orientation.
    /// </summary>
    private Quaternion defaultRotation;
    private bool defaultRotationSet = false;

    /// <summary>
    /// Seconds without scroll or drag input; once above idleTimeMax, the card switches to the slow
    /// back-and-forth sway.
    /// </summary>
    private float idleTimer = 0;
    private float idleTimeMax = 1;
    public float polarityFlipInterval;
    public float maxPolarity;
    private float polarityTimer;
    private float currentPolarityAmount;
    private float currentLerp;
    /// <summary>
    /// Lerp fractions per frame: 0.8 makes the card follow input almost at once, and 0.02 makes the
    /// idle sway ease in slowly.
    /// </summary>
    private const float manualRotateLerp = 0.8f;
    private const float idleLerp = 0.02f;

    private float spotlightIntensity = 1193;
    public float wot;

    /// <summary>
    /// The chart covers the current turn and the 28 turns before it, so 29 points in total.
    /// </summary>
    public static readonly int turnsToRender = 28;

    public void SetCard(PhysicalCard cardToSet)
    {
        renderedCard = cardToSet;
    }

    private void Awake()
    {
        inputManager = ManagerUtility.GetManager<InputManager>();
        cursorManager = ManagerUtility.GetManager<CursorManager>();

        if (!defaultRotationSet)
        {
            defaultRotation = card3D.transform.rotation;
            defaultRotationSet = true;

        }


    }

    private void OnEnable()
    {
        spotlight.GetComponent<Light>().intensity = spotlightIntensity;
        card3D.GetComponent<WorldCardHandler>().SetCard(renderedCard);
        // Restoring the default rotation before the fixed -120 degree turn about world Y gives the
        // same opening angle however the card was left last time.
        card3D.transform.rotation = defaultRotation;
        card3D.transform.transform.Rotate(0, -120, 0, Space.World);
        goalRotation = wot;
        currentLerp = manualRotateLerp;
        idleTimer = 0;
        SetUpCardInfoText();
        RenderCardPriceChart();
    }

    public void RenderCardPriceChart()
    {
        //turns to render :28

        List<CardPriceEvent> cardEvents = CardPriceManager.GetCardPriceEvents(renderedCard);
        // With current turn 40, startTurn is 12 and the loop below builds points for turns 12 to
        // 40.
        int startTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn -turnsToRender;
        int endTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;

        // Finds the price in force just before the window: it walks the events in order and keeps
        // the last price set before startTurn. This relies on the events being sorted by turn. If
        // no event comes before the window, the first event's price is used.
        decimal previousSalePrice = cardEvents[0].priceAfterEvent;
        for (int i = 0; i < cardEvents.Count; i++)
        {
            if (cardEvents[i].eventTurn >= startTurn)
            {
                break;
            }
            previousSalePrice = cardEvents[i].priceAfterEvent;
        }

        List<ChartPoint> points = new List<ChartPoint>();
        for (int turnToRender = startTurn; turnToRender <= endTurn; turnToRender++)
        {
            ChartPoint point = new ChartPoint();
            point.coordinates = new Vector2();

            point.coordinates.x = turnToRender;
            // The point is flagged when its turn matches the card's purchase turn, so the chart
            // can mark where it was bought.
            point.purchasedAtPoint = turnToRender == renderedCard.turnPurchased;

            List<CardPriceEvent> eventsOnTurn = new List<CardPriceEvent>();
            cardEvents.ForEach((CardPriceEvent e) => {
                if (e.eventTurn == turnToRender)
                {
                    eventsOnTurn.Add(e);
                }
            });

            if (eventsOnTurn.Count > 0)
            {
                // Several events can fall on one turn; the last one decides the plotted price.
                // Turns with no event keep the previous price, so the line stays flat.
                previousSalePrice = eventsOnTurn.Last().priceAfterEvent;
            }

            point.coordinates.y = (float)previousSalePrice;
            point.priceEventsOnPoint = eventsOnTurn;
            points.Add(point);

        }

        ManagerUtility.GetManager<CardPriceChartManager>().RenderChart(points);
    }

    private void SetUpCardInfoText()
    {
        titleText.GetComponent<TextMeshProUGUI>().text = renderedCard.card.LocalisedName;
        conditionText.GetComponent<TextMeshProUGUI>().text = LocalisationUtility.EnumToLocalisedString(renderedCard.condition);
        rarityText.GetComponent<TextMeshProUGUI>().text = LocalisationUtility.EnumToLocalisedString(renderedCard.card.rarity);
        rarityText.GetComponent<TextMeshProUGUI>().color = ToTextUtilities.GetRarityTextColour(renderedCard.card.rarity, false);

        decimal marketValueNum = CardPriceManager.GetCardPrice(renderedCard.card.id, renderedCard.condition, renderedCard.shiny);
        marketValueText.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(marketValueNum, false, true);

        // Bought above market shows a loss in the negative colour, bought below shows a gain in
        // the positive colour, and an equal price shows grey with a plus sign.
        if (renderedCard.purchasedAt > marketValueNum)
        {
            valueDeltaText.GetComponent<TextMeshProUGUI>().color = ToTextUtilities.GetNegativeColour();
            valueDeltaText.GetComponent<TextMeshProUGUI>().text = "[-";
        }
        else if (renderedCard.purchasedAt < marketValueNum)
        {
            valueDeltaText.GetComponent<TextMeshProUGUI>().color = ToTextUtilities.GetPositiveColour();
            valueDeltaText.GetComponent<TextMeshProUGUI>().text = "[+";
        }
        else
        {
            valueDeltaText.GetComponent<TextMeshProUGUI>().color = Color.grey;
            valueDeltaText.GetComponent<TextMeshProUGUI>().text = "[+";
        }

        // Appends the absolute difference and a closing bracket, e.g. bought at 10 with market 7.5
        // gives "[-" + the formatted 2.5 + "]".
        valueDeltaText.GetComponent<TextMeshProUGUI>().text += ToTextUtilities.GetMoneyToString((decimal)Mathf.Abs((float)marketValueNum - (float)renderedCard.purchasedAt), false, true) + "]";

        purchasedAtText.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(renderedCard.purchasedAt, false, true);

    }

    private void Update()
    {
        HandleIdleRotation();

        HandleRotationInput();

        RotateCard();
    }

    private void RotateCard()
    {
        // Moves currentRotation a fixed fraction of the way to the goal; with lerp 0.8, a gap of
        // 100 shrinks to 20 in one frame.
        currentRotation = Mathf.Lerp(currentRotation, goalRotation, currentLerp);

        card3D.transform.transform.Rotate(0, currentRotation * Time.deltaTime, 0, Space.World);

        // With rotationSpeedDecel above 1, this makes the target decay toward zero once input
        // stops.
        goalRotation /= rotationSpeedDecel;
    }

    private void HandleIdleRotation()
    {
        if (idleTimer > idleTimeMax)
        {
            currentLerp = idleLerp;
            polarityTimer += Time.deltaTime;
            if (polarityTimer > polarityFlipInterval)
            {
                polarityTimer = 0;
                // Flips the sway direction. Mathf.Sign(0) is 1, so the first flip from the initial
                // zero gives -maxPolarity. Until then the idle target is 0.
                currentPolarityAmount = -Mathf.Sign(currentPolarityAmount) * maxPolarity;
            }

            // While idle, this overwrites any accumulated target. HandleRotationInput runs after
            // it in Update, so fresh input in the same frame still counts.
            goalRotation = currentPolarityAmount;
        }
    }

    private void HandleRotationInput()
    {
        float scrollAmount = inputManager.GetScrollAmount();
        if (inputManager.GetSelectionHold())
        {
            // While selection is held, horizontal cursor movement scaled by dragSpeed adds to the
            // scroll, so dragging and the wheel both spin the card.
            scrollAmount += cursorManager.GetCursorMovement().x * dragSpeed;
        }
        if (scrollAmount == 0)
        {
            idleTimer += Time.deltaTime;

        }
        else
        {
            idleTimer = 0;
            // Any input cancels the idle state and restores the fast lerp that HandleIdleRotation
            // had lowered.
            currentLerp = manualRotateLerp;
        }

        goalRotation += scrollAmount * rotationSpeedAccel;
    }
}
