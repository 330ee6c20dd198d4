/*
 * Holds the parts of one HUD buff icon and its rise timing; setPieValue drives the sprite's fill,
 * and RemoveFromHud only sets mDead for other code to act on.
 */
using UnityEngine;

public class BuffIcon
{
    public UISprite mIcon;
    public UILabel mLabel;
    public GameObject mGO;
    public bool mDead;
    private float mfFillAmount = 1.0f;

    public const float kRiseSpeed       = 28.0f;
    public const float kDisplaySpacing  = 50.0f;
    public const float kStartXOffset    = 0.0f;
    public const float kStartYOffset    = 210.0f;
    public const float kRiseScale       = 1.0f;
    public const float kStartScale      = 2.0f;
    public const float kListScale       = 0.8f;

    public const float kRiseTime       = 2.0f;
    /// <summary>
    /// Each icon starts with kRiseTime (2.0) and can change it on its own.
    /// </summary>
    public float mRiseDuration = kRiseTime;

    public void setPieValue(float val) {
        mfFillAmount = val;
        mIcon.fillAmount = mfFillAmount;
    }

    public void RemoveFromHud()
    {
        mDead = true;
    }
}
