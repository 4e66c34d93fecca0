/*
 * A GenericUIButton subclass that adds no behaviour of its own.
 */
using UnityEngine;

namespace ZenneTix
{
    public class MapPlaneImageLogic : GenericUIButton
    {
        
    }
}
