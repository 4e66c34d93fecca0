using UnityEngine;

/// <summary>
/// The type Culture.
/// </summary>
[System.Serializable]
public struct Culture
{
	/// <summary>
	/// Name of language (en, es etc).
	/// </summary>
	public string Name;

	/// <summary>
	/// Name of language to display in UI (English, Spanish etc).
	/// </summary>
	public string DisplayName;
}
