// Stand-in for the NGUI plug-in: UILabel, a text widget (the text is kept, not drawn).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        Shadow,
        Outline,
        Outline8,
    }

    protected string mText = "";
    protected Effect mEffectStyle = Effect.None;

    /// <summary>
    /// The label's text; null is kept as an empty string, as NGUI does.
    /// </summary>
    public string text
    {
        get { return mText; }
        set { mText = (value == null) ? "" : value; }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set { mEffectStyle = value; }
    }
}
