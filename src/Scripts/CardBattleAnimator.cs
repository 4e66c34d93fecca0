/*
 * Plays a timed battle between two contestant objects, driven by Update once StartBattleAnimation
 * has recorded their starting positions and scales. The timer runs through three phases in turn:
 * approach, clash and result, which come to 0.6 + 1.5 + 1.2 = 3.3 seconds with the defaults. Every
 * phase lerps from the recorded starts, and FinishBattleAnimation puts both objects back, fades
 * the music and reports to TournamentManager.
 */
using UnityEngine;

public class CardBattleAnimator : MonoBehaviour
{
    public enum CardBattleContext
    {
        Tournament,
        FinalBattle
    }

    public float approachTime = 0.6f;
    public float clashTime = 1.5f;
    public float resultTime = 1.2f;
    /// <summary>
    /// Fraction of the gap between the two starts that each contestant lunges. With 0.3 on a gap of
    /// 10, each moves 3 and leaves a gap of 4.
    /// </summary>
    public float approachProportion = 0.3f;
    /// <summary>
    /// Scale multipliers reached at the end of the result phase, applied to each contestant's
    /// recorded start scale.
    /// </summary>
    public float winnerScale = 1.25f;
    public float loserScale = 0.6f;

    private CardBattleContext currentContext;
    private GameObject firstContestant;
    private GameObject secondContestant;
    private bool firstContestantWins;
    private string battleMusic;

    private bool animating;
    private float animationTimer;
    private Vector3 firstStartPosition;
    private Vector3 secondStartPosition;
    private Vector3 firstStartScale;
    private Vector3 secondStartScale;
    private bool clashSoundPlayed;

    public void StartBattleAnimation(CardBattleContext context, GameObject contestant1, GameObject contestant2, bool contestant1Wins, string musicName)
    {
        currentContext = context;
        firstContestant = contestant1;
        secondContestant = contestant2;
        firstContestantWins = contestant1Wins;
        battleMusic = musicName;

        // The start positions and scales are taken before any movement because every phase and the
        // final reset lerp from them.
        firstStartPosition = firstContestant.transform.position;
        secondStartPosition = secondContestant.transform.position;
        firstStartScale = firstContestant.transform.localScale;
        secondStartScale = secondContestant.transform.localScale;

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound(battleMusic);
        animationTimer = 0f;
        clashSoundPlayed = false;
        animating = true;
    }

    private void Update()
    {
        if (!animating)
        {
            return;
        }

        animationTimer += Time.deltaTime;
        // The lunge points are worked out again each frame from the fixed starts, so they do not
        // drift as the objects move.
        Vector3 firstLunge = Vector3.Lerp(firstStartPosition, secondStartPosition, approachProportion);
        Vector3 secondLunge = Vector3.Lerp(secondStartPosition, firstStartPosition, approachProportion);

        if (animationTimer < approachTime)
        {
            float progress = animationTimer / approachTime;
            firstContestant.transform.position = Vector3.Lerp(firstStartPosition, firstLunge, progress);
            secondContestant.transform.position = Vector3.Lerp(secondStartPosition, secondLunge, progress);
        }
        else if (animationTimer < approachTime + clashTime)
        {
            // The flag plays the impact sound once, on the first frame of the clash phase.
            if (!clashSoundPlayed)
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Impact");
                clashSoundPlayed = true;
            }
            // Both contestants bump together three times while their cards clash
            float clashProgress = (animationTimer - approachTime) / clashTime;
            // A triangle wave: clashProgress 0 gives push 1 (the lunge point, carrying on from the
            // approach), 1/6 gives 0 (back at the start) and 2/6 gives 1 again, repeating up to 1.
            float push = Mathf.Abs((clashProgress * 6f) % 2f - 1f);
            firstContestant.transform.position = Vector3.Lerp(firstStartPosition, firstLunge, push);
            secondContestant.transform.position = Vector3.Lerp(secondStartPosition, secondLunge, push);
        }
        else if (animationTimer < approachTime + clashTime + resultTime)
        {
            float resultProgress = (animationTimer - approachTime - clashTime) / resultTime;
            GameObject winner = firstContestantWins ? firstContestant : secondContestant;
            GameObject loser = firstContestantWins ? secondContestant : firstContestant;
            Vector3 winnerStartScale = firstContestantWins ? firstStartScale : secondStartScale;
            Vector3 loserStartScale = firstContestantWins ? secondStartScale : firstStartScale;
            Vector3 winnerStartPosition = firstContestantWins ? firstStartPosition : secondStartPosition;
            Vector3 loserStartPosition = firstContestantWins ? secondStartPosition : firstStartPosition;
            Vector3 winnerLunge = firstContestantWins ? firstLunge : secondLunge;
            Vector3 loserLunge = firstContestantWins ? secondLunge : firstLunge;
            // The loser is pushed away from the winner by approachProportion of the gap. With the
            // winner at 0, the loser at 10 and 0.3, the loser goes from its lunge at 7 out to 13
            // while the winner returns from 3 to 0.
            Vector3 loserKnockedBack = loserStartPosition + (loserStartPosition - winnerStartPosition) * approachProportion;

            winner.transform.localScale = winnerStartScale * Mathf.Lerp(1f, winnerScale, resultProgress);
            winner.transform.position = Vector3.Lerp(winnerLunge, winnerStartPosition, resultProgress);
            loser.transform.localScale = loserStartScale * Mathf.Lerp(1f, loserScale, resultProgress);
            loser.transform.position = Vector3.Lerp(loserLunge, loserKnockedBack, resultProgress);
        }
        else
        {
            // The first frame past the total time resets everything and clears animating, so
            // Update does nothing from then on.
            FinishBattleAnimation();
        }
    }

    private void FinishBattleAnimation()
    {
        animating = false;

        // Restoring the recorded transforms also undoes the winner and loser scaling from the
        // result phase.
        firstContestant.transform.position = firstStartPosition;
        secondContestant.transform.position = secondStartPosition;
        firstContestant.transform.localScale = firstStartScale;
        secondContestant.transform.localScale = secondStartScale;

        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound(battleMusic);

        TournamentManager tournamentManager = ManagerUtility.GetManager<TournamentManager>();
        tournamentManager.FinishBattleAnimation();
        // Both contexts report the finish, but only a tournament battle moves on to the next
        // round.
        if (currentContext == CardBattleContext.Tournament)
        {
            tournamentManager.SetUpForNextRound();
        }
    }
}
