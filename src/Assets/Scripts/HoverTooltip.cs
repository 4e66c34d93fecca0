/*
 * Start and Update have empty bodies, so this component has no runtime effect.
 */
using UnityEngine;

public class HoverTooltip : MonoBehaviour
{
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }
}
