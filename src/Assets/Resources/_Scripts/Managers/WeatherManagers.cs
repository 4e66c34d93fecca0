/*
 * Applies the day's weather to the scene and animates the shop curtains. SetUpWeatherForDay rolls
 * for rain against the month's chance. SetWeather then switches the skybox texture, the exterior
 * and sky sprites and colours, the rain particles, the rain sound, the radio dip and the rain
 * spawner together. Separately, ToggleWindowsOpen sets a goal curtain value, and Update eases
 * every curtain material toward it along curtainFactorAnimation until the curve's last key time.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class WeatherManagers : MonoBehaviour
{
    public enum WeatherType { Clear, Rainy }

    public GameObject daySkybox;

    public Texture clearDayImage;
    public Texture rainyDayImage;

    public Image shopExteriorSunset;
    public Image shopExteriorNight;
    public Image skySunset;
    public Image skyNight;

    public Sprite shopExteriorSunsetClear;
    public Color shopExteriorSunsetClearColour;
    public Sprite shopExteriorSunsetRainy;
    public Color shopExteriorSunsetRainyColour;
    public Sprite shopExteriorNightClear;
    public Sprite shopExteriorNightRainy;

    public Sprite skySunsetClear;
    public Sprite skySunsetRainy;
    public Sprite skyNightClear;
    public Sprite skyNightRainy;

    public ObjectSpawner shopExteriorRainSpawner;

    public WeekManager weekManager;
    public RadioMusicManager radioMusicManager;

    public List<GameObject> rainParticles;

    public List<GameObject> curtainObjects;
    public AnimationCurve curtainFactorAnimation;

    /// <summary>
    /// Holds one material per curtain object, in list order; the first is read as the current value
    /// when an animation starts.
    /// </summary>
    List<Material> curtainMaterials;

    const float defaultCurtainMinMax = 0.05f;
    /// <summary>
    /// Starts at infinity so Update animates nothing until StartCurtainAnimation resets it to zero.
    /// </summary>
    float curtainAnimationTimer = Mathf.Infinity;
    float curtainAnimationTimerMax;
    float previousWindowCurtainFactor = 1;
    float goalWindowCurtainFactor = 1;
    const float closedWindowCurtainFactor = 1;
    const float openWindowCurtainFactor = 4;

    WeatherType currentWeather;

    /// <summary>
    /// Shader property name of the vector whose y is read and whose (-value, value) pair is
    /// written.
    /// </summary>
    const string curtainMinMaxName = "Vector2_77b03999dd1b4ecc962f63f4ab404f0c";

    void Awake()
    {
        LoadCurtainMaterials();
        // The animation length is the time of the curve's last key, so the curve needs at least
        // one key.
        curtainAnimationTimerMax = curtainFactorAnimation.keys.Last().time;
    }

    void Update()
    {
        if (curtainAnimationTimer < curtainAnimationTimerMax)
        {
            UpdateCurtainAnimation();
        }
    }

    void LoadCurtainMaterials()
    {
        curtainMaterials = new List<Material>();
        foreach (var curtain in curtainObjects)
        {
            curtainMaterials.Add(curtain.GetComponent<MeshRenderer>().material);
        }
    }

    public void ToggleWindowsOpen(bool toggle)
    {
        goalWindowCurtainFactor = toggle ? 0.2f : defaultCurtainMinMax;
        StartCurtainAnimation();
    }

    void StartCurtainAnimation()
    {
        // Starting from the value on the material rather than the last goal lets a toggle in the
        // middle of an animation continue from where the curtains are.
        previousWindowCurtainFactor = curtainMaterials[0].GetVector(curtainMinMaxName).y;
        curtainAnimationTimer = 0;
    }

    void UpdateCurtainAnimation()
    {
        curtainAnimationTimer += Time.deltaTime;
        float animationFactor = curtainFactorAnimation.Evaluate(curtainAnimationTimer);
        // Blends from the starting value by the curve value: from 0.05 to 0.2 with the curve at
        // 0.5 gives 0.125, which is written as (-0.125, 0.125).
        float minMaxFactor = previousWindowCurtainFactor + ((goalWindowCurtainFactor - previousWindowCurtainFactor) * animationFactor);
        foreach (var curtainMat in curtainMaterials)
        {
            curtainMat.SetVector(curtainMinMaxName, new Vector2(-minMaxFactor, minMaxFactor)); ;
        }
    }

    public void SetUpWeatherForDay(int currentTurn, bool forceClearWeather = false)
    {
        // Forcing clear weather skips the roll altogether.
        if (forceClearWeather)
        {
            SetWeather(WeatherType.Clear);
            return;
        }

        float chanceOfRain = weekManager.GetMonth(currentTurn).chanceOfRain;

        // With chanceOfRain 0.3, a roll of 0.25 gives rain and a roll of 0.3 gives clear weather.
        WeatherType weatherType = RandomUtility.Range(0f, 1f) < chanceOfRain ? WeatherType.Rainy : WeatherType.Clear;
        SetWeather(weatherType);
    }

    public void ChangeWeatherState()
    {
        SetWeather(currentWeather.Next());
    }

    void SetWeather(WeatherType weatherType)
    {
        // Each branch assigns every visual and audio target, so switching weather leaves nothing
        // behind from the previous state.
        switch (weatherType)
        {
            case WeatherType.Clear:
                // Set the day
                daySkybox.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", clearDayImage);

                // Set the exterior of the shop
                shopExteriorSunset.sprite = shopExteriorSunsetClear;
                shopExteriorSunset.color = shopExteriorSunsetClearColour;
                shopExteriorNight.sprite = shopExteriorNightClear;

                // And the skies in the chat and the junction
                skySunset.sprite = skySunsetClear;
                // The sky reuses the shop exterior's sunset colour for the same weather.
                skySunset.color = shopExteriorSunsetClearColour;
                skyNight.sprite = skyNightClear;

                // Stop the particle effects and the sounds
                rainParticles.ForEach(rp => rp.SetActive(false));
                ManagerUtility.GetManager<AudioManager>().StopGlobalSound("Rain");
                radioMusicManager.DipMusicForRain(false);
                shopExteriorRainSpawner.enabled = false;


                break;
            case WeatherType.Rainy:

                // Set the day
                daySkybox.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", rainyDayImage);

                // Set the exterior of the shop
                shopExteriorSunset.sprite = shopExteriorSunsetRainy;
                shopExteriorSunset.color = shopExteriorSunsetRainyColour;
                shopExteriorNight.sprite = shopExteriorNightRainy;

                // And the skies in the chat and the junction
                skySunset.sprite = skySunsetRainy;
                skySunset.color = shopExteriorSunsetRainyColour;
                skyNight.sprite = skyNightRainy;

                // Start the particle effects and the sounds
                rainParticles.ForEach(rp => rp.SetActive(true));
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Rain");
                shopExteriorRainSpawner.enabled = true;
                radioMusicManager.DipMusicForRain(true);

                break;
        }

        // Set after the scene changes are applied, so ChangeWeatherState steps on from the weather
        // actually shown.
        currentWeather = weatherType;
    }
}
