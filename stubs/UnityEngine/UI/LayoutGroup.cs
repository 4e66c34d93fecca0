// Stand-in for the Unity engine's UI (UnityEngine.UI): LayoutGroup, GridLayoutGroup (settings kept; no layout is computed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Constraint constraint;
        public int constraintCount = 2;
    }
}
