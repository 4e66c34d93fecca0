// Stand-in for the Unity engine (UnityEngine): Canvas.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// A plain field here; Unity exposes it as a property.
        /// </summary>
        public int sortingOrder;
    }
}
