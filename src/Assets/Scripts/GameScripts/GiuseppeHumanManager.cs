/*
 * Decides whether the human Giuseppe works the counter today. In the Cutscene scene, Awake makes
 * him active only when SceneCommunicatorUtility.birdForBeachScene is false. CheckIfGiuseppeServing
 * marks him as serving only when he is active and today's name is "Saturday" or "Sunday". It shows
 * the counter object to match and hides Harry at the counter whenever Giuseppe serves.
 */
using UnityEngine;

public class GiuseppeHumanManager : MonoBehaviour
{
    public GameObject giuseppeAtCounter;

    bool humanGiuseppeActive = false;
    public bool HumanGiuseppeActive { get => humanGiuseppeActive; set => humanGiuseppeActive = value; }

    bool humanGiuseppeServing = false;
    public bool HumanGiuseppeServing { get => humanGiuseppeServing; }

    void Awake()
    {
        if (SceneUtility.currentScene == SceneUtility.Scene.Cutscene)
        {
            // In any other scene, the flag stays false unless it is set through
            // HumanGiuseppeActive.
            HumanGiuseppeActive = !SceneCommunicatorUtility.birdForBeachScene;
        }
    }

    public void CheckIfGiuseppeServing()
    {
        var result = false;
        if (HumanGiuseppeActive)
        {
            if (ManagerUtility.GetManager<WeekManager>().GetToday().name == "Saturday"
                || ManagerUtility.GetManager<WeekManager>().GetToday().name == "Sunday")
            {
                result = true;
            }
        }

        humanGiuseppeServing = result;
        giuseppeAtCounter.SetActive(result);

        // Harry's counter state is always the opposite of Giuseppe's, so exactly one of them is
        // shown.
        ManagerUtility.GetManager<HarryManager>().ToggleHarryAtCounter(!result);
    }
}
