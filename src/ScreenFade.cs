/*
 * Fades a screen-covering sprite between transparent and opaque, optionally shifting its colour,
 * and reports the end of each fade through a one-shot callback. FadeIn and FadeOut set the start
 * and end values. Update advances them using unscaled time, so fades still run when the game's
 * time scale is zero.
 */
using UnityEngine;

public class ScreenFade : MonoBehaviour {

   

    /// <summary>
    /// Alpha applied in Start, before any fade is requested.
    /// </summary>
    public float StartAlpha = 1.0f;

    public UISprite mSprite;
    private float mfStartAlpha;
    private float mfEndAlpha;
    private float mfTimer;
    private float mfDuration;
    private Color mStartColor;
    private Color mEndColor;

    public delegate void OnScreenFadeInCompleted(object userData);
    public delegate void OnScreenFadeOutCompleted(object userData);

    private OnScreenFadeInCompleted mFadeInCallback;
    private OnScreenFadeOutCompleted mFadeOutCallback;
    private object mFadeInUserData;
    private object mFadeOutUserData;

    private void Start()
    {
        mSprite.alpha = StartAlpha;
    }

	// Update is called once per frame
	void Update () {
	
        // A duration of zero or less means no fade is running, so a call with zero duration leaves
        // the sprite at its start alpha and never fires the callback.
        if (mfDuration > 0)
        {
            mfTimer += Time.unscaledDeltaTime;
            // Clamping makes the last step land exactly on the end values; e.g. 0.5 seconds into a
            // 2 second fade gives 0.25, so a fade in shows alpha 0.75.
            mfTimer = Mathf.Min(mfDuration, mfTimer);
            float fOut = mfTimer / mfDuration;

            mSprite.color = Color.Lerp(mStartColor, mEndColor, fOut);
            mSprite.alpha = Mathf.Lerp(mfStartAlpha, mfEndAlpha, fOut);
            if (mfTimer >= mfDuration)
            {
                mfDuration = 0;
                mSprite.alpha = mfEndAlpha;

                // The direction picks which callback fires: falling alpha is a fade in, and rising
                // alpha is a fade out. Each callback is cleared after one call.
                if (mFadeInCallback != null && mfEndAlpha < mfStartAlpha)
                {
                    mFadeInCallback(mFadeInUserData);
                    mFadeInCallback = null;
                }

                if (mFadeOutCallback != null && mfEndAlpha >= mfStartAlpha)
                {
                    mFadeOutCallback(mFadeOutUserData);
                    mFadeOutCallback = null;
                }
            }
        }
	}

    public void FadeIn(float duration, Color startColor, Color endColor, OnScreenFadeInCompleted callback, object userData)
    {
        mfDuration = duration;
        mStartColor = startColor;
        mEndColor = endColor;
        mfTimer = 0;
        mfStartAlpha = 1.0f;
        mfEndAlpha = 0.0f;
        mSprite.alpha = mfStartAlpha;
        mFadeInCallback = callback;
        mFadeInUserData = userData;

        mSprite.color = startColor;

        // Buttons are toggled when the fade starts, not when it ends.
        ButtonScript.ToggleButtons(true);
    }

    public void FadeOut(float duration, Color startColor, Color endColor, OnScreenFadeOutCompleted callback, object userData)
    {
        mfDuration = duration;
        mStartColor = startColor;
        mEndColor = endColor;
        mfTimer = 0;
        mfStartAlpha = 0.0f;
        mfEndAlpha = 1.0f;
        mSprite.alpha = mfStartAlpha;
        mFadeOutCallback = callback;
        mFadeOutUserData = userData;
        mSprite.color = startColor;

        ButtonScript.ToggleButtons(false);
    }
}
