/*
 * Scrolls a texture's offset on each listed material at fixed U and V rates, optionally ignoring
 * time scale. A copy of the original list lets ReattachMaterialsToAnimation find the renderers'
 * instanced copies and animate those instead.
 */
using UnityEngine;

public class UVAnimation : MonoBehaviour 
{
	public string TextureName = "_MainTex";
	public Material[] mMaterials;
	public float mfUScrollRate;
	public float mfVScrollRate;
	public bool IgnorePause =  false;
	
	private Material[] mSourceMaterials;
	private float mfUOffset;
	private float mfVOffset;
		
	void Awake()
	{
		mSourceMaterials = new Material[mMaterials.Length];
		// The copy keeps the original materials even after mMaterials entries are replaced by
		// their instances.
		mMaterials.CopyTo(mSourceMaterials, 0);
	}
	
	void Update()
	{
		float DeltaTime;
		
		if (IgnorePause)
		{
			DeltaTime = Time.unscaledDeltaTime;
		}
		else
		{
			DeltaTime = Time.deltaTime;
		}
		
		mfUOffset += (mfUScrollRate * DeltaTime);
		mfVOffset += (mfVScrollRate * DeltaTime);
		
		// A shift of a whole unit leaves a repeating texture unchanged, so the offset wraps; at
		// rate 0.5 an offset of 1.02 becomes 0.02, keeping the float small.
		if (mfUOffset > 1.0f)
		{
			mfUOffset -= 1.0f;
		}	
		else if (mfUOffset < -1.0f)
		{
			mfUOffset += 1.0f;
		}
		
		if (mfVOffset > 1.0f)
		{
			mfVOffset -= 1.0f;
		}
		else if (mfVOffset < -1.0f)
		{
			mfVOffset += 1.0f;
		}
		
		Vector2 Offset = Vector2.zero;
		Offset.Set(mfUOffset, mfVOffset);
		foreach (Material mat in mMaterials)
		{
			mat.SetTextureOffset(TextureName, Offset);
		}
	}
	
	public void ReattachMaterialsToAnimation()
	{
		for (int i = 0; i < mSourceMaterials.Length; ++i)
		{
			// Renderer.materials hands out per-renderer copies whose names carry the " (Instance)"
			// suffix; every child renderer is searched, and the last match found replaces the
			// entry.
			string findName = mSourceMaterials[i].name + " (Instance)";
			
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer render in renderers)
			{
				Material[] mats = render.materials;
				for (int iMaterial = 0; iMaterial < mats.Length; ++iMaterial)
				{
					if (mats[iMaterial].name == findName)
					{
						mMaterials[i] = mats[iMaterial];
					}
				}
			}
		}
	}
}
