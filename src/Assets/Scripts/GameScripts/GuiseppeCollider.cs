/*
 * Handles clicks on Guiseppe by room state. In the Default state, the next scripted dialogue
 * starts, but only while the UI is in RoomState. In Tournament, the next tournament dialogue
 * starts. Any other room state throws an exception. base.HandleSelection runs only after a
 * dialogue has been started, not on the early return.
 */
using System;
using static RoomStateManager;

public class GuiseppeCollider : WorldCollider
{
    public GuiseppeManager guiseppeManager;

    RoomStateManager roomStateManager;
    TournamentManager tournamentManager;

    void Start()
    {
        roomStateManager = ManagerUtility.GetManager<RoomStateManager>();
        tournamentManager = ManagerUtility.GetManager<TournamentManager>();
    }

    public override void HandleSelection()
    {
        if (roomStateManager.GetCurrentRoomState() == RoomState.Default)
        {
            if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() != UIStateManager.UIStateType.RoomState)
            {
                return;
            }
            guiseppeManager.StartNextScriptedDialogue();
        }
        else if (roomStateManager.GetCurrentRoomState() == RoomState.Tournament)
        {
            tournamentManager.StartNextTournamentDialogue();
        }
        else
        {
            throw new Exception("Unhandled guiseppe selection");
        }
        base.HandleSelection();
    }
}
