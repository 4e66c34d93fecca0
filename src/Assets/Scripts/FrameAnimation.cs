/*
 * Cycles a list of textures through a MeshRenderer's _BaseMap, moving to the next one every
 * frameChangeTime seconds and wrapping back to the first.
 */
using System.Collections.Generic;
using UnityEngine;

public class FrameAnimation : MonoBehaviour
{
    public List<Texture> frames;
    public MeshRenderer mesh;
    public float frameChangeTime;

    private float frameChangeTimer;
    private int currentFrame;

    private void Awake()
    {
        // Gives this renderer a new Material built from its current one, so texture changes apply
        // to this renderer alone.
        Material m = new Material(mesh.material);
        mesh.material = m;
    }

    private void Update()
    {
        frameChangeTimer += Time.deltaTime;
        if (frameChangeTimer > frameChangeTime)
        {
            // The timer goes back to 0 rather than subtracting the interval, so any overshoot is
            // dropped.
            frameChangeTimer = 0;
            currentFrame += 1;
            if (currentFrame >= frames.Count) currentFrame = 0;
            
            mesh.material.SetTexture("_BaseMap", frames[currentFrame]);
        }
    }
}
