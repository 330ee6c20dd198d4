// Stand-in for the NGUI plug-in: UISprite, a widget showing one sprite of an atlas (the name is kept, nothing is drawn).
using UnityEngine;

public class UISprite : UIWidget
{
    protected string mSpriteName = "";
    protected float mFillAmount = 1f;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    /// <summary>
    /// How much of a filled sprite shows, from 0 to 1.
    /// </summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}
