/*
 * Shows the icon for one controller button, either in a UI Image or in a world SpriteRenderer, and
 * lets callers fill a hold-progress overlay. Each instance registers with ControllerManager on
 * Awake and unregisters on destroy. On every enable it hides itself when no controller is active.
 * Then, unless DoNotChangeSprite is set, it looks up the sprite for its button in
 * ControllerManager's set for currentType.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class ControllerButtonUiElement : MonoBehaviour
{
	[Serializable]
	public enum ControllerButton { TopFace, LeftFace, RightFace, BottomFace, DpadUp, DpadDown, DpadLeft, DpadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper }
	[Serializable]
	public enum RenderStateType { UI, World }
	[Serializable]
	public enum ControllerType { Xbox, Switch, Playstation }

	[Serializable]
	public class ControllerButtonSetMapping
	{
		public ControllerType controllerType;
		public List<ControllerButtonImageMapping> mappings;
	}

	[Serializable]
	public class ControllerButtonImageMapping
	{
		public ControllerButton controllerButton;
		public Sprite icon;
	}

	public Image icon;
	public Image holdIcon;
	public SpriteRenderer threeDIcon;
	public RenderStateType renderStateType;

	[SerializeField]
	ControllerButton controllerButton = ControllerButton.BottomFace;

	public bool DoNotChangeSprite;

	ControllerManager controllerManager;

	ControllerType currentType;

	public override string ToString()
	{
		// Unity objects test as false when missing, so an absent image or sprite shows as an empty
		// name.
		string iconName = icon ? icon.sprite ? icon.sprite.name : "" : "";
		string threedName = threeDIcon ? threeDIcon.sprite ? threeDIcon.sprite.name : "" : "";
		return base.ToString() + string.Format(" DoNotChangeSprite:{0} controllerButton:{1}  IconName:{2} threeDIcon.sprite:{3}", DoNotChangeSprite, actualControllerButton, iconName, threedName);
	}

    public ControllerButton actualControllerButton
	{
        get
        {
			return controllerButton;
		}
    }

    private void Awake()
	{
		controllerManager = ManagerUtility.GetManager<ControllerManager>();
		controllerManager.ToggleControllerButtonUiRegistration(this, true);
	}

	private void OnDestroy()
	{
		controllerManager.ToggleControllerButtonUiRegistration(this, false);
	}

	private void OnEnable()
	{
		if (controllerManager.controllerActive == false)
		{
			gameObject.SetActive(false);
		}

		if (DoNotChangeSprite == true)
		{
			return;
		}

		// First throws if the set for currentType or the mapping for this button is missing.
		Sprite sprite = controllerManager.controllerSets.First(s => s.controllerType == currentType).mappings.First(m => m.controllerButton == actualControllerButton).icon;

		switch (renderStateType)
		{
			case RenderStateType.UI:
				icon.sprite = sprite;
				// The hold overlay starts empty each time the element is enabled.
				holdIcon.fillAmount = 0;
				break;
			case RenderStateType.World:
				threeDIcon.sprite = sprite;
				break;
		}

	}

	public void ToggleIcon(bool toggle)
	{
		// Either renderer may be absent, so each one is checked before toggling.
		if (threeDIcon != null)
		{
			threeDIcon.gameObject.SetActive(toggle);
		}

		if (icon != null)
		{
			icon.gameObject.SetActive(toggle);
		}
	}

	public void FillHoldIcon(float amount)
    {
		// World icons have no hold overlay, so the fill amount is ignored for them.
		switch (renderStateType)
		{
			case RenderStateType.UI:
				holdIcon.fillAmount = amount;
				break;
		}
	}
}
