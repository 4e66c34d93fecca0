/*
 * Controls two lighting effects. It tints a night skybox along a curve of the shop hour, and it
 * can black out the scene through post-exposure in a post-processing profile.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;


public class LightingManager : MonoBehaviour
{
    private void Awake()
    {
        // Works on a copy of the skybox material, so tinting does not change the shared material
        // asset.
        nightMat = new Material(nightSkyboxObject.GetComponent<MeshRenderer>().material);
        nightMat.SetColor("_BaseColor",nightSkyboxStartColour);
        
        nightSkyboxObject.GetComponent<MeshRenderer>().material = nightMat;
        
        defaultPostProcessing.TryGet(out colourAdjustments);
        // The startup exposure is kept so the black room effect can restore it; the profile must
        // contain a ColorAdjustments override.
        defaultPostExposure = colourAdjustments.postExposure.value;
    }
    
    public AnimationCurve nightTransparencyCurve;
    public GameObject nightSkyboxObject;
    public Color nightSkyboxStartColour;
    public Color nightSkyboxEndColour;

    public void StartDay()
    {
        AnimateLight(ManagerUtility.GetManager<GameTurnManager>().GetTurnStartHour());
    }

    public void AnimateLight(float shopHour)
    {
        // The curve maps the hour to a blend where 0 gives the start colour and 1 the end colour;
        // Lerp clamps values outside that range.
        float curveValue = nightTransparencyCurve.Evaluate(shopHour);
        nightMat.SetColor("_BaseColor",Color.Lerp(nightSkyboxStartColour,nightSkyboxEndColour,curveValue));    
    }

    public float indirectDay;
    public float indirectNight;
    
    private float defaultContrast;
    public VolumeProfile defaultPostProcessing;
    private ColorAdjustments colourAdjustments;
    private float defaultPostExposure;

    private Material nightMat;
    private Material voidMat;

    public void ToggleBlackRoomPostProcessing(bool toggle)
    {
        defaultPostProcessing.TryGet(out colourAdjustments);
        
        if (toggle)
        {
            // An exposure of -100 makes the scene effectively black.
            colourAdjustments.postExposure.value = - 100f;
            return;
        }

        colourAdjustments.postExposure.value = defaultPostExposure;
    }
}
