/*
 * Spawns one copy of plingPrefab at offsets under rootGO, or under this object, and keeps it
 * turned toward the main camera. It shows or hides that copy when showEvent or hideEvent arrives
 * from EventManager. Without a prefab, nothing is spawned or registered.
 */
using UnityEngine;

public class PlingController: MonoBehaviour, IEventListener {
	
	public GameObject plingPrefab;
	public GameObject rootGO;
	public Vector3 offsets;
	public string showEvent;
	public string hideEvent;

	public bool startEnabled;

	private bool mStatus;
	
	private GameObject mPlingGO;
	
	// Use this for initialization
	public void Start () {
		if (plingPrefab != null)
		{
			mPlingGO = GameObject.Instantiate(plingPrefab) as GameObject;
			
			Transform t = this.gameObject.transform;
			
			if (rootGO != null) {
				t = rootGO.transform;
			}
			
        	mPlingGO.transform.parent = t;
			mPlingGO.transform.localPosition = offsets;

      mStatus = startEnabled;
      Toggle(mStatus);

      // A null event name skips registration, yet OnDestroy still removes both names.
      if (showEvent != null) {
        EventManager.GetInstance().AddListener(showEvent, this);
      }

      if (hideEvent != null) {
        EventManager.GetInstance().AddListener(hideEvent, this);
      }
    }
  }
	
	// Update is called once per frame
	public void Update () {
		if (mPlingGO != null && Camera.main != null) { 
			mPlingGO.transform.LookAt(Camera.main.transform);
		}
	}
	
	/// <summary>
	/// Does nothing, and leaves mStatus unchanged, when no instance was spawned.
	/// </summary>
	public void Toggle(bool toggle) {
		if (mPlingGO != null) {
			mStatus = toggle;
			mPlingGO.SetActive(toggle);
		}
	}	
	
	public void Destroy() {
		if (mPlingGO != null) {
			NGUITools.Destroy(mPlingGO);
		}
	}

	void OnDestroy() {
		EventManager.GetInstance().RemoveListener(showEvent, this);
		EventManager.GetInstance().RemoveListener(hideEvent, this);
	}

  public void OnEvent(string eventString, string userData)
  {
    // If both events share one name, show wins.
    if (eventString == showEvent) {
      mPlingGO.SetActive(true);
    } else if (eventString == hideEvent) {
      mPlingGO.SetActive(false);
    }
  }
}
