/*
 * Entry in the decoration picker. SetDecoration stores a decoration, asks DecorationManager to
 * draw its image and uses its localised name as the tooltip. Selecting routes the decoration to
 * DecorationManager by category, then always asks it to rerender the selector.
 */
using KkUtilities;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class DecorationSelector : GenericUIButton
    {
        public Image decorationImage, highlightImage;

        public Sprite wallDecorSprite;
        
        private Types.Decoration decoration;

        public void SetDecoration(Types.Decoration toSet)
        {
            decoration = toSet;
            ManagerUtility.GetManager<DecorationManager>().SetImageForDecoration(decoration, decorationImage, true);
            tooltipText = toSet.LocalisedName;
        }

        /// <summary>
        /// Clears the tooltip that SetDecoration set; a later SetDecoration sets it again.
        /// </summary>
        public void DisableTooltip()
        {
            tooltipText = "";
        }

        public Types.Decoration GetDecoration()
        {
            return decoration;
        }

        public override void HandleSelection()
        {
            base.HandleSelection();

            // Floor, floor covering, wall and curtain each go to their own setter, while small,
            // big and poster decorations all go to AddDecorationToCurrentSpot.
            switch (decoration.category)
            {
                case Types.DecorationCategory.Floor:
                    ManagerUtility.GetManager<DecorationManager>().SetFloor(decoration);
                    break;
                case Types.DecorationCategory.SmallDecoration:
                    ManagerUtility.GetManager<DecorationManager>().AddDecorationToCurrentSpot(decoration);
                    break;
                case Types.DecorationCategory.BigDecoration:
                    ManagerUtility.GetManager<DecorationManager>().AddDecorationToCurrentSpot(decoration);
                    break;
                case Types.DecorationCategory.FloorCovering:
                    ManagerUtility.GetManager<DecorationManager>().SetRug(decoration);
                    break;
                case Types.DecorationCategory.Wall:
                    ManagerUtility.GetManager<DecorationManager>().SetWall(decoration);
                    break;
                case Types.DecorationCategory.Poster:
                    ManagerUtility.GetManager<DecorationManager>().AddDecorationToCurrentSpot(decoration);
                    break;
                case Types.DecorationCategory.Curtain:
                    ManagerUtility.GetManager<DecorationManager>().SetCurtain(decoration);
                    break;
                default:
                    // An unhandled category is only logged, and the rerender below still runs.
                    Debug.LogError("Decoration category not handled: " + decoration.category);
                    break;
                
            }
            
            ManagerUtility.GetManager<DecorationManager>().RerenderSelector();
        }
        

    }
}
