/*
 * Runs the scroll room: each owned encyclopedia scroll becomes a tablet that orbits a shared root
 * until the player enters the trigger. On entry the tablets fly in random order into a grid, and
 * on exit they fly back. Start creates one Gimbal per owned thumbnail, Update steps them all, and
 * the trigger handlers only set each Gimbal's target view and delays. While the player is inside,
 * an open button cross-fades through the tablet thumbnails. Clicking it opens the scroll viewer
 * through a chain of fade-out and fade-in callbacks, and named events can also open or close the
 * viewer directly.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Sun Chamber Manager, manages the UI values.
/// </summary>
public class SunChamberManager : MonoBehaviour, IEventListener 
{
	/// <summary>
	/// Gimbal, holds information on the encyclopedia ui button set.
	/// </summary>
	private class Gimbal
	{
		/// <summary>
		/// Rotator spins around its own Y axis. Proxy is its child at kRadius, so the tablet orbits
		/// when it is parented there. GridProxy is the tablet's fixed slot in the grid.
		/// </summary>
		public GameObject mRotatorGO;
		public GameObject mTablet;
		public GameObject mProxy;
		public GameObject mGridProxy;
		public UISprite mThumbnail;
		public ParticleSystem mParticles;

		public Vector3 mRotation;
		public Vector3 mVelocity;
		public Vector3 mZeroRotation;
		public bool mGridView;
		public float mDelay;
		public float mThumbDelay;
		/// <summary>
		/// Starts at 0, so a tablet does not move until its delay first runs out and sets the
		/// speed.
		/// </summary>
		private float mSpeed;

		/// <summary>
		/// Update this instance and calculates the new ui position and rotations.
		/// </summary>
		public void Update()
		{
			mRotatorGO.transform.Rotate(new Vector3(0.0f, mVelocity.y, 0.0f) * Time.deltaTime * 1.5f);
			
			// The proxy's world rotation is reset every frame, so the tablet orbits with the
			// rotator without turning with it.
			mProxy.transform.eulerAngles = Vector3.zero;
			
			// Once the delay has run out, this block runs every frame: it is set to -1 and then
			// decremented further. It keeps reapplying the parent that matches mGridView, keeping
			// the world position so the tablet can then glide.
			if (mDelay <= 0.0f)
			{
				if (mGridView)
				{
					mSpeed = 4.0f;
					mTablet.transform.SetParent(mGridProxy.transform, true);
				}
				else
				{
					mSpeed = 2.0f;
					mTablet.transform.SetParent(mProxy.transform, true);
				}

				mDelay = -1.0f;
			}

			mDelay -= Time.deltaTime;

			if (mThumbDelay <= 0.0f)
			{
				if (mGridView)
				{
					// An exponential ease of alpha toward 0.8, or toward 0 when leaving the grid.
					// At 60 fps each frame closes about 8% of the remaining gap.
					mThumbnail.alpha += (0.8f-mThumbnail.alpha) * 5.0f * Time.deltaTime;
					mParticles.Play();
				}
				else
				{
					mThumbnail.alpha += (0.0f-mThumbnail.alpha) * 5.0f * Time.deltaTime;
					mParticles.Stop();
				}

				mThumbDelay = -1.0f;
			}

			mThumbDelay -= Time.deltaTime;
			
			// Eases the tablet toward its new parent's origin. At speed 4 and 60 fps each frame
			// covers about 6.7% of the remaining distance; the orbit return at speed 2 is half as
			// fast.
			mTablet.transform.localPosition += (Vector3.zero-mTablet.transform.localPosition) * (mSpeed) * Time.deltaTime;
		}
	}

	public Teleporter ReturnTeleport;
	private const string kEventOpenScroll = "event_sunchamber_open_scroll";
	private const string kEventCloseScroll = "event_sunchamber_close_scroll";
	/// <summary>
	/// True only while a PlayerCharacter-layer collider is inside the trigger. It gates the open
	/// button's fade-in and clicks.
	/// </summary>
	private bool mCanShowScrolls = false;
	private float mOpenScrollsDelay = 0.0f;
	private Collider mOpenButton;
	private UISprite[] mOpenButtonThumbnails;
	private ParticleSystem mOpenButtonParticles;
	private bool mThumbnailFlip = false;
	private int mThumbnailIndex = 0;
	/// <summary>
	/// Set while the open transition is running, so a second click cannot start another one.
	/// </summary>
	private bool mFadingOut = false;
	private float mThumbnailTimer = 0.0f;

	// Constants
	private const float kRadius = 20.0f;
	/// <summary>
	/// Twice kRadius, so each grid row spans x from -20 to +20.
	/// </summary>
	private const float kGridWidth = 40.0f;
	private const float kGridHeightSpacing = 7.0f;
	private const int kRowMax = 7;
	private const float kMaxRotationSpeed = 25.0f;
	private const float kMinRotationSpeed = 12.0f;
	private const float kOrbitAngleDeviation = 15.0f;
	private const float kThumbnailRotationTime = 2.75f;
	private const float kThumbnailRotationSpeed = 2.0f;

	private List<Gimbal> mGimbals = new List<Gimbal>();

	/// <summary>
	/// Start this instance, this function sets up all the UI elements.
	/// </summary>
	private void Start()
	{
		GameObject tablet = Utils.findChildRecurse(this.gameObject, "TabletTemplate");
		GameObject grid = Utils.findChildRecurse(this.gameObject, "GridRoot");
		GameObject obs = Utils.findChildRecurse(this.gameObject, "OpenScroll");
		mOpenButton = obs.GetComponent<Collider>();
		mOpenButtonThumbnails = new UISprite[2];
		mOpenButtonThumbnails[0] = Utils.findChildRecurse(obs, "thumb1").GetComponent<UISprite>();
		mOpenButtonThumbnails[1] = Utils.findChildRecurse(obs, "thumb2").GetComponent<UISprite>();
		mOpenButtonParticles = Utils.findChildRecurse(obs, "fx").GetComponent<ParticleSystem>();
		mOpenButtonParticles.Stop();
		List<string> thumbnails = new List<string>();
		List<EncyclopediaData.ScrollData> scrollData = EncyclopediaData.ScrollsData;
		for (int i = 0; i < scrollData.Count; i++)
		{
			bool owned = PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(scrollData[i].Page);
			if (owned)
				thumbnails.Add(scrollData[i].Thumbnail);
		}
		int count = thumbnails.Count;
		for (int i = 0; i < count; i++)
		{
			Gimbal g = new Gimbal();
			g.mRotatorGO = new GameObject("Rotator");
			g.mRotatorGO.transform.SetParent(Utils.findChildRecurse(this.gameObject, "OrbitRoot").transform, false);
			GameObject proxy = new GameObject("GridProxy");
			proxy.transform.SetParent(grid.transform, false);
			// Grid slot, traced for 10 tablets. Row 0 has 7 slots, so i=0 gets x = -20 + 0.5*40/7
			// ≈ -17.1 and y = (0 - 1/4)*7 = -1.75, placed at +1.75. Row 1 holds the last 3, so i=8
			// (col 1) gets x = -20 + 1.5*40/3 = 0 and is placed at -5.25.
			int col = i%kRowMax;
			int row = Mathf.FloorToInt(i/kRowMax);
			float x = -kRadius + (col+0.5f) * (kGridWidth / Mathf.Min(count-kRowMax*row, kRowMax));
			float y = ((row-Mathf.FloorToInt(count/kRowMax)/4.0f) * kGridHeightSpacing);
			proxy.transform.localPosition = new Vector3(x, -y, 0.0f);
			g.mGridProxy = proxy;
			g.mProxy = new GameObject("RotatorProxy");
			g.mProxy.transform.SetParent(g.mRotatorGO.transform);
			g.mProxy.transform.localPosition = new Vector3(kRadius, 0.0f, 0.0f);
			// Each tablet is an instance of the template, starting on the orbit proxy.
			g.mTablet = GameObject.Instantiate(tablet) as GameObject;
			g.mTablet.transform.SetParent(g.mProxy.transform, false);
			g.mThumbnail = Utils.findChildRecurse(g.mTablet, "thumb").GetComponent<UISprite>();
			g.mParticles = Utils.findChildRecurse(g.mTablet, "fx").GetComponent<ParticleSystem>();
			g.mThumbnail.spriteName = thumbnails[i];
			// Speed falls between 12 and 25 degrees per second, with a random direction.
			float rotationSpeed = Mathf.Max(kMinRotationSpeed, Random.value * kMaxRotationSpeed);
			rotationSpeed *= Mathf.Sign(Random.value - 0.5f);
			g.mVelocity = new Vector3(0.0f, rotationSpeed, 0.0f);
			g.mZeroRotation = new Vector3(Random.value * 360f - 180.0f, Random.value * 360f - 180.0f, Random.value * 360f - 180.0f);
			// The orbit plane tilts at most 15 degrees on X and Z, and the start angle is anywhere
			// around Y.
			g.mRotatorGO.transform.localEulerAngles = new Vector3(Random.value * kOrbitAngleDeviation * 2.0f - kOrbitAngleDeviation, Random.value * 360f - 180.0f, Random.value * kOrbitAngleDeviation * 2.0f - kOrbitAngleDeviation);
			mGimbals.Add(g);
		}
		EventManager.GetInstance().AddListener(kEventOpenScroll, this);
		EventManager.GetInstance().AddListener(kEventCloseScroll, this);
	}

	/// <summary>
	/// Called when a Event is triggered, this can be a scroll closing or opening.
	/// </summary>
	/// <param name='eventString'>String flag (kEventOpenScroll or kEventCloseScroll)</param>
	/// <param name='userData'>Userdata (n/a)</param>
	public void OnEvent(string eventString, string userData) 
	{
		if (eventString == kEventOpenScroll)
		{
			UIManager.GetInstance().GetScrollViewerWindow().MakeTabletViewer();
			// A viewer opened by event gets TeleportCloseScroll as its close callback, so closing
			// it sends the local player through ReturnTeleport.
			UIManager.GetInstance().ShowScrollViewerWindow(TeleportCloseScroll);
			UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
		}
		else if (eventString == kEventCloseScroll)
		{
			UIManager.GetInstance().GetScrollViewerWindow().CloseAllSubWindows();
			UIManager.GetInstance().CloseWindow();
			GameManager.GetInstance().GetGameInput().Show();
			UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
		}
	}

	/// <summary>
	/// Teleports and then closes the scroll view.
	/// </summary>
	void TeleportCloseScroll()
	{
		ReturnTeleport.TeleportFromScript(PlayerManager.GetInstance().GetLocalPlayerBase());
	}

	/// <summary>
	/// Update this instance and updates and all the Gimbals.
	/// </summary>
	private void Update()
	{
		foreach (Gimbal g in mGimbals)
		{
			g.Update();
		}

		if (mCanShowScrolls)
		{
			// Cross-fade: mThumbnailFlip picks which of the two sprites fades in. The other fades
			// out at three quarters of that rate.
			mOpenButtonThumbnails[mThumbnailFlip?1:0].alpha += (1.0f-mOpenButtonThumbnails[mThumbnailFlip?1:0].alpha) * 2.0f * Time.deltaTime;
			mOpenButtonThumbnails[mThumbnailFlip?0:1].alpha += (0.0f-mOpenButtonThumbnails[mThumbnailFlip?0:1].alpha) * 2.0f * 0.75f * Time.deltaTime;
			
			// A click counts only with one window on the stack and no fade in progress, and only
			// when a ray from the main camera hits the button's collider within 100 units.
			if (Input.GetMouseButtonDown(0) && UIManager.GetInstance().GetWindowStackCount() == 1 && !mFadingOut)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if (mOpenButton.Raycast(ray, out hit, 100f)) 
				{
					OpenScrollViewer();
				}
			}
		}
		else
		{
			mOpenButtonThumbnails[0].alpha += (0.0f-mOpenButtonThumbnails[0].alpha) * 2.0f * Time.deltaTime;
			mOpenButtonThumbnails[1].alpha += (0.0f-mOpenButtonThumbnails[1].alpha) * 2.0f * Time.deltaTime;
		}

		// Every 2.75 seconds the flip toggles and the newly visible sprite takes the next tablet's
		// thumbnail. The index wraps to 0, and the sprite is not set when there are no tablets.
		if (mThumbnailTimer <= 0.0f)
		{
			mThumbnailFlip = !mThumbnailFlip;
			mThumbnailIndex++;
			if (mThumbnailIndex >= mGimbals.Count)
			{
				mThumbnailIndex = 0;
			}
			if (mGimbals.Count != 0)
			{
				mOpenButtonThumbnails[mThumbnailFlip?1:0].spriteName = mGimbals[mThumbnailIndex].mThumbnail.spriteName;
			}
			mThumbnailTimer = kThumbnailRotationTime;
		}

		mThumbnailTimer -= Time.deltaTime;
	}

	private void FadeWindowOut()
	{
		UIManager.GetInstance().GetHUDWindow().ScreenFadeOut(1.0f, Color.black, Color.black, CloseScrollViewer);
	}

	/// <summary>
	/// Runs when the fade-out from OpenScrollViewer finishes. With no local player it only fades
	/// back in and re-enables input. Otherwise it shows the viewer, with FadeWindowOut as the close
	/// callback.
	/// </summary>
	private void FadeWindowIn(object userData)
	{
		PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (player == null)
		{
			UIManager.GetInstance().GetHUDWindow().ScreenFadeIn(1.0f, Color.black, Color.black, null);
			GameManager.GetInstance().GetGameInput().EnableInput(true);
			mFadingOut = false;
		}
		else
		{
			UIManager.GetInstance().GetHUDWindow().ScreenFadeIn(1.0f, Color.black, Color.black, null);
			UIManager.GetInstance().GetScrollViewerWindow().MakeTabletViewer();
			UIManager.GetInstance().ShowScrollViewerWindow(FadeWindowOut);
			UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
			mFadingOut = false;
		}
	}

	/// <summary>
	/// The last step of closing: the windows are shut while the screen is black, and then the
	/// screen fades back in.
	/// </summary>
	private void CloseScrollViewer(object userData)
	{
		UIManager.GetInstance().GetScrollViewerWindow().CloseAllSubWindows();
		UIManager.GetInstance().CloseWindow();
		GameManager.GetInstance().GetGameInput().Show();
		UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
		UIManager.GetInstance().GetHUDWindow().ScreenFadeIn(1.0f, Color.black, Color.black, null);
	}

	private void OpenScrollViewer()
	{
		GameManager.GetInstance().GetGameInput().EnableInput(false);
		// Input is turned off first. FadeWindowIn continues the sequence once the screen is black.
		UIManager.GetInstance().GetHUDWindow().ScreenFadeOut(1.0f, Color.black, Color.black, FadeWindowIn);
		mFadingOut = true;
	}

	/// <summary>
	/// Raises the trigger enter event, if the player walks by it will bring up the scrolls.
	/// </summary>
	/// <param name='other'></param>
	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("PlayerCharacter"))
		{
			mCanShowScrolls = true;
			// A copy is taken so picks can be removed from it. Each round picks a random remaining
			// tablet and removes it, so every tablet gets its own delay: 0, 0.07, 0.14 and so on.
			// For example, the third pick waits 0.14 s to move and 1.17 s to show its thumbnail.
			List<Gimbal> availableGimbals = new List<Gimbal>(mGimbals);
			float delay = 0.0f;
			for (int i = 0; i < mGimbals.Count; i++)
			{
				int g = Mathf.RoundToInt(Random.value * (availableGimbals.Count-1));
				Gimbal gimb = availableGimbals[g];
				gimb.mGridView = true;
				gimb.mDelay = delay;
				gimb.mThumbDelay = delay*0.5f + 1.1f;
				availableGimbals.Remove(gimb);
				delay += 0.07f;
			}
		}

		// These two lines run for any collider that enters, not only the player. Setting the timer
		// to 0 makes the next Update swap the button thumbnail at once.
		mThumbnailTimer = 0;
		mOpenButtonParticles.Play();
	}

	/// <summary>
	/// Raises the trigger exit event, if the player walk out will hide the scrolls.
	/// </summary>
	/// <param name='other'></param>
	private void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("PlayerCharacter"))
		{
			mCanShowScrolls = false;
			// The same random stagger as on entry, but only the move delay is set, because the
			// thumbnail fade-out follows each tablet's existing mThumbDelay.
			List<Gimbal> availableGimbals = new List<Gimbal>(mGimbals);
			float delay = 0.0f;
			for (int i = 0; i < mGimbals.Count; i++)
			{
				int g = Mathf.RoundToInt(Random.value * (availableGimbals.Count-1));
				Gimbal gimb = availableGimbals[g];
				gimb.mGridView = false;
				gimb.mDelay = delay;
				availableGimbals.Remove(gimb);
				delay += 0.07f;
			}
		}

		mOpenButtonParticles.Stop();
	}
}
