/*
 * Shows or hides its own GameObject; show also stores the duration in both timer fields.
 */
using UnityEngine;

public class SelectCursor : MonoBehaviour
{
	float mfDuration;
	float mfTime;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	
	public void show(float duration)
	{
		mfDuration = duration;
		mfTime = duration;

		transform.gameObject.SetActive(true);
	}
	
	public void hide()
	{
		transform.gameObject.SetActive(false);
	}
}
