/*
 * Quit confirmation button: with confirm set it quits to the menu through PauseManager, and
 * otherwise it returns the pause menu to its main state.
 */
namespace ZenneTix
{
    public class ConfirmQuitButton : GenericUIButton
    {

        public bool confirm;

        public override void HandleSelection()
        {
            base.HandleSelection();
            
            if (confirm)
            {
                ManagerUtility.GetManager<PauseManager>().QuitToMenu();
            }
            else
            {
                ManagerUtility.GetManager<PauseManager>().SwitchState(PauseManager.PauseMenuStateType.Main);
            }
        }
    }
}
