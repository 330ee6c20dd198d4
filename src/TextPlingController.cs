/*
 * Shows a floating text label on an object for a few seconds. The label is spawned once from a
 * prefab and kept facing the main camera. A static flag shared by all instances gates both showing
 * and updating.
 */
using UnityEngine;

public class TextPlingController : MonoBehaviour
{
	public GameObject plingPrefab;
	public GameObject rootGO;
	public Vector3 offsets;

	GameObject mLabelGO;
	UILabel mLabel;
	float mTimer = 0;
	GameObject mPlingGO;

	static bool mEnabled = false;

	public static void Enable(bool toggle)
	{
		mEnabled = toggle;
	}

	public void Start()
	{
		if (plingPrefab != null)
		{
			mPlingGO = GameObject.Instantiate(plingPrefab) as GameObject;
			Transform parentT = this.gameObject.transform;
			if (rootGO != null)
			{
				parentT = rootGO.transform;
			}
			mPlingGO.transform.parent = parentT;
			mPlingGO.transform.localPosition = offsets;

			// The label is searched for under the spawned pling, wherever it is parented.
			mLabelGO = Utils.findChildRecurse(mPlingGO, "Label");
			// Turns the label half a turn about Y inside the pling, which LookAt keeps aimed at
			// the camera.
			mLabelGO.transform.localEulerAngles = new Vector3(0, 180, 0);
			mLabel = mLabelGO.GetComponent<UILabel>();

			mPlingGO.SetActive(false);
		}
	}

	public void Update()
	{
		// While disabled, the timer is frozen, so a shown pling stays as it was.
		if (!mEnabled)
		{
			return;
		}
		if (mPlingGO != null && UnityEngine.Camera.main != null)
		{
			if (mTimer > 0)
			{
				mTimer -= Time.deltaTime;

				mPlingGO.transform.LookAt(UnityEngine.Camera.main.transform);

				// Fades during the last second, but by fixed steps per frame: 0.1 alpha and 0.1
				// units down. About ten frames clear it whatever the frame rate.
				if (mTimer < 1)
				{
					Vector3 localPos = mLabelGO.transform.localPosition;
					localPos.y -= 0.1f;
					mLabelGO.transform.localPosition = localPos;
					mLabel.alpha -= 0.1f;
				}
			}
			else
			{
				if (mPlingGO.activeSelf)
				{
					mPlingGO.SetActive(false);
				}
			}
		}
	}

	public void ShowText(string text)
	{
		if (!mEnabled)
		{
			return;
		}
		if (mPlingGO != null)
		{
			mTimer = 5.0f;
			mLabel.text = text;
			mLabel.alpha = 1.0f;
			mPlingGO.SetActive(true);
			mLabelGO.transform.localPosition = Vector3.zero;
		}
	}
}
