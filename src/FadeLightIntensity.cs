/*
 * Fades the first Light on the object or its children from its starting intensity down to zero
 * over FadeDuration seconds, then disables it.
 */
using UnityEngine;

public class FadeLightIntensity : MonoBehaviour {

    private Light mLight;
    public float FadeDuration = 1f;
    private float mfStartIntensity = 1f;
    private float mfTime;

    // Use this for initialization
    void Start()
    {
        mLight = GetComponentInChildren<Light>();
        // The duration is at least 1 second, so 0.5 becomes 1.
        FadeDuration = Mathf.Max(FadeDuration, 1f);
        mfStartIntensity = mLight.intensity;
    }

    // Update is called once per frame
    void Update()
    {
        
        if (mLight != null)
        {
            mfTime += Time.deltaTime;

            // With a duration of 2, at 0.5 seconds the fraction is 0.75, giving 75% of the start
            // intensity.
            float fraction = 1f - (mfTime / FadeDuration);
            fraction = Mathf.Clamp(fraction, 0f, 1f);

            mLight.intensity = Mathf.Lerp(0f, mfStartIntensity, fraction);

            if (fraction <= 0f)
            {
                mLight.enabled = false;
                mLight = null;
            }
        }

    }
}
