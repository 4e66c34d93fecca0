/*
 * Opens DecorationManager's selector for this collider, passing along the category and selector
 * offset it carries.
 */
using UnityEngine;

namespace ZenneTix
{
    public class DecorationSwitchCollider : GenericUIButton
    {

        private DecorationManager decorationManager;
        
        public Types.DecorationCategory category;

        public Vector2 selectorOffset;

        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<DecorationManager>().OpenDecorationSelector(this);
        }

    }
}
