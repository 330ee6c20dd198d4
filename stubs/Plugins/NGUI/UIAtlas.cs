// Stand-in for the NGUI plug-in: UIAtlas, the sprite sheet behind UISprites (its material is kept, nothing is drawn).
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    protected Material mMaterial;

    /// <summary>
    /// The atlas material. The art is not in this project, so an atlas without one gets a blank
    /// placeholder material named after it.
    /// </summary>
    public Material spriteMaterial
    {
        get
        {
            if (mMaterial == null)
            {
                mMaterial = new Material((Shader)null);
                mMaterial.name = name;
            }
            return mMaterial;
        }
        set { mMaterial = value; }
    }
}
