/*
 * Keeps a slider-based health bar pinned over a tracked transform and drives its fill and
 * visibility. Start caches the UISlider, and once setTrackedTransform supplies a target and
 * offset, each Update projects the target's local position plus that offset through the main
 * camera and moves this object to that screen point.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	UISlider sliderUI;
	Transform trackTransform = null;
	Vector3 offset;

	// Use this for initialization
	void Start ()
	{
		sliderUI = transform.GetComponent<UISlider>();
	}
	
	void Update ()
	{
		if( trackTransform != null )
		{
			Vector3 pos = trackTransform.localPosition + offset;
			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
			Utils.setScreenPos( transform, screenPos );
		}
	}

	public void setTrackedTransform( Transform xform, float dx, float dy, float dz )
	{
		trackTransform = xform;
		// Until this is first called, Update leaves the bar where it is.
		offset.Set( dx, dy, dz );
	}

	public void setValue( float val )
	{
		if( sliderUI != null )
		{
			sliderUI.value = val;
		}
	}

	public void hide()
	{
		if( sliderUI != null )
		{
			sliderUI.gameObject.SetActive(false);
		}
	}

	public void show()
	{
		if( sliderUI != null )
		{
			sliderUI.gameObject.SetActive(true);
		}
	}

	public void setVisible( bool bVisible )
	{
		if( bVisible )
		{
			show();
		}
		else
		{
			hide();
		}
	}
}
