using UnityEngine;

namespace ZenneTix
{
    /// <summary>
    /// Sits on a kkButton that pairs with its neighbouring zenneTix and the controller manager.
    /// This allows for player to switch focus by simply pressing the stick, rather than hovering over the new selectable.
    /// When these are combined with the KkButtonMovement script, the handling of the selectables is done automatically. They just need to be properly configured.
    /// </summary>
    public class DirectionalSelectableForController : MonoBehaviour
    {
        /// <summary>
        /// Diagonal directions are looked up only through the four diagonal neighbour fields below.
        /// This method never checks isDiagonalSelectable.
        /// </summary>
        public enum Direction { Up, Down, Left, Right, RightUp, RightDown, LeftDown, LeftUp };
        
        public bool isDirectionalSelectable; // Is able to be selected by directional selection
        public DirectionalSelectableForController leftSelectionObject;
        public DirectionalSelectableForController rightSelectionObject;
        public DirectionalSelectableForController upSelectionObject;
        public DirectionalSelectableForController downSelectionObject;

        public bool isDiagonalSelectable;
        public DirectionalSelectableForController rightUpSelectionObject;
        public DirectionalSelectableForController rightDownSelectionObject;
        public DirectionalSelectableForController leftDownSelectionObject;
        public DirectionalSelectableForController leftUpSelectionObject;

        public bool defaultFocusForUi = false; // whether this element should receive first focus when the first element is unavailable. Is the default focus is not featured in any current selection screens.

        public bool skipOver;

        private ScrollContainerLogic scrollManager;

        public Vector3 tooltipOffset = Vector3.zero;

        public bool refocusAfterSwitchingStates = true;

        /// <summary>
        /// Returns the neighbour in the given direction, or null if none is set. Neighbours marked
        /// skipOver are passed by following the same direction again.
        /// </summary>
        public DirectionalSelectableForController GetDirectionSelectable(Direction direction)
        {
            DirectionalSelectableForController toReturn = null;

            switch (direction)
            {
                case Direction.Up:
                    toReturn = upSelectionObject;
                    break;
                case Direction.Down:
                    toReturn = downSelectionObject;
                    break;
                case Direction.Left:
                    toReturn = leftSelectionObject;
                    break;
                case Direction.Right:
                    toReturn = rightSelectionObject;
                    break;
                case Direction.RightUp:
                    toReturn = rightUpSelectionObject;
                    break;
                case Direction.RightDown:
                    toReturn = rightDownSelectionObject;
                    break;
                case Direction.LeftDown:
                    toReturn = leftDownSelectionObject;
                    break;
                case Direction.LeftUp:
                    toReturn = leftUpSelectionObject;
                    break;
            }

            // The walk keeps the original direction. For example, with A right to B (skipOver) and
            // B right to C, asking A for Right returns C. The skipOver neighbours must not link in
            // a loop in one direction, or this loop never exits.
            while (toReturn != null && toReturn.skipOver == true)
            {
                switch (direction)
                {
                    case Direction.Up:
                        toReturn = toReturn.upSelectionObject;
                        break;
                    case Direction.Down:
                        toReturn = toReturn.downSelectionObject;
                        break;
                    case Direction.Left:
                        toReturn = toReturn.leftSelectionObject;
                        break;
                    case Direction.Right:
                        toReturn = toReturn.rightSelectionObject;
                        break;
                    case Direction.RightUp:
                        toReturn = toReturn.rightUpSelectionObject;
                        break;
                    case Direction.RightDown:
                        toReturn = toReturn.rightDownSelectionObject;
                        break;
                    case Direction.LeftDown:
                        toReturn = toReturn.leftDownSelectionObject;
                        break;
                    case Direction.LeftUp:
                        toReturn = toReturn.leftUpSelectionObject;
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Unity calls OnDisable before OnDestroy, so destroying an enabled selectable sends this
        /// unfocus twice. The manager must accept the repeated call.
        /// </summary>
        private void OnDestroy()
        {
            if (isDirectionalSelectable) ManagerUtility.GetManager<ControllerManager>().DirectionSelectableUnfocussed(this, false);
        }

        /// <summary>
        /// A selectable that is hidden or deactivated gives up controller focus, so focus never
        /// rests on an inactive object.
        /// </summary>
        private void OnDisable()
        {
            if (isDirectionalSelectable) ManagerUtility.GetManager<ControllerManager>().DirectionSelectableUnfocussed(this, false);
        }

        /// <summary>
        /// Used so the directional selectable still knows what scroll container it's parented to, becoming menu is unaccessable, and thus not sent to the controller manager to have its hierarcehy registered.
        /// </summary>
        /// <param name="_scrollManager"></param>
        public void SetScrollManager(ScrollContainerLogic _scrollManager)
        {
            scrollManager = _scrollManager;
        }

        public void ControllerFocussed()
        {
            HandleDirectionalFocus();
        }

        public void CheckForScrollManagerChange()
        {
            // No scrolling happens unless SetScrollManager has been called with a container.
            if (scrollManager != null)
                scrollManager.CheckIfNeedingToScrollForDirectionalSelection(this);
        }

        public void ControllerUnfocussed()
        {
            HandleDirectionalUnfocus();
        }

        /// <summary>
        /// These are empty hooks for subclasses to override. The base class does nothing on focus
        /// or unfocus.
        /// </summary>
        public virtual void HandleDirectionalFocus()
        {

        }

        public virtual void HandleDirectionalUnfocus()
        {

        }
    }
}
