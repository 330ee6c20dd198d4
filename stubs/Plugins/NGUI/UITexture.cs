// Stand-in for the NGUI plug-in: UITexture, a widget showing a whole texture (the texture is kept, nothing is drawn).
using UnityEngine;

public class UITexture : UIWidget
{
    protected Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }
}
