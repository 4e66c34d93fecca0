namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The current type of the pointer event.
    /// </summary>
    public enum PointerEventType
    {
        /// <summary>
        /// A mouse is controlling the pointer.
        /// </summary>
        Mouse,
        /// <summary>
        /// A touch is controlling the pointer.
        /// </summary>
        Touch
    }
}
