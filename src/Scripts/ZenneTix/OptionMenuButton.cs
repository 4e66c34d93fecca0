/*
 * Arrow button for an option element: unless toggle is set, selecting steps the handler's
 * OptionMenuElementHandler up or down according to increase.
 */
using UnityEngine;

namespace ZenneTix
{
    public class OptionMenuButton : GenericUIButton
    {
        public GameObject handler;

        public bool increase, toggle;
        
        public override void HandleSelection()
        {
            base.HandleSelection();
            if (!toggle)
            {
                handler.GetComponent<OptionMenuElementHandler>().IncrementValue(increase);
            }
        }

    }
}
