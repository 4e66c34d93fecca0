/*
 * One pause menu entry that forwards its selection to the PauseManager as its button type and dims
 * its text while unfocused. SetPauseManager must be called before the entry is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
	public class PauseMenuButton : GenericUIButton
	{
		public PauseManager.PauseButtonType buttonType;

		private TextMeshProUGUI text;
		private PauseManager pauseManager;
		private Color pauseButtonFocusColour;
		private Color pauseButtonUnfocusColour;

		// sets stuffs up
		public override void HandleAwake()
		{
			text = this.GetComponent<TextMeshProUGUI>();
			// The text may sit on this object or on a child; if there is none, the focus colour
			// changes are skipped.
			if (text == null)
			{
				text = this.GetComponentInChildren<TextMeshProUGUI>();
			}
			if (text != null)
			{
				pauseButtonFocusColour = text.color;
				pauseButtonUnfocusColour = text.color;
				// Both colours keep the text's RGB; the focused one is fully opaque and the
				// unfocused one has alpha 0.85.
				pauseButtonFocusColour.a = 1f;
				pauseButtonUnfocusColour.a = 0.85f;
			}
		}

		public void SetPauseManager(PauseManager _pauseManager)
		{
			pauseManager = _pauseManager;
		}

		// select button.
		public override void HandleSelection()
		{
			base.HandleSelection();
			pauseManager.SelectPauseButton(buttonType);
		}

		// when selected / focused / hovering the cursor over it
		public override void HandleFocusStart()
		{
			base.HandleFocusStart();
			if (text != null)
			{
				text.color = pauseButtonFocusColour;
			}
		}

		// end of hover / focus
		public override void HandleFocusEnd()
		{
			base.HandleFocusEnd();
			if (text != null)
			{
				text.color = pauseButtonUnfocusColour;
			}
		}
	}
}
