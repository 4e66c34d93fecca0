/*
 * Declares integer ids for input actions and categories, with each action constant carrying a
 * Rewired.Dev.ActionIdFieldInfo attribute that gives its category and friendly name.
 */
using System;
using UnityEngine;

namespace RewiredConsts {
	/// <summary>
	/// The ids do not follow the order of declaration. AltSelect is 10 although it is listed
	/// fourth, and VerticalScroll continues at 11. Look up an action by its constant name, not by
	/// its position, and give any new action an id that no other constant here already uses.
	/// </summary>
	public static class Action {
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "LeftStickHorizontal")]
		public const int LeftStickHorizontal = 0;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "LeftStickVertical")]
		public const int LeftStickVertical = 1;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "SelectButton")]
		public const int SelectButton = 2;
		/// <summary>
		/// AltSelect sits between SelectButton (2) and BackButton (3) in the listing, but its id is
		/// 10.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "AltSelect")]
		public const int AltSelect = 10;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BackButton")]
		public const int BackButton = 3;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "LeftShoulderButton")]
		public const int LeftShoulderButton = 4;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "RightShoulderButton")]
		public const int RightShoulderButton = 5;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "PauseButton")]
		public const int PauseButton = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "LeftTrigger")]
		public const int LeftTrigger = 7;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "RightTrigger")]
		public const int RightTrigger = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "TopFaceButton")]
		public const int TopFaceButton = 9;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "VerticalScroll")]
		public const int VerticalScroll = 11;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DPadUp")]
		public const int DPadUp = 12;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DPadDown")]
		public const int DPadDown = 13;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DPadLeft")]
		public const int DPadLeft = 14;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DPadRight")]
		public const int DPadRight = 15;
	}
	/// <summary>
	/// Holds only Default, and Default is 0. Every action above names "Default" as its
	/// categoryName.
	/// </summary>
	public static class Category {
		public const int Default = 0;
	}
}
