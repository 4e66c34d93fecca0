using UnityEngine;

namespace KkUtilities
{
    /// <summary>
    /// The manager of the set preview state. The game only keeps a reference to it (GameTurnManager) and never enters
    /// that state, so it has no members of its own.
    /// </summary>
    public class SetPreviewManager : MonoBehaviour
    {
    }
}
