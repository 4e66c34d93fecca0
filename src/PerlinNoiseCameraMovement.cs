using UnityEngine;

public class PerlinNoiseCameraMovement : MonoBehaviour
{
    [Range(0, 100)]
    public float amplitude = 1;
    [Range(1e-5f, 1f - 1e-5f)]
    public float frequency = .98f;
    [Range(1, 4)]
    public int octaves = 2;
    [Range(1e-5f, 5f)]
    public float persistance = .2f;
    [Range(1e-5f, 100f)]
    public float lacunarity = 20;
    [Range(1e-5f, 1f - 1e-5f)]
    public float burstFrequency = .5f;
    [Range(0, 5)]
    public int burstContrast = 2;

    Vector3 startingPosition;

    private void Awake()
    {
        // Captured once, so the shake is always applied around this spot; Update overwrites
        // localPosition every frame, and other moves to this transform are undone.
        startingPosition = this.transform.localPosition;
    }

    private void Update()
    {
        var offset = this.Shake2D(this.amplitude, this.frequency, this.octaves, this.persistance, this.lacunarity, this.burstFrequency, this.burstContrast, Time.time);
        this.transform.localPosition = startingPosition + new Vector3(offset.x, offset.y, 0);
    }

    private Vector2 Shake2D(float amplitude, float frequency, int octaves, float persistance, float lacunarity, float burstFrequency, int burstContrast, float time)
    {
        var offsetX = 0f;
        var offsetY = 0f;

        var currentAmplitude = 1f;
        var currentFrequency = frequency;

        // The first octave adds 1 here, so with octaves at least 1 the final division never
        // divides by zero.
        var resultMax = 0f;
        // The range keeps 1 - burstFrequency above zero; at .5, t runs at twice real time.
        var t = time / (1 - burstFrequency);
        // With burstContrast 0, Pow returns 1, so the burst never scales the offset.
        var burst = Mathf.PerlinNoise(t, t);
        //in order to saturate the mid-tones of the perlin noise a little more
        burst = Mathf.Pow(burst, burstContrast);

        for (int i = 0; i < octaves; i++)
        {
            //tweak the noise sample's position, so that it is
            //within the perlin noise's "valid" sampling range,
            //sample the noise twice (along irrelevant axes) to produce both X and Y offsets
            var sample = time / (1 - currentFrequency) / 10;
            // With the default frequency .98, sample is time / .02 / 10, so five times real time.
            var perlinX = Mathf.PerlinNoise(sample, 0.5f);
            var perlinY = Mathf.PerlinNoise(0.5f, sample);

            
            //perlin noise normally outputs values in the range [0, 1],
            //so nudge it slightly and remap it to roughly [-1, 1]
            perlinX = (perlinX + .0352f) * 2f - 1f;
            perlinY = (perlinY + .0345f) * 2f - 1f;

            offsetX += perlinX * currentAmplitude;
            offsetY += perlinY * currentAmplitude;

            //keep track of the largest achievable
            //output so that we can normalize afterwards
            resultMax += currentAmplitude;

            //adjust amplitude and frequency according
            //to the given persistance and lacunarity
            currentAmplitude *= persistance;
            // With the defaults the second octave's frequency is 19.6, so 1 - currentFrequency
            // goes negative and that octave samples along decreasing coordinates.
            currentFrequency *= lacunarity;
        }

        //apply the burst effect
        offsetX *= burst;
        offsetY *= burst;

        //normalize the result
        offsetX /= resultMax;
        offsetY /= resultMax;

        offsetX *= amplitude;
        offsetY *= amplitude;

        return new Vector2(offsetX, offsetY);
    }
}
