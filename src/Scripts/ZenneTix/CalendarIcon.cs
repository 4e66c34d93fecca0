/*
 * Calendar icon button that stores an event mapping; its tooltip is the localised mapping text
 * unless a non-empty override is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class CalendarIcon : GenericUIButton
    {
        
        private Types.CalendaryDayEventMapping eventType;
        
        public void SetEventType(Types.CalendaryDayEventMapping _type, string overrideTooltipText)
        {
            eventType = _type;
            // Only the empty string selects the localised default; a null override is stored as it
            // is.
            if (overrideTooltipText == "")
            {
                tooltipText = LocalisationUtility.GetLocalisation(_type.tooltipText);
            }
            else
            {
                tooltipText = overrideTooltipText;
            }
        }

        public override void HandleSelection()
        {
            base.HandleSelection();

            switch (eventType.type)
            {
                default:
                    break;
            }
        }
    }
}
