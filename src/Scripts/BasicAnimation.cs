/*
 * Cycles a UI Image through a sprite list, moving to the next sprite each time accumulated frame
 * time passes the switch interval.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BasicAnimation : MonoBehaviour
{
    public List<Sprite> frames;
    public float timeToSwitchFrame;
    public Image imageToSwtich;

    public bool loop = true;
    
    private float frameTimer;
    private int currentFrame;
    
    private void Update()
    {
        frameTimer += Time.deltaTime;

        if (frameTimer > timeToSwitchFrame)
        {
            // The post-incremented index wraps with modulo, so three sprites show as 0,1,2,0. With
            // loop off, the component disables itself right after the last sprite is shown.
            var frame = frames[currentFrame++ % frames.Count];
            imageToSwtich.sprite = frame;
            
            frameTimer = 0;

            if (!loop && currentFrame == frames.Count)
            {
                enabled = false;
            }
        }
    }
}
