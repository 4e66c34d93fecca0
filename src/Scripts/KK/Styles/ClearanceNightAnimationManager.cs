/*
 * Plays the clearance-night sequence: one card flies in per sold card, and as each card's
 * animation finishes, a money prop appears and the money and reputation counters rise.
 * SetupClearanceNight must run before StartAnimating; it takes the list of sold cards from
 * SceneCommunicatorUtility and hides the counters. Update then pops cards off that list at
 * intervals read from spawnFrequencyCurve. The exit animation and whistle play once the last money
 * prop has been counted. The totals shown are rebuilt from per-card constants in
 * ClearanceSaleManager, not read from the inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using static Types;
using TMPro;

public class ClearanceNightAnimationManager : MonoBehaviour
{
    public GameObject cardPrefab;
    public GameObject moneyPrefab;
    public GameObject cardSpawn;
    public GameObject moneySpawn;

    public TextMeshProUGUI moneyCount;
    public TextMeshProUGUI repCount;

    public UIElementAnimate exitCircleAnimation;
    public UIElementAnimate gainMoneyAnimation;
    public UIElementAnimate gainRepAnimation;

    public AnimationCurve spawnFrequencyCurve;

    public ParticleSystem repParticles;

    /// <summary>
    /// Half-width of the cube, in local units of the spawn parent, in which cards and money props
    /// are placed at random.
    /// </summary>
    float maxRandomSpawnPoint = 100;
    float frequencyTimer;
    float spawnTimer;

    /// <summary>
    /// Holds the same list instance as SceneCommunicatorUtility, so spawning empties that list too.
    /// </summary>
    List<PhysicalCard> cardsToSpawn;

    /// <summary>
    /// Counts down once per money prop; reaching zero ends the sequence.
    /// </summary>
    int nMoneyToSpawn;

    bool clearanceNightStarted;

    decimal currentMoney;
    float currentRep;

    private void Start()
    {
        RenderRepAndMoney();
    }

    public void SetupClearanceNight()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("ClearanceCrowdAmbience");
        cardsToSpawn = SceneCommunicatorUtility.cardsForClearanceSale;
        nMoneyToSpawn = cardsToSpawn.Count;

        moneyCount.gameObject.SetActive(false);
        repCount.gameObject.SetActive(false);
    }

    public void StartAnimating()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("ClearanceSaleMusic");
        clearanceNightStarted = true;

        spawnTimer = 0;
        frequencyTimer = 0;

        // With no cards, nothing would ever call IncreaseMoneyAndRep, so the sequence ends at
        // once.
        if (nMoneyToSpawn == 0)
        {
            FinishAnimation();
        }
    }

    private void Update()
    {
        if (clearanceNightStarted == false)
        {
            return;
        }

        if (cardsToSpawn != null && cardsToSpawn.Count > 0)
        {
            HandleCardSpawning();
        }
    }

    void HandleCardSpawning()
    {
        spawnTimer += Time.deltaTime;
        frequencyTimer += Time.deltaTime;

        // The interval is read from the curve at the total time since StartAnimating, so the curve
        // sets how spawning speeds up or slows over the night.
        float spawnTimerMax = spawnFrequencyCurve.Evaluate(frequencyTimer);

        if (spawnTimer > spawnTimerMax)
        {
            // Reset to zero, so at most one card spawns per frame.
            spawnTimer = 0;
            SpawnCard();
        }
    }

    void SpawnCard()
    {
        GameObject card = Instantiate(cardPrefab);
        card.transform.parent = cardSpawn.transform;

        card.transform.localPosition = new Vector3(RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint),
                                                    RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint),
                                                    RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint));

        card.transform.localScale = new Vector3(1, 1, 1);

        // Cards are taken from the end; the sale list is sorted cheapest first, so the most
        // expensive sold card appears first.
        PhysicalCard cardToAdd = cardsToSpawn[cardsToSpawn.Count - 1];
        cardsToSpawn.RemoveAt(cardsToSpawn.Count - 1);

        CardImageHandler cardImageHandler = card.GetComponentInChildren<CardImageHandler>();

        cardImageHandler.SetPhysicalCard(cardToAdd);

        Vector3 localEuler = cardImageHandler.transform.localEulerAngles;
        // Adds a random spin of up to a full turn either way on top of the prefab's own angle.
        localEuler.z += RandomUtility.Range(-360f, 360f);
        cardImageHandler.transform.localEulerAngles = localEuler;

        card.GetComponent<UIElementAnimate>().StartAnimation();
        // A fresh event replaces any listeners set on the prefab, so each card's finish spawns
        // exactly one money prop.
        card.GetComponent<UIElementAnimate>().onAnimationFinished = new UnityEngine.Events.UnityEvent();
        card.GetComponent<UIElementAnimate>().onAnimationFinished.AddListener(SpawnDollaryDoo);

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");
    }

    public void SpawnDollaryDoo()
    {
        GameObject money = Instantiate(moneyPrefab);
        money.transform.parent = moneySpawn.transform;

        money.transform.localPosition = new Vector3(RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint),
                                                    RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint),
                                                    RandomUtility.Range(-maxRandomSpawnPoint, maxRandomSpawnPoint));

        money.transform.localScale = new Vector3(3.94f, 3.94f, 3.94f);

        IncreaseMoneyAndRep();

        money.GetComponent<UIElementAnimate>().StartAnimation();
    }

    public void IncreaseMoneyAndRep()
    {
        // Each card adds 0.5 money and 0.5 reputation, so two cards are needed for each whole
        // reputation point.
        currentMoney += ClearanceSaleManager.moneyPerCard;
        currentRep += ClearanceSaleManager.repPerCard;

        moneyCount.gameObject.SetActive(true);
        repCount.gameObject.SetActive(true);

        RenderRepAndMoney();

        nMoneyToSpawn--;

        // The sequence ends on the last card's money, after that card's animation has finished,
        // not when the last card is spawned.
        if (nMoneyToSpawn == 0)
        {
            FinishAnimation();
        }
    }

    void FinishAnimation()
    {
        exitCircleAnimation.StartAnimation();
        ManagerUtility.GetManager<AudioManager>().StopGlobalSound("ClearanceSaleMusic");
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whistle");
    }

    void RenderRepAndMoney()
    {
        // Amounts above zero but under one are shown as one; for example, 0.5 after the first card
        // shows as 1.
        decimal moneyToDisplay = currentMoney < decimal.One && currentMoney != decimal.Zero ? decimal.One : currentMoney;

        moneyCount.text = "+" + ToTextUtilities.GetMoneyToString(moneyToDisplay, true, false) + LocalisationUtility.GetLocalisation("Dollarydoos", true, false) + "!";
        repCount.text = string.Format("+{0}", Mathf.FloorToInt(currentRep)) + LocalisationUtility.GetLocalisation("Rep", true, false) + "!";

        gainMoneyAnimation.ResetState();
        gainMoneyAnimation.StartAnimation();
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinsShort");

        // The reputation effects play only when the floored reputation crosses a whole number:
        // going from 0.5 to 1.0 triggers them, going from 1.0 to 1.5 does not.
        if (UnityEngine.Mathf.FloorToInt(currentRep) > UnityEngine.Mathf.FloorToInt(currentRep - ClearanceSaleManager.repPerCard))
        {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PlaceCardForSale");
            gainRepAnimation.ResetState();
            gainRepAnimation.StartAnimation();
            repParticles.Emit(10);
        }
    }
}
