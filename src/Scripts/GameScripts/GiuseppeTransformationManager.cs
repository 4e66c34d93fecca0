/*
 * Runs the Giuseppe transformation cutscene. StartGiuseppeTransformation shows the sparkle and
 * starts Update raising the bird material's emission along the curve. When the curve's last key
 * time is reached, a white screen blackout starts with halfway events (PauseBlackout, then
 * StartWhiteLightScript, added in that order) and StartPostTransformationScript as its end event.
 * StartWhiteLightScript saves the dialogue canvas's sort order and moves it above the white-out.
 * StartPostTransformationScript restores that order, so it depends on StartWhiteLightScript having
 * run first.
 */
using UnityEngine;

public class GiuseppeTransformationManager : MonoBehaviour
{
    public GameObject birdMesh;
    public AnimationCurve emissionAnimation;
    public GameObject transformationSparkle;
    public Canvas dialogueUi;
    public Canvas whiteOutCanvas;

    int originalDialogueSortOrder;
    Material birdSprite;
    bool spriteEmitting;
    float emissionTimer;
    float emissionTimerMax;

    void Update()
    {
        if (spriteEmitting)
        {
            emissionTimer += Time.deltaTime;

            // The curve is sampled on elapsed seconds, and the emission color is white scaled by
            // that value.
            var emissionAmount = emissionAnimation.Evaluate(emissionTimer);
            birdSprite.SetColor("_EmissionColor", Color.white * emissionAmount);

            // This block runs once, because spriteEmitting is cleared before the blackout events
            // are added.
            if (emissionTimer >= emissionTimerMax)
            {
                spriteEmitting = false;

                ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackout(Color.white);
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(ManagerUtility.GetManager<ScreenBlackoutManager>().PauseBlackout);
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(StartWhiteLightScript);
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddEndEvent(StartPostTransformationScript);
            }
        }
    }

    public void StartPostTransformationScript()
    {
        dialogueUi.sortingOrder = originalDialogueSortOrder;

        // The NPC is found by its name string and must have ScriptedNpcSchedule, CustomerDialogue
        // and CustomerElements components.
        var nakedGiuseppeHolder = ManagerUtility.GetManager<NPCUtility>().GetNpcInStoreFromName("Naked Giuseppe");
        var script = nakedGiuseppeHolder.GetComponent<ScriptedNpcSchedule>().GetSpecificScript("GiuseppePostTransformation");
        var npcDialogue = nakedGiuseppeHolder.GetComponent<CustomerDialogue>();
        npcDialogue.LoadEvent(script.dialogueEvent);
        ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().
            StartScript(script, "Giuseppe", nakedGiuseppeHolder.GetComponent<CustomerElements>().bopAnimation, npcDialogue);

        ManagerUtility.GetManager<UIStateManager>().foregroundParallax.SetActive(true);

    }

    public void StartWhiteLightScript()
    {
        originalDialogueSortOrder = dialogueUi.sortingOrder;
        // Placing the dialogue canvas one above the white-out canvas keeps the dialogue visible
        // over the white screen.
        dialogueUi.sortingOrder = whiteOutCanvas.sortingOrder + 1;

        ManagerUtility.GetManager<GuiseppeManager>().ToggleNakedGiuseppe(true);
        transformationSparkle.SetActive(false);

        // The NPC is looked up by the name string shown and must carry the same three components
        // as in the post-transformation script.
        var marlowe = ManagerUtility.GetManager<NPCUtility>().GetNpcInStoreFromName("Marlowe");
        var script = marlowe.GetComponent<ScriptedNpcSchedule>().GetSpecificScript("MarloweWhiteLight");
        var npcDialogue = marlowe.GetComponent<CustomerDialogue>();
        npcDialogue.LoadEvent(script.dialogueEvent);
        ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().
            StartScript(script, "Christopher Marlowe", marlowe.GetComponent<CustomerElements>().bopAnimation, npcDialogue);
    }

    public void StartGiuseppeTransformation()
    {
        spriteEmitting = true;
        birdSprite = birdMesh.GetComponent<MeshRenderer>().material;
        emissionTimer = 0f;
        // The length comes from the last key's time. For example, keys at 0, 0.5 and 2 make the
        // emission run for 2 seconds.
        emissionTimerMax = emissionAnimation.keys[emissionAnimation.keys.Length - 1].time;

        transformationSparkle.SetActive(true);
    }


}
