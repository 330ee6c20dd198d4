/*
 * Drives a five-tab encyclopedia interface: three portrait grids for characters, enemies and
 * friends that share the TabCharacters class, a scroll reader with narrated text, and a level art
 * gallery. Start finds the UI objects by name under the window root, clones the first character
 * tab's panels for enemies and friends, wires each button to a method on the matching tab object,
 * runs each tab's Init and then hides the window. Open shows the window and recomputes which
 * entries the player owns; Update places each tab horizontally from the scroll viewer and calls
 * every tab's Update, where alphas, positions and sizes ease toward targets each frame. Close
 * resets every tab, which unloads the textures they loaded, before hiding. OnEvent hides the
 * window when a toy is removed and shows it again on placement while it is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nested tab classes call GetInstance to reach mRootGO when reparenting a panel for fullscreen, so
/// the first instance created must be the one that runs Start.
/// </summary>
public class EncyclopediaWindow : MonoBehaviour, IEventListener
{
	/// <summary>
	/// The GameObject this component is on; Show and Hide toggle it, and Start moves it to a fixed
	/// local offset.
	/// </summary>
	private GameObject mUIRootGO;
	/// <summary>
	/// The "EncyclopediaWindow" child under "_CenterAnchor"; tab lookups search beneath it, and
	/// fullscreen art and portrait panels are reparented onto it so they draw outside their own
	/// tab.
	/// </summary>
	private GameObject mRootGO;
	/// <summary>
	/// Supplies each tab's horizontal position and the parchment width that Update uses to place
	/// and cull tabs.
	/// </summary>
	public ScrollViewerWindow mScrollViewer;

	// Array of Tabs
	private GameObject[] mTabs;

	// Currently Open Tab
	private Tab mCurrentTab;

	// Character/Enemy/Friend Tabs
	private TabCharacters mTabCharacters;
	private TabCharacters mTabEnemies;
	private TabCharacters mTabFriends;

	// Scroll Tab
	private TabScrolls mTabScrolls;

	// LevelArt Tab
	private TabLevelArt mTabLevelArt;

	// Flags
	private bool mIsShowing;

	/// <summary>
	/// Start uses the first three values as indexes shared with TabCharacters.Type, so Characters,
	/// Enemies and Friends must stay at 0, 1 and 2; kMax sizes mTabs.
	/// </summary>
	public enum Tab
	{
		Characters,
		Enemies,
		Friends,
		LevelArt,
		Scrolls,

		kMax
	}

	/// <summary>
	/// Pages through scrolls four at a time; choosing an owned one swaps the grid for a reader
	/// panel that shows the scroll's text one sentence at a time beside its voice-over clip, with
	/// drag-to-pan and pinch-to-zoom on the image.
	/// </summary>
	private class TabScrolls
	{
		/// <summary>
		/// Start looks up exactly this many buttons, named "Select1" to "Select4".
		/// </summary>
		public const int kNumScrollsPerPage = 4;
		/// <summary>
		/// Speeds are easing rates: each frame a value moves by (target - value) * speed *
		/// deltaTime, so at 60 fps a rate of 12 closes about a fifth of the remaining gap per
		/// frame.
		/// </summary>
		private const float kSelectFadeSpeed = 12.0f;
		private const float kTextScrollSpeed = 5.0f;
		/// <summary>
		/// A new sentence starts this far below the text origin and rises to it; the old one drifts
		/// to the out distance above the origin.
		/// </summary>
		private const float kTextScrollInDistance = 30.0f;
		private const float kTextScrollOutDistance = 20.0f;
		/// <summary>
		/// With fade-in slower than fade-out, the outgoing sentence has mostly cleared before the
		/// incoming one reaches full alpha.
		/// </summary>
		private const float kTextFadeInSpeed = 2.0f;
		private const float kTextFadeOutSpeed = 5.0f;

		// Scroll Data
		public List<EncyclopediaData.ScrollData> Data;

		// Select Panel
		public GameObject SelectPanel;
		public GameObject SelectPrevPage;
		public GameObject SelectNextPage;
		public UILabel SelectPageNum;
		public List<GameObject> SelectButtons = new List<GameObject>();
		public List<UISprite> SelectIcons = new List<UISprite>();
		public List<UISprite> SelectIconUnknowns = new List<UISprite>();
		/// <summary>
		/// True while the grid is shown; false while a scroll is open. SelectedCallback ignores
		/// clicks while it is false, and Update uses it to choose which panel fades in.
		/// </summary>
		private bool mSelecting = true;

		// Selected Scroll Panel
		public GameObject ScrollPanel;
		public UITexture ScrollImage;
		public AudioSource AudioVoiceOver;
		public UILabel ScrollText1;
		public UILabel ScrollText2;
		/// <summary>
		/// Captured once in Init from the image's starting layout; Reset restores the position and
		/// Update's pan clamp is centred on it.
		/// </summary>
		private Vector2 mScrollOriginalSize;
		private Vector2 mScrollOriginalPosition;
		private Vector3 mScrollTextOriginalPosition;

		// Indexes
		private int mSelectedIndex;
		/// <summary>
		/// Zero-based grid page; button slot k on page p shows Data[p * 4 + k].
		/// </summary>
		private int mSelectPage;

		// Texts
		private int mTextSentence;
		/// <summary>
		/// Sentence index of the next line to show, and which of the two labels receives it;
		/// alternating labels lets one fade in while the other fades out.
		/// </summary>
		private bool mTextFlip;

		/// <summary>
		/// (-1, -1) marks that no single-finger drag is in progress; Update sets it whenever the
		/// touch count is not exactly one.
		/// </summary>
		private Vector2 touchPrevPosition;

		/// <summary>
		/// Must run after ScrollImage, ScrollText1 and ScrollPanel are assigned. The reader panel
		/// starts fully transparent and only becomes visible through Update's fade.
		/// </summary>
		public void Init()
		{
			mScrollOriginalSize = new Vector2(ScrollImage.width, ScrollImage.height);
			mScrollOriginalPosition = new Vector2(ScrollImage.gameObject.transform.localPosition.x, ScrollImage.gameObject.transform.localPosition.y);
			mScrollTextOriginalPosition = ScrollText1.transform.localPosition;

			ScrollPanel.GetComponent<UIPanel>().alpha = 0.0f;
		}

		/// <summary>
		/// Hides all four buttons, then re-enables only those whose data index falls on the current
		/// page. Owned entries show their thumbnail and hide the unknown icon; the rest do the
		/// reverse. With 6 scrolls on page 1, Data[4] and Data[5] fill slots 0 and 1, slots 2 and 3
		/// stay hidden, and the label reads "2/2".
		/// </summary>
		public void RecalculateKnownData()
		{
			foreach (GameObject button in SelectButtons)
			{
				button.SetActive(false);
			}

			for (int i = 0; i < Data.Count; ++i)
			{
				if (i >= mSelectPage * kNumScrollsPerPage && i < (mSelectPage + 1) * kNumScrollsPerPage)
				{
					SelectButtons[i - mSelectPage * kNumScrollsPerPage].SetActive(true);

					bool owned = PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(Data[i].Page);

					if (owned)
					{
						SelectIcons[i - mSelectPage * kNumScrollsPerPage].enabled = true;
						SelectIcons[i - mSelectPage * kNumScrollsPerPage].spriteName = Data[i].Thumbnail;
						SelectIconUnknowns[i - mSelectPage * kNumScrollsPerPage].enabled = false;
					}
					else
					{
						SelectIcons[i - mSelectPage * kNumScrollsPerPage].enabled = false;
						SelectIconUnknowns[i - mSelectPage * kNumScrollsPerPage].enabled = true;
					}
				}
			}

			SelectPageNum.text = (mSelectPage + 1) + "/" + PageCount();
		}

		// Pages of four scrolls, the last one part-filled: 10 scrolls make 3 pages, 8 make 2.
		private int PageCount()
		{
			return Mathf.Max(1, (Data.Count + kNumScrollsPerPage - 1) / kNumScrollsPerPage);
		}

		public void OpenScroll()
		{
			bool owned = PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(Data[mSelectedIndex].Page);

			if (owned)
			{
				ScrollImage.mainTexture = Resources.Load<Texture>(Data[mSelectedIndex].Image);
			}
		}

		/// <summary>
		/// userData is the slot index 0 to 3 set in Start; slot 2 on page 1 selects Data[6]. An
		/// unowned scroll still plays the click but changes nothing else. The scroll viewer's close
		/// button is disabled while reading and re-enabled by Reset.
		/// </summary>
		public void SelectedCallback(bool isDown, object userData)
		{
			if (!mSelecting)
			{
				return;
			}

			UIManager.GetInstance().PlayGenericButtonClick();

			mSelectedIndex = (int)userData + mSelectPage * kNumScrollsPerPage;

			bool owned = PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(Data[mSelectedIndex].Page);

			if (!owned)
			{
				return;
			}


			// Both labels are cleared because Update will not advance while either one reads
			// "...", so an end marker left from the previous scroll would keep the new one from
			// starting.
			mTextSentence = 0;

			ScrollText1.text = string.Empty;
			ScrollText2.text = string.Empty;

			mSelecting = false;
			ScrollPanel.SetActive(true);

			OpenScroll();

			UIManager.GetInstance().GetScrollViewerWindow().EnableCloseButton(false);
		}

		/// <summary>
		/// Returns from the reader to the grid.
		/// </summary>
		public void BackCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			Reset();
		}

		/// <summary>
		/// Also called by OpenTab and Close. Setting mSelecting makes Update fade the grid in and
		/// the reader out; zoom and pan are undone, the texture loaded by OpenScroll is released,
		/// and the voice-over stops.
		/// </summary>
		public void Reset()
		{
			mSelecting = true;
			SelectPanel.SetActive(true);
			RecalculateKnownData();

			ScrollImage.gameObject.transform.localScale = Vector3.one;
			// The stored Vector2 converts to a Vector3 with z = 0.
			ScrollImage.gameObject.transform.localPosition = mScrollOriginalPosition;

			// The widget's reference is cleared before the asset is unloaded, so it no longer
			// points at the released texture.
			Texture texture = ScrollImage.mainTexture;
			ScrollImage.mainTexture = null;
			Resources.UnloadAsset(texture);

			ScrollText1.text = string.Empty;
			ScrollText2.text = string.Empty;

			AudioVoiceOver.Stop();

			UIManager.GetInstance().GetScrollViewerWindow().EnableCloseButton(true);
		}

		/// <summary>
		/// Wraps from the last page back to the first; with 10 scrolls the pages are 0, 1 and 2,
		/// and Next on page 2 goes to page 0.
		/// </summary>
		public void SelectNextPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			++mSelectPage;

			if (mSelectPage >= PageCount())
			{
				mSelectPage = 0;
			}

			RecalculateKnownData();
		}

		/// <summary>
		/// Wraps from the first page to the last; with 10 scrolls Prev on page 0 goes to page 2.
		/// </summary>
		public void SelectPrevPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			--mSelectPage;

			if (mSelectPage < 0)
			{
				mSelectPage = PageCount() - 1;
			}

			RecalculateKnownData();
		}

		/// <summary>
		/// In grid mode it fades the grid to full alpha and the reader to zero, deactivating the
		/// reader once it is nearly invisible. In reader mode it does the reverse, advances the
		/// text when the voice-over stops, moves both text labels, then applies touch pan and zoom
		/// and clamps the result.
		/// </summary>
		public void Update()
		{
			if (mSelecting)
			{
				UIPanel panel = SelectPanel.GetComponent<UIPanel>();
				panel.alpha += (1.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				panel = ScrollPanel.GetComponent<UIPanel>();
				panel.alpha += (0.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				if (panel.alpha < 0.05f && ScrollPanel.activeInHierarchy)
				{
					ScrollPanel.SetActive(false);
				}

				// The text labels follow the reader panel's alpha here so they fade out along with
				// it.
				ScrollText1.alpha = ScrollPanel.GetComponent<UIPanel>().alpha;
				ScrollText2.alpha = ScrollPanel.GetComponent<UIPanel>().alpha;
			}
			else
			{
				UIPanel panel = SelectPanel.GetComponent<UIPanel>();
				panel.alpha += (0.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				if (panel.alpha < 0.05f && SelectPanel.activeInHierarchy)
				{
					SelectPanel.SetActive(false);
				}

				panel = ScrollPanel.GetComponent<UIPanel>();
				panel.alpha += (1.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				// A new sentence starts only when the voice-over has stopped and neither label
				// shows the "..." end marker. On the first frame after SelectedCallback nothing is
				// playing, so the first sentence appears at once; after "..." appears the reader
				// stays on it until Reset.
				if (!AudioVoiceOver.isPlaying && ScrollText1.text != "..." && ScrollText2.text != "...")
				{
					// Flipping first sends the new sentence to the label that was fading out.
					mTextFlip = !mTextFlip;

					// Only pieces followed by a period are shown: "A. B." splits into "A", " B"
					// and "", so sentences 0 and 1 appear and the empty tail ends the loop.
					string[] sentences = Data[mSelectedIndex].Text.Split('.');

					// When every sentence has been shown, the next label gets "..." instead and no
					// audio is loaded.
					if (mTextSentence < sentences.Length - 1)
					{
						if (mTextFlip)
						{
							ScrollText1.text = sentences[mTextSentence].Trim() + ".";
							ScrollText1.transform.localPosition = mScrollTextOriginalPosition - new Vector3(0.0f, kTextScrollInDistance, 0.0f);
						}
						else
						{
							ScrollText2.text = sentences[mTextSentence].Trim() + ".";
							ScrollText2.transform.localPosition = mScrollTextOriginalPosition - new Vector3(0.0f, kTextScrollInDistance, 0.0f);
						}

						// The clip name is the Audio value, an underscore and the 1-based sentence
						// number; the third sentence uses suffix "_3".
						AudioVoiceOver.clip = Resources.Load<AudioClip>(Data[mSelectedIndex].Audio.ToString() + "_" + (mTextSentence + 1));
						AudioVoiceOver.Play();

						++mTextSentence;
					}
					else
					{
						if (mTextFlip)
						{
							ScrollText1.text = "...";
							ScrollText1.transform.localPosition = mScrollTextOriginalPosition - new Vector3(0.0f, kTextScrollInDistance, 0.0f);
						}
						else
						{
							ScrollText2.text = "...";
							ScrollText2.transform.localPosition = mScrollTextOriginalPosition - new Vector3(0.0f, kTextScrollInDistance, 0.0f);
						}
					}
				}

				// The active label eases to the origin and full alpha; the other rises toward the
				// out distance above the origin while fading to zero.
				if (mTextFlip)
				{
					ScrollText1.alpha += (1.0f - ScrollText1.alpha) * kTextFadeInSpeed * Time.deltaTime;
					ScrollText2.alpha += (0.0f - ScrollText2.alpha) * kTextFadeOutSpeed * Time.deltaTime;

					ScrollText1.transform.localPosition += (mScrollTextOriginalPosition - ScrollText1.transform.localPosition) * kTextScrollSpeed * Time.deltaTime;
					ScrollText2.transform.localPosition += (mScrollTextOriginalPosition + new Vector3(0.0f, kTextScrollOutDistance, 0.0f) - ScrollText2.transform.localPosition) * kTextScrollSpeed * Time.deltaTime;
				}
				else
				{
					ScrollText1.alpha += (0.0f - ScrollText1.alpha) * kTextFadeOutSpeed * Time.deltaTime;
					ScrollText2.alpha += (1.0f - ScrollText2.alpha) * kTextFadeInSpeed * Time.deltaTime;

					ScrollText1.transform.localPosition += (mScrollTextOriginalPosition + new Vector3(0.0f, kTextScrollOutDistance, 0.0f) - ScrollText1.transform.localPosition) * kTextScrollSpeed * Time.deltaTime;
					ScrollText2.transform.localPosition += (mScrollTextOriginalPosition - ScrollText2.transform.localPosition) * kTextScrollSpeed * Time.deltaTime;
				}

				// Converts screen pixels to UI units: a manualHeight of 1080 on a 2160-pixel-tall
				// screen gives 0.5, so a 100-pixel drag moves the image 50 units.
				float delta = Utils.GetUIRoot().manualHeight / (float)Screen.height;

				// On the first frame of a one-finger touch the previous position is set to the
				// current one, so the first delta is zero and the image does not jump.
				if (Input.touchCount == 1)
				{
					Touch touch = Input.GetTouch(0);

					if (touchPrevPosition == new Vector2(-1.0f, -1.0f))
					{
						touchPrevPosition = touch.position;
					}

					Vector2 touchDelta = touch.position - touchPrevPosition;

					ScrollImage.gameObject.transform.localPosition += new Vector3(touchDelta.x, touchDelta.y, 0.0f) * delta;

					touchPrevPosition = touch.position;
				}
				else
				{
					touchPrevPosition = new Vector2(-1.0f, -1.0f);
				}

				// Pinch zoom compares the distance between the two fingers in the previous frame
				// with the distance in this frame.
				if (Input.touchCount == 2)
				{
					// Store both touches.
					Touch touchZero = Input.GetTouch(0);
					Touch touchOne = Input.GetTouch(1);

					// Find the position in the previous frame of each touch.
					Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
					Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

					// Find the magnitude of the vector (the distance) between the touches in each frame.
					float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude * delta;
					float touchDeltaMag = (touchZero.position - touchOne.position).magnitude * delta;

					// Find the difference in the distances between each frame.
					float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

					// Zooming.
					float zoomModifier = -1.0f * deltaMagnitudeDiff * 0.005f * ScrollImage.gameObject.transform.localScale.x;
					// Scale 2 with fingers spreading 100 UI units gives a diff of -100, a
					// zoomModifier of 100 * 0.005 * 2 = 1, and a lerp of 1 + 1/2 = 1.5, so the
					// scale becomes 3. Multiplying the position by the same ratio zooms about the
					// parent's origin rather than the image's own centre.
					float lerp = 1.0f + zoomModifier / ScrollImage.gameObject.transform.localScale.x;


					ScrollImage.gameObject.transform.localPosition *= lerp;
					ScrollImage.gameObject.transform.localScale += Vector3.one * zoomModifier;
				}

				// Scale is held to 1..10, and the position is clamped so the scaled image still
				// covers its original rectangle. For width 400 at original x 0 and scale 3, x
				// stays within -400..400; at scale 1 the range collapses to the original position.
				float scale = Mathf.Clamp(ScrollImage.gameObject.transform.localScale.x, 1.0f, 10.0f);

				float x = Mathf.Clamp(ScrollImage.gameObject.transform.localPosition.x,
									  -mScrollOriginalSize.x * scale / 2.0f + mScrollOriginalSize.x / 2.0f + mScrollOriginalPosition.x,
									  mScrollOriginalSize.x * scale / 2.0f - mScrollOriginalSize.x / 2.0f + mScrollOriginalPosition.x);

				float y = Mathf.Clamp(ScrollImage.gameObject.transform.localPosition.y,
									  -mScrollOriginalSize.y * scale / 2.0f + mScrollOriginalSize.y / 2.0f + mScrollOriginalPosition.y,
									  mScrollOriginalSize.y * scale / 2.0f - mScrollOriginalSize.y / 2.0f + mScrollOriginalPosition.y);

				ScrollImage.gameObject.transform.localPosition = new Vector3(x, y, 0.0f);
				ScrollImage.gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
		}
	}

	/// <summary>
	/// One instance per Type. It shows a ten-slot portrait grid and an info panel with Lore, Art,
	/// Stats and Vanity sub-tabs. Ownership from EncyclopediaData and PlayerEntitlement decides
	/// which content appears; entries with nothing owned show as a black silhouette with a question
	/// mark.
	/// </summary>
	private class TabCharacters
	{
		/// <summary>
		/// Start looks up ten grid buttons, named "Select1" to "Select10".
		/// </summary>
		public const int kNumCharsPerPage = 10;
		private const float kSelectFadeSpeed = 8.0f;
		/// <summary>
		/// Sub-tabs, art and portrait ease at 15, faster than the grid and info panel crossfade at
		/// 8.
		/// </summary>
		private const float kTabFadeSpeed = 15.0f;

		// Character Data
		public List<EncyclopediaData.CharData> Data = new List<EncyclopediaData.CharData>();

		// Tabs
		public enum Tab
		{
			Lore,
			Art,
			Stats,
			Vanity,

			kMax
		}
		public List<GameObject> mTabs = new List<GameObject>();
		public Tab mCurrentTab;
		// Types
		public enum Type
		{
			Characters,
			Enemies,
			Friends,

			kMax
		}
		public Type mType;

		// Select Panel
		public GameObject SelectPanel;
		public GameObject InfoPanel;
		public GameObject SelectPrevPage;
		public GameObject SelectNextPage;
		public UILabel SelectPageNum;
		public List<GameObject> SelectCharButtons = new List<GameObject>();
		public List<UISprite> SelectCharIcons = new List<UISprite>();
		public List<GameObject> SelectCharUnknowns = new List<GameObject>();
		public bool mSelecting = true;

		// Character/Enemy/Friend Info Panel
		// Name + Character Info
		public UITexture Character;
		public UIPanel CharacterPanel;
		public GameObject CharacterUnknown;
		public UILabel CharacterLabel;
		/// <summary>
		/// Captured in Start from the portrait's starting layout. Update eases back to them when
		/// leaving fullscreen, and ArtFullScreenPageCallback compares the current width with the
		/// stored one.
		/// </summary>
		public Vector3 CharacterOriginalSize;
		public Vector3 CharacterOriginalPos;
		public BoxCollider CharacterButton;
		// Tabs
		public GameObject TabLore;
		public UILabel LoreText;
		public UIScrollBar mScrollBar;

		public GameObject TabArt;
		public UIPanel ArtPanel;
		public UITexture ArtImage;
		public UIPanel Tint;
		public GameObject ArtNextPage;
		public GameObject ArtPrevPage;
		public UILabel ArtPageNumber;
		/// <summary>
		/// The collider on ArtImage; Update grows it toward 1920x1080 in fullscreen so a tap
		/// anywhere toggles back, and otherwise shrinks it toward the image size.
		/// </summary>
		public BoxCollider ArtFullscreenButton;

		public GameObject TabStats;
		public UILabel StatsArmor;
		public UILabel StatsHealth;
		public UILabel StatsDamage;
		public UILabel StatsSpeed;
		public UILabel StatsRegen;
		public UILabel StatsCrit;
		public UILabel StatsCooldown;
		public UILabel StatsLuck;
		/// <summary>
		/// Hidden for enemies and friends.
		/// </summary>
		public GameObject StatsPlayerOnly;

		public GameObject TabVanity;
		public UISprite VanityHelmetSprite;
		public UILabel VanityHelmetNameLabel;
		public UILabel VanityHelmetDescLabel;
		public UISprite VanityWeaponSprite;
		public UILabel VanityWeaponNameLabel;
		public UILabel VanityWeaponDescLabel;
		public UISprite VanityOutfitSprite;
		public UILabel VanityOutfitNameLabel;
		public UILabel VanityOutfitDescLabel;
		public GameObject VanityNextPage;
		public GameObject VanityPrevPage;
		public UILabel VanityPageNumber;

		// Tab Buttons
		public GameObject TabLoreButton;
		public GameObject TabArtButton;
		public GameObject TabStatsButton;
		public GameObject TabVanityButton;

		public UISprite TabLoreButtonBG;
		public UISprite TabArtButtonBG;
		public UISprite TabStatsButtonBG;
		public UISprite TabVanityButtonBG;


		/// <summary>
		/// Static, so a fullscreen toggle in any of the three instances drives the tint that each
		/// instance eases in its own Update while its info panel is active. All three reference the
		/// same "TintPanel".
		/// </summary>
		public static bool TintEnabled = false;
		private bool mArtFullscreen = false;
		private bool mCharacterFullscreen = false;

		// Indexes
		private int mArtPage;
		private int mVanityPage;
		private int mSelectPage;
		private int mSelectedIndex;

		// Flag
		List<bool> mShowPortrait = new List<bool>();
		bool mShowLore;
		/// <summary>
		/// The other flags describe only the last entry passed to RecalculateKnownData. After
		/// RecalculateAllKnownData they hold the final entry's values until SelectedCharCallback
		/// recomputes them for the selection.
		/// </summary>
		private bool[] mShowArt = new bool[32]; 
		bool mShowStats;
		private List<bool> mShowVanity = new List<bool>();

		// Colors
		Color WHITE = new Color(1.0f, 1.0f, 1.0f);
		Color GRAY = new Color(0.75f, 0.7f, 0.7f);

		/// <summary>
		/// The art widget's starting size, used as the box that windowed art is fitted into.
		/// </summary>
		Vector2 mArtMaxBounds;
		Vector3 mArtImageOriginalPos;

		/// <summary>
		/// Needs Data and ArtImage assigned first. For Characters, each entry's vanity lists are
		/// rebuilt from VanityInfo using the toy type parsed from the lowercased name; a null
		/// result counts as empty.
		/// </summary>
		public void Init()
		{
			mArtMaxBounds.x = ArtImage.width;
			mArtMaxBounds.y = ArtImage.height;
			mArtImageOriginalPos = ArtImage.transform.localPosition;

			// Initialize Vanity Data
			if (mType == 0)
			{
				foreach (EncyclopediaData.CharData data in Data)
				{
					ToyManager.eToy toyType = ToyManager.GetToyTypeFromString(data.Name.ToLower());

					List<VanityInfo> vanities = VanityInfo.GetAllVanitiesForCharacter(toyType);

					if (vanities == null)
					{
						vanities = new List<VanityInfo>();
					}

					// Three Empty Vanities if we have no vanities at all at this time
					if (vanities.Count == 0)
					{
						vanities.Add(new VanityInfo());
						vanities.Add(new VanityInfo());
						vanities.Add(new VanityInfo());
					}

					data.VanityNames.Clear();
					data.VanityDescriptions.Clear();
					data.VanityIcons.Clear();

					foreach (VanityInfo vanity in vanities)
					{
						data.VanityIDs.Add(vanity.mVanityId);
						data.VanityNames.Add(vanity.mName);
						data.VanityDescriptions.Add(vanity.mDescription);
						data.VanityIcons.Add(vanity.mIcon);
					}
				}
			}


			// Portrait flags
			for(int i = 0; i < Data.Count; ++i)
			{
				mShowPortrait.Add(false);
			}
		}

		/// <summary>
		/// Copies ownership for one entry into the shared lore, stats, art and vanity flags. The
		/// entry's portrait counts as known if any of them is owned, for example when only one
		/// vanity item is owned and no lore, stats or art.
		/// </summary>
		public void RecalculateKnownData(int index)
		{
			EncyclopediaData.EntitlementEncyclopediaData owned = EncyclopediaData.GetOwnedCharData(Data[index].Name);

			mShowLore = owned.Lore;
			mShowStats = owned.Stats;
			mShowVanity.Clear();
			bool somethingOwned = false;

			for (int i = 0; i < owned.Art.Length; ++i)
			{
				mShowArt[i] = owned.Art[i];

				if (mShowArt[i])
				{
					somethingOwned = true;
				}
			}

			for (int i = 0; i < Data[index].VanityIDs.Count; ++i)
			{
				mShowVanity.Add(PlayerEntitlement.GetPlayerEntitlement().IsVanityOwned(Data[index].VanityIDs[i]));

				if (mShowVanity[i])
				{
					somethingOwned = true;
				}
			}

			mShowPortrait[index] = mShowLore || mShowStats || somethingOwned;
		}

		/// <summary>
		/// The grid's page buttons appear only with more than ten entries. Every entry is
		/// recalculated so that each portrait flag is current, but only the current page's slots
		/// are filled. With 25 entries the label reads "p/3", since (25 - 1) / 10 + 1 = 3; with ten
		/// or fewer it is blank.
		/// </summary>
		public void RecalculateAllKnownData()
		{
			if (Data.Count <= kNumCharsPerPage)
			{
				SelectNextPage.SetActive(false);
				SelectPrevPage.SetActive(false);
			}
			else
			{
				SelectNextPage.SetActive(true);
				SelectPrevPage.SetActive(true);
			}

			foreach (GameObject button in SelectCharButtons)
			{
				button.SetActive(false);
			}

			for (int i = 0; i < Data.Count; ++i)
			{
				RecalculateKnownData(i);

				if (i >= mSelectPage * kNumCharsPerPage && i < (mSelectPage + 1) * kNumCharsPerPage)
				{
					if (!mShowPortrait[i])
					{
						SelectCharIcons[i - mSelectPage * kNumCharsPerPage].color = Color.black;
						SelectCharUnknowns[i - mSelectPage * kNumCharsPerPage].SetActive(true);
					}
					else
					{
						SelectCharIcons[i - mSelectPage * kNumCharsPerPage].color = Color.white;
						SelectCharUnknowns[i - mSelectPage * kNumCharsPerPage].SetActive(false);
					}

					// The portrait sprite is set whether or not the entry is known; being unknown
					// only blacks it out and shows the question mark overlay.
					SelectCharIcons[i - mSelectPage * kNumCharsPerPage].spriteName = Data[i].Portrait;
					SelectCharButtons[i - mSelectPage * kNumCharsPerPage].SetActive(true);
				}
			}

			if (Data.Count > kNumCharsPerPage)
			{
				SelectPageNum.text = (mSelectPage + 1) + "/" + ((Data.Count - 1) / kNumCharsPerPage + 1);
			}
			else
			{
				SelectPageNum.text = string.Empty;
			}
		}

		/// <summary>
		/// Releases the previous texture, then loads the page's art, or the question-mark
		/// placeholder if that art is unowned. The widget is fitted to the art box on the texture's
		/// longer side: in an 800x600 box, a 1600x900 texture gets scale 0.5 and becomes 800x450,
		/// and a 600x1200 texture is fitted by height to 300x600.
		/// </summary>
		private void LoadArtImage()
		{
			Texture texture = ArtImage.mainTexture;
			ArtImage.mainTexture = null;
			Resources.UnloadAsset(texture);

			if (mShowArt[mArtPage])
			{
				ArtImage.mainTexture = Resources.Load<Texture>(Data[mSelectedIndex].Art[mArtPage]);
			}
			else
			{
				ArtImage.mainTexture = Resources.Load<Texture>("UI/ui_qmark");
			}

			float scale;

			if (ArtImage.mainTexture.width > ArtImage.mainTexture.height)
			{
				scale = mArtMaxBounds.x / ArtImage.mainTexture.width;
			}
			else
			{	
				scale = mArtMaxBounds.y / ArtImage.mainTexture.height;
			}

			ArtImage.width = (int)(ArtImage.mainTexture.width * scale);
			ArtImage.height = (int)(ArtImage.mainTexture.height * scale);

			ArtPageNumber.text = (mArtPage + 1) + "/" + Data[mSelectedIndex].Art.Count;
		}

		/// <summary>
		/// Page p shows entries 3p, 3p+1 and 3p+2 as helmet, weapon and outfit. An unowned item
		/// keeps its icon sprite but tints it black and shows "???" text. The page total is Count /
		/// 3, so 6 entries read "x/2".
		/// </summary>
		private void LoadVanityPage()
		{
			string helmetName = "???";
			string helmetDesc = "???";

			string weaponName = "???";
			string weaponDesc = "???";

			string outfitName = "???";
			string outfitDesc = "???";
			
			if (mShowVanity[mVanityPage * 3])
			{
				helmetName = Data[mSelectedIndex].VanityNames[mVanityPage * 3];
				helmetDesc = Data[mSelectedIndex].VanityDescriptions[mVanityPage * 3];
				VanityHelmetSprite.color = Color.white;
			}
			else
			{
				VanityHelmetSprite.color = Color.black;
			}

			if (mShowVanity[mVanityPage * 3 + 1])
			{
				weaponName = Data[mSelectedIndex].VanityNames[mVanityPage * 3 + 1];
				weaponDesc = Data[mSelectedIndex].VanityDescriptions[mVanityPage * 3 + 1];
				VanityWeaponSprite.color = Color.white;
			}
			else
			{
				VanityWeaponSprite.color = Color.black;
			}

			if (mShowVanity[mVanityPage * 3 + 2])
			{
				outfitName = Data[mSelectedIndex].VanityNames[mVanityPage * 3 + 2];
				outfitDesc = Data[mSelectedIndex].VanityDescriptions[mVanityPage * 3 + 2];
				VanityOutfitSprite.color = Color.white;
			}
			else
			{
				VanityOutfitSprite.color = Color.black;
			}

			VanityHelmetSprite.spriteName = Data[mSelectedIndex].VanityIcons[mVanityPage * 3];
			VanityHelmetNameLabel.text = helmetName;
			VanityHelmetDescLabel.text = helmetDesc;
			
			VanityWeaponSprite.spriteName = Data[mSelectedIndex].VanityIcons[mVanityPage * 3 + 1];
			VanityWeaponNameLabel.text = weaponName;
			VanityWeaponDescLabel.text = weaponDesc;

			VanityOutfitSprite.spriteName = Data[mSelectedIndex].VanityIcons[mVanityPage * 3 + 2];
			VanityOutfitNameLabel.text = outfitName;
			VanityOutfitDescLabel.text = outfitDesc;

			VanityPageNumber.text = (mVanityPage + 1) + "/" + (Data[mSelectedIndex].VanityNames.Count / 3);
		}

		/// <summary>
		/// Ignored when the current art is unowned, or when the portrait's width exceeds its
		/// original by more than 10% of its current width: an original of 500 and a current 600
		/// gives 100 &gt; 60, so it is ignored. Entering fullscreen reparents the art panel to the
		/// window root and raises its depth by 2 so it draws above the tab; leaving restores both.
		/// </summary>
		public void ArtFullScreenPageCallback(bool isDown, object userData)
		{
			if (!mShowArt[mArtPage] || Character.width - CharacterOriginalSize.x > Character.width * 0.1f)
			{
				return;
			}

			mArtFullscreen = !mArtFullscreen;
			TintEnabled = mArtFullscreen;

			if (mArtFullscreen)
			{
				ArtPanel.transform.SetParent(EncyclopediaWindow.GetInstance().mRootGO.transform, false);
				ArtPanel.depth += 2;
				// Turning the panel off and on runs its disable and enable handling after the
				// reparent and depth change.
				ArtPanel.gameObject.SetActive(false);
				ArtPanel.gameObject.SetActive(true);
			}
			else
			{
				ArtPanel.transform.SetParent(TabArt.transform, false);
				ArtPanel.depth -= 2;
				ArtPanel.gameObject.SetActive(false);
				ArtPanel.gameObject.SetActive(true);
			}
		}


		/// <summary>
		/// Ignored while the grid is showing or when the selected entry is unknown; otherwise it
		/// toggles the portrait panel between the window root and InfoPanel, as
		/// ArtFullScreenPageCallback does.
		/// </summary>
		public void CharacterFullScreenPageCallback(bool isDown, object userData)
		{
			if (!mShowPortrait[mSelectedIndex] ||
				mSelecting)
			{
				return;
			}

			mCharacterFullscreen = !mCharacterFullscreen;
			TintEnabled = mCharacterFullscreen;

			if (mCharacterFullscreen)
			{
				CharacterPanel.transform.SetParent(EncyclopediaWindow.GetInstance().mRootGO.transform, false);
				CharacterPanel.depth += 2;
				CharacterPanel.gameObject.SetActive(false);
				CharacterPanel.gameObject.SetActive(true);
			}
			else
			{
				CharacterPanel.transform.SetParent(InfoPanel.transform, false);
				CharacterPanel.depth -= 2;
				CharacterPanel.gameObject.SetActive(false);
				CharacterPanel.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Wraps to page 0 after the last art page.
		/// </summary>
		public void ArtNextPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			++mArtPage;

			if (mArtPage == Data[mSelectedIndex].Art.Count)
			{
				mArtPage = 0;
			}

			LoadArtImage();
		}

		public void ArtPrevPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			--mArtPage;

			if (mArtPage < 0)
			{
				mArtPage = Data[mSelectedIndex].Art.Count - 1;
			}

			LoadArtImage();
		}

		/// <summary>
		/// Compared with a float quotient: 6 entries give 2.0, so moving to page 2 wraps to 0.
		/// </summary>
		public void VanityNextPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			++mVanityPage;

			if (mVanityPage >= Data[mSelectedIndex].VanityNames.Count / 3f)
			{
				mVanityPage = 0;
			}

			LoadVanityPage();
		}

		public void VanityPrevPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			--mVanityPage;

			if (mVanityPage < 0)
			{
				// 6 entries give (int)(2.0 - 1.0) = 1, the last page.
				mVanityPage = (int)(Data[mSelectedIndex].VanityNames.Count / 3f - 1f);
			}

			LoadVanityPage();
		}

		public void SelectNextPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			++mSelectPage;

			// 25 entries give 2.5, so page 2 is allowed and page 3 wraps to 0; 20 entries give
			// 2.0, so page 2 wraps.
			if (mSelectPage >= Data.Count / (float)kNumCharsPerPage)
			{
				mSelectPage = 0;
			}

			RecalculateAllKnownData();
		}
		
		public void SelectPrevPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			--mSelectPage;

			if (mSelectPage < 0)
			{
				// With 25 entries, going back from page 0 lands on page 2, the last partly filled
				// page; with 20 it lands on page 1.
				mSelectPage = (Data.Count - 1) / kNumCharsPerPage;
			}

			RecalculateAllKnownData();
		}

		/// <summary>
		/// Only activates the chosen sub-tab; Update fades out the others and deactivates them. Art
		/// always reopens at page 0.
		/// </summary>
		public void TabArtCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mCurrentTab = Tab.Art;
			mTabs[(int)mCurrentTab].SetActive(true);

			mArtPage = 0;
			LoadArtImage();
		}
		public void TabLoreCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mCurrentTab = Tab.Lore;
			mTabs[(int)mCurrentTab].SetActive(true);
		}
		public void TabStatsCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mCurrentTab = Tab.Stats;
			mTabs[(int)mCurrentTab].SetActive(true);
		}

		public void TabVanityCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mCurrentTab = Tab.Vanity;
			mTabs[(int)mCurrentTab].SetActive(true);

			// Vanity always reopens at page 0.
			mVanityPage = 0;
			LoadVanityPage();
		}
		public void BackCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			Reset();
		}

		/// <summary>
		/// Returns to the grid with Lore selected and releases the art and portrait textures loaded
		/// by LoadArtImage and SelectedCharCallback.
		/// </summary>
		public void Reset()
		{
			mSelecting = true;
			mCurrentTab = Tab.Lore;

			SelectPanel.SetActive(true);

			Texture texture = ArtImage.mainTexture;
			ArtImage.mainTexture = null;
			Resources.UnloadAsset(texture);

			texture = Character.mainTexture;
			Character.mainTexture = null;
			Resources.UnloadAsset(texture);
		}

		/// <summary>
		/// The grid slot index in userData plus the page offset gives the entry: slot 3 on page 1
		/// is entry 13. Ownership is recalculated for this entry alone, so the shared flags match
		/// it. The full portrait is loaded even when the entry is unknown, then shown black.
		/// </summary>
		public void SelectedCharCallback(bool isDown, object userData)
		{
			if (!mSelecting)
			{
				return;
			}

			mSelectedIndex = (int)userData + mSelectPage * kNumCharsPerPage;

			RecalculateKnownData(mSelectedIndex);

			if (mShowPortrait[mSelectedIndex])
			{
				Character.color = Color.white;
				CharacterUnknown.SetActive(false);
				CharacterLabel.text = Data[mSelectedIndex].Name;
			}
			else
			{
				Character.color = Color.black;
				CharacterUnknown.SetActive(true);
				CharacterLabel.text = "-?-";
			}

			Character.mainTexture = Resources.Load<Texture>("UI/Art/FullPortraits/" + Data[mSelectedIndex].FullPortrait);


			string lore = "You have not found the secret parchment that unlocks this character's lore";
			string armor = "-?-";
			string health = "-?-";
			string damage = "-?-";
			string regen = "-?-";
			string crit = "-?-";
			string cooldown = "-?-";
			string luck = "-?-";
			string speed = "-?-";

			if (mShowLore)
			{
				lore = Data[mSelectedIndex].Lore;
			}
			
			if (mShowStats)
			{

				// Characters get stats at their maximum level, found via the toy type parsed from
				// the lowercased name. Other types use the base values in their data, and their
				// crit, regen, luck and cooldown stay "-?-".
				if (mType == 0)
				{
					ToyManager.eToy toyType = ToyManager.GetToyTypeFromString(Data[mSelectedIndex].Name.ToLower());
					CharacterData.CharacterLevelUpData levelData = CharacterData.GetCharacterLevelUpData(toyType, CharacterData.GetMaxLevel(toyType));
					armor = levelData.baseArmor.ToString();
					health = levelData.baseHealth.ToString();
					damage = levelData.baseDamage.ToString();
					speed = levelData.baseSpeed.ToString();
					crit = levelData.baseCrit.ToString();
					regen = levelData.baseRegen.ToString();
					luck = levelData.baseLuck.ToString();
					cooldown = levelData.baseCooldown.ToString();
				}
				else
				{
					armor = Data[mSelectedIndex].BaseArmor.ToString();
					health = Data[mSelectedIndex].BaseHealth.ToString();
					damage = Data[mSelectedIndex].BaseDamage.ToString();
					speed = Data[mSelectedIndex].BaseSpeed.ToString();
				}
			}

			LoreText.text = lore;
			StatsArmor.text = armor;
			StatsHealth.text = health;
			StatsDamage.text = damage;
			StatsSpeed.text = speed;
			StatsCrit.text = crit;
			StatsRegen.text = regen;
			StatsLuck.text = luck;
			StatsCooldown.text = cooldown;

			InfoPanel.SetActive(true);

			// Opens on the Lore sub-tab; the callback also plays the button click.
			TabLoreCallback(true, null);

			mSelecting = false;
			// Starts the lore text scrolled to the top.
			mScrollBar.value = 0.0f;
		}

		/// <summary>
		/// Runs every frame for each instance, shown or not. It crossfades the grid and info panel,
		/// fades sub-tabs, eases art and portrait sizes toward their windowed or fullscreen
		/// targets, eases the shared tint, and highlights the active sub-tab button.
		/// </summary>
		public void Update()
		{
			if (mSelecting)
			{
				UIPanel panel = SelectPanel.GetComponent<UIPanel>();
				panel.alpha += (1.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				panel = InfoPanel.GetComponent<UIPanel>();
				panel.alpha += (0.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				if (panel.alpha < 0.05f && InfoPanel.activeInHierarchy)
				{
					InfoPanel.SetActive(false);
				}
			}
			else
			{
				UIPanel panel = SelectPanel.GetComponent<UIPanel>();
				panel.alpha += (0.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;

				if (panel.alpha < 0.05f && SelectPanel.activeInHierarchy)
				{
					SelectPanel.SetActive(false);
				}

				panel = InfoPanel.GetComponent<UIPanel>();
				panel.alpha += (1.0f - panel.alpha) * kSelectFadeSpeed * Time.deltaTime;
			}

			UIPanel tabpanel = mTabs[(int)mCurrentTab].GetComponent<UIPanel>();
			tabpanel.alpha += (1.0f - tabpanel.alpha) * kTabFadeSpeed * Time.deltaTime;

			// 4 is the number of sub-tabs (Tab.kMax); inactive tabs are skipped, and a tab is
			// deactivated once its alpha reaches 0.01.
			for (int i = 0; i < 4; ++i)
			{
				if (i != (int)mCurrentTab && mTabs[i].activeInHierarchy)
				{
					tabpanel = mTabs[i].GetComponent<UIPanel>();
					tabpanel.alpha += (0.0f - tabpanel.alpha) * kTabFadeSpeed * Time.deltaTime;

					if (tabpanel.alpha <= 0.01f)
					{ 
						mTabs[i].SetActive(false);
					}
				}
			}

			// In fullscreen the art fits the visible UI area, whose width is manualHeight times
			// the screen aspect: at 1080 and 16:9 that is 1920, so a 4000x1000 texture (aspect 4 >
			// 1.78) scales by 0.48 to 1920x480. Windowed art fits mArtMaxBounds. Unowned art
			// targets a quarter of the fitted size.
			if (ArtImage.mainTexture != null)
			{
				float scale = 0.0f;
				float aspect = (float)ArtImage.mainTexture.width / (float)ArtImage.mainTexture.height;
				float screen_aspect = (float)Screen.width / (float)Screen.height;
				float ar = mArtMaxBounds.x / mArtMaxBounds.y;
				float uiRootHeight = Utils.GetUIRoot().manualHeight;
				float uiRootWidth = uiRootHeight * screen_aspect;

				if (mArtFullscreen)
				{
					if (aspect > screen_aspect)
					{
						scale = uiRootWidth / ArtImage.mainTexture.width;
					}
					else
					{	
						scale = uiRootHeight / ArtImage.mainTexture.height;
					}

					// Fullscreen also moves the art to the centre with z = -150.
					ArtImage.transform.localPosition += (new Vector3(0.0f, 0.0f, -150.0f) - ArtImage.transform.localPosition) * kTabFadeSpeed * Time.deltaTime;
					ArtFullscreenButton.size += (new Vector3(1920.0f, 1080.0f, 1.0f) - ArtFullscreenButton.size) * kTabFadeSpeed * Time.deltaTime;
				}
				else
				{
					if (aspect > ar)
					{
						scale = mArtMaxBounds.x / ArtImage.mainTexture.width;
					}
					else
					{	
						scale = mArtMaxBounds.y / ArtImage.mainTexture.height;
					}
					
					ArtImage.transform.localPosition += (mArtImageOriginalPos - ArtImage.transform.localPosition) * kTabFadeSpeed * Time.deltaTime;
					ArtFullscreenButton.size += (new Vector3(ArtImage.width, ArtImage.height, 1.0f) - ArtFullscreenButton.size) * kTabFadeSpeed * Time.deltaTime;
				}

				float opacity = mShowArt[mArtPage] ? 1.0f : 0.25f;

				// Each step is truncated to an int, so once the remaining gap times the rate falls
				// below one unit the size stops changing.
				ArtImage.width += (int)((ArtImage.mainTexture.width * scale * opacity - ArtImage.width) * kTabFadeSpeed * Time.deltaTime);
				ArtImage.height += (int)((ArtImage.mainTexture.height * scale * opacity - ArtImage.height) * kTabFadeSpeed * Time.deltaTime);
			}

			// c_scale is the ratio of target height to current height: manualHeight in fullscreen,
			// the original height otherwise. Scaling both width and height by that ratio keeps the
			// portrait's aspect. Unlike the art collider, the portrait collider is set outright
			// rather than eased.
			float c_scale = 0.0f;

			if (mCharacterFullscreen)
			{
				c_scale = (float)Utils.GetUIRoot().manualHeight / Character.height;
				Character.transform.localPosition += (new Vector3(0.0f, 0.0f, -150.0f) - Character.transform.localPosition) * kTabFadeSpeed * Time.deltaTime;
				CharacterButton.size = new Vector3(1920, 1080, 1);
			}
			else
			{
				c_scale = CharacterOriginalSize.y / Character.height;
				Character.transform.localPosition += (CharacterOriginalPos - Character.transform.localPosition) * kTabFadeSpeed * Time.deltaTime;
				CharacterButton.size = new Vector3(CharacterOriginalSize.x * 0.7f, CharacterOriginalSize.y, CharacterOriginalSize.z);
			}

			Character.width += (int)((Character.width * c_scale - Character.width) * kTabFadeSpeed * Time.deltaTime);
			Character.height += (int)((Character.height * c_scale - Character.height) * kTabFadeSpeed * Time.deltaTime);

			// The tint is eased only while this instance's info panel is active, toward 0.75 alpha
			// when fullscreen is on and toward 0 otherwise.
			if (InfoPanel.activeInHierarchy)
			{
				if (TintEnabled)
				{
					Tint.alpha += (0.75f - Tint.alpha) * kTabFadeSpeed * Time.deltaTime;
				}
				else
				{ 
					Tint.alpha += (0.0f - Tint.alpha) * kTabFadeSpeed * Time.deltaTime;
				}
			}

			switch(mCurrentTab)
			{
				case Tab.Art:
					TabArtButtonBG.color = GRAY;
					TabLoreButtonBG.color = WHITE;
					TabVanityButtonBG.color = WHITE;
					TabStatsButtonBG.color = WHITE;
					break;
				case Tab.Lore:
					TabArtButtonBG.color = WHITE;
					TabLoreButtonBG.color = GRAY;
					TabVanityButtonBG.color = WHITE;
					TabStatsButtonBG.color = WHITE;
					break;
				case Tab.Stats:
					TabArtButtonBG.color = WHITE;
					TabLoreButtonBG.color = WHITE;
					TabVanityButtonBG.color = WHITE;
					TabStatsButtonBG.color = GRAY;
					break;
				case Tab.Vanity:
					TabArtButtonBG.color = WHITE;
					TabLoreButtonBG.color = WHITE;
					TabVanityButtonBG.color = GRAY;
					TabStatsButtonBG.color = WHITE;
					break;
			}
		}
	}


	/// <summary>
	/// Single-image gallery of level art. Owned images come first and unowned ones appear as
	/// question-mark pages after them, so the page count covers every entry. Fullscreen works as it
	/// does for character art.
	/// </summary>
	private class TabLevelArt
	{
		public UITexture ArtImage;
		public UILabel ArtPageNumber;
		public BoxCollider ArtFullscreenButton;
		public UIPanel ArtPanel;
		public UIPanel MainPanel;
		public UIPanel Tint;

		private Vector2 mArtMaxBounds;
		private Vector3 mArtImageOriginalPos;
		private bool mArtFullscreen;
		private int mPage;
		/// <summary>
		/// Per instance here, unlike the static flag in TabCharacters.
		/// </summary>
		private bool TintEnabled;
		/// <summary>
		/// Owned entries in their original order, followed by one null per unowned entry; a null
		/// page shows the question-mark placeholder.
		/// </summary>
		private List<EncyclopediaData.LevelArtData> mData = new List<EncyclopediaData.LevelArtData>();

		public void Init()
		{
			mArtMaxBounds.x = ArtImage.width;
			mArtMaxBounds.y = ArtImage.height;
			mArtImageOriginalPos = ArtImage.transform.localPosition;

			RecalculateData();
		}

		/// <summary>
		/// With 5 entries where positions 1 and 3 are owned, mData becomes [all[1], all[3], null,
		/// null, null].
		/// </summary>
		private void RecalculateData()
		{ 
			List<EncyclopediaData.LevelArtData> all = EncyclopediaData.LevelArtDatas;
			mData.Clear();
			int owned = 0;

			for (int i = 0; i < all.Count; ++i)
			{
				bool isOwned = PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(all[i].Page);

				if (isOwned)
				{
					mData.Add(all[i]);
					++owned;
				}
			}

			for (int i = owned; i < all.Count; ++i)
			{
				mData.Add(null);
			}
		}

		/// <summary>
		/// The click plays even when the page is a placeholder and nothing toggles.
		/// </summary>
		public void ArtFullScreenPageCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			if (mData[mPage] == null)
			{
				return;
			}

			mArtFullscreen = !mArtFullscreen;
			TintEnabled = mArtFullscreen;

			if (mArtFullscreen)
			{
				ArtPanel.transform.SetParent(EncyclopediaWindow.GetInstance().mRootGO.transform, false);
				ArtPanel.depth += 2;
				ArtPanel.gameObject.SetActive(false);
				ArtPanel.gameObject.SetActive(true);
			}
			else
			{
				ArtPanel.transform.SetParent(MainPanel.transform, false);
				ArtPanel.depth -= 2;
				ArtPanel.gameObject.SetActive(false);
				ArtPanel.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Same fitting as TabCharacters.LoadArtImage; the page total is mData.Count, which
		/// includes the unowned placeholders.
		/// </summary>
		private void ReloadImage()
		{
			Texture texture = ArtImage.mainTexture;
			ArtImage.mainTexture = null;
			Resources.UnloadAsset(texture);

			if (mData[mPage] != null)
			{
				ArtImage.mainTexture = Resources.Load<Texture>(mData[mPage].Image);
			}
			else
			{
				ArtImage.mainTexture = Resources.Load<Texture>("UI/ui_qmark");
			}


			float scale;

			if (ArtImage.mainTexture.width > ArtImage.mainTexture.height)
			{
				scale = mArtMaxBounds.x / ArtImage.mainTexture.width;
			}
			else
			{
				scale = mArtMaxBounds.y / ArtImage.mainTexture.height;
			}

			ArtImage.width = (int)(ArtImage.mainTexture.width * scale);
			ArtImage.height = (int)(ArtImage.mainTexture.height * scale);

			ArtPageNumber.text = (mPage + 1) + "/" + mData.Count;
		}

		public void OnNextPageClickCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mPage++;

			if (mPage >= mData.Count)
			{
				mPage = 0;
			}

			ReloadImage(); 
		}

		public void OnPrevPageClickCallback(bool isDown, object userData)
		{
			UIManager.GetInstance().PlayGenericButtonClick();

			mPage--;

			if (mPage < 0)
			{
				mPage = mData.Count - 1;
			}

			ReloadImage();
		}

		/// <summary>
		/// Re-reads ownership, so newly owned art moves ahead of the placeholders. mPage is kept,
		/// so the same page number may now show a different image.
		/// </summary>
		public void Reset()
		{
			RecalculateData();
			ReloadImage();
		}

		/// <summary>
		/// WidthPadding and HeightPadding are per-side borders, doubled and removed from the
		/// texture size before the aspect and fullscreen fit, so fullscreen fits the inner area and
		/// the border spills past the screen. Windowed bounds grow by the padding in box units: a
		/// 1000-wide texture with 50 per side in an 800 box gives 800 + 100 * 800 / 1000 = 880 and
		/// a scale of 0.88.
		/// </summary>
		public void Update()
		{
			if (ArtImage.mainTexture != null)
			{
				int xPadding = 0;
				int yPadding = 0;

				if (mData[mPage] != null)
				{
					xPadding = mData[mPage].WidthPadding * 2;
					yPadding = mData[mPage].HeightPadding * 2;
				}

				float width = ArtImage.mainTexture.width - xPadding;
				float height = ArtImage.mainTexture.height - yPadding;

				float xMaxBounds = mArtMaxBounds.x + xPadding * mArtMaxBounds.x / ArtImage.mainTexture.width;
				float yMaxBounds = mArtMaxBounds.y + yPadding * mArtMaxBounds.y / ArtImage.mainTexture.height;

				float scale = 0.0f;
				float aspect = width / height;
				float screen_aspect = (float)Screen.width / (float)Screen.height;
				float ar = mArtMaxBounds.x / mArtMaxBounds.y;
				float uiRootHeight = Utils.GetUIRoot().manualHeight;
				float uiRootWidth = uiRootHeight * screen_aspect;

				if (mArtFullscreen)
				{
					if (aspect > screen_aspect)
					{
						scale = uiRootWidth / (float)width;
					}
					else
					{
						scale = uiRootHeight / (float)height;
					}

					ArtImage.transform.localPosition += (new Vector3(0.0f, 0.0f, -150.0f) - ArtImage.transform.localPosition) * 15.0f * Time.deltaTime;
					ArtFullscreenButton.size += (new Vector3(1920.0f, 1080.0f, 1.0f) - ArtFullscreenButton.size) * 15.0f * Time.deltaTime;
				}
				else
				{
					if (aspect > ar)
					{
						scale = xMaxBounds / ArtImage.mainTexture.width;
					}
					else
					{
						scale = yMaxBounds / ArtImage.mainTexture.height;
					}

					ArtImage.transform.localPosition += (mArtImageOriginalPos - ArtImage.transform.localPosition) * 15.0f * Time.deltaTime;
					ArtFullscreenButton.size += (new Vector3(ArtImage.width, ArtImage.height, 1.0f) - ArtFullscreenButton.size) * 15.0f * Time.deltaTime;
				}

				float opacity = mData[mPage] != null ? 1.0f : 0.25f;
				
				ArtImage.width += (int)((ArtImage.mainTexture.width * scale * opacity - ArtImage.width) * 15.0f * Time.deltaTime);
				ArtImage.height += (int)((ArtImage.mainTexture.height * scale * opacity - ArtImage.height) * 15.0f * Time.deltaTime);
			}


			if (MainPanel.gameObject.activeInHierarchy)
			{
				if (TintEnabled)
				{
					Tint.alpha += (0.75f - Tint.alpha) * 15.0f * Time.deltaTime;
				}
				else
				{
					Tint.alpha += (0.0f - Tint.alpha) * 15.0f * Time.deltaTime;
				}
			}

			// The main panel is forced to full alpha every frame.
			MainPanel.alpha = 1.0f;

		}






	} // End TabLevelArt


	/// <summary>
	/// Holds the first instance to run Awake; later instances do not replace it.
	/// </summary>
	private static EncyclopediaWindow sSingleton = null;

	public void Awake(){
		if(sSingleton == null){
			sSingleton = this;
		}
	}

	public static EncyclopediaWindow GetInstance(){
		return sSingleton;
	}

	/// <summary>
	/// Enemies and friends copy the Characters tab's panels, so index 0 must be fully built before
	/// 1 and 2. The scroll and level art tabs are wired after the character loop, and the window
	/// ends hidden until Open.
	/// </summary>
	public void Start()
	{
		EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);
		EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyRemoved", this);

		mUIRootGO = gameObject;
		mUIRootGO.transform.localPosition = new Vector3(0.0f, 5000.0f, 0.0f);

		GameObject centerAnchor = Utils.findChildRecurse(mUIRootGO, "_CenterAnchor");
		mScrollViewer = UIManager.GetInstance().GetScrollViewerWindow();

		mRootGO = Utils.findChildRecurse(centerAnchor, "EncyclopediaWindow");
		mRootGO.transform.localPosition = Vector3.zero;

		// All 5 Tabs
		mTabs = new GameObject[(int)Tab.kMax];
		mTabs[(int)Tab.Characters] = Utils.findChildRecurse(mRootGO, "Tab_Characters");
		mTabs[(int)Tab.Enemies] = Utils.findChildRecurse(mRootGO, "Tab_Enemies");
		mTabs[(int)Tab.Friends] = Utils.findChildRecurse(mRootGO, "Tab_Friends");
		mTabs[(int)Tab.LevelArt] = Utils.findChildRecurse(mRootGO, "Tab_LevelArt");
		mTabs[(int)Tab.Scrolls] = Utils.findChildRecurse(mRootGO, "Tab_Scrolls");

		// All five tabs start active; from then on Update switches each one on or off based on its
		// scroll position.
		for (int i = 0; i < (int)Tab.kMax; ++i)
		{
			mTabs[i].SetActive(true);
		}

		mTabs[(int)Tab.Characters].SetActive(true);

		 // Character Tabs
		mTabCharacters = new TabCharacters();
		mTabCharacters.mType = TabCharacters.Type.Characters;

		mTabEnemies = new TabCharacters();
		mTabEnemies.mType = TabCharacters.Type.Enemies;

		mTabFriends = new TabCharacters();
		mTabFriends.mType = TabCharacters.Type.Friends;

		 // Creates the three toggleable tabs (characters, enemies, friends)
		for (int i = 0; i < (int)TabCharacters.Type.kMax; ++i)
		{
			 GameObject rootGO = new GameObject();
			 rootGO = mTabs[i];
			
			TabCharacters characters = null;
			
			if (i == 0)
			{
				characters = mTabCharacters;
				
				characters.SelectPanel = Utils.findChildRecurse(rootGO, "SelectPanel");
				characters.InfoPanel = Utils.findChildRecurse(rootGO, "InfoPanel");
				
				characters.Data = EncyclopediaData.CharacterData;
				
				Utils.findChildRecurse(characters.SelectPanel, "TabLabel").GetComponent<UILabel>().text = "Legends";
			}
			else if(i == 1)
			{
				characters = mTabEnemies;
				
				// The clones copy tab 0's objects as they stand after its setup, with the info
				// panel inactive and only Lore active. worldPositionStays false keeps their local
				// layout under the new tab. Fields and callbacks below are re-looked-up within
				// each clone.
				characters.SelectPanel = GameObject.Instantiate(mTabCharacters.SelectPanel);
				characters.InfoPanel = GameObject.Instantiate(mTabCharacters.InfoPanel);
				characters.SelectPanel.transform.SetParent(rootGO.transform, false);
				characters.InfoPanel.transform.SetParent(rootGO.transform, false);
				
				characters.Data = EncyclopediaData.EnemyData;
				
				Utils.findChildRecurse(characters.SelectPanel, "TabLabel").GetComponent<UILabel>().text = "Enemies";
			}
			else if(i == 2)
			{
				characters = mTabFriends;
				
				characters.SelectPanel = GameObject.Instantiate(mTabCharacters.SelectPanel);
				characters.InfoPanel = GameObject.Instantiate(mTabCharacters.InfoPanel);
				characters.SelectPanel.transform.SetParent(rootGO.transform, false);
				characters.InfoPanel.transform.SetParent(rootGO.transform, false);
				
				characters.Data = EncyclopediaData.FriendData;
				
				Utils.findChildRecurse(characters.SelectPanel, "TabLabel").GetComponent<UILabel>().text = "Friends";
			}
		
			 // Select Buttons
			for (int j = 0; j < TabCharacters.kNumCharsPerPage; ++j)
			{
				characters.SelectCharButtons.Add(Utils.findChildRecurse(characters.SelectPanel, "Select" + (j + 1)));
				characters.SelectCharIcons.Add(Utils.findChildRecurse(characters.SelectCharButtons[j], "Icon").GetComponent<UISprite>());
				characters.SelectCharUnknowns.Add(Utils.findChildRecurse(characters.SelectCharButtons[j], "Icon_Q"));
			}
			
			characters.SelectPageNum = Utils.findChildRecurse(characters.SelectPanel, "SelectPageNum").GetComponent<UILabel>();
			
			characters.Character = Utils.findChildRecurse(characters.InfoPanel, "Character").GetComponent<UITexture>();
			characters.CharacterPanel = Utils.findChildRecurse(characters.InfoPanel, "CharacterPanel").GetComponent<UIPanel>();
			characters.CharacterButton = characters.Character.GetComponent<BoxCollider>();
			characters.CharacterOriginalPos = characters.Character.transform.localPosition;
			characters.CharacterOriginalSize = new Vector3(characters.Character.width, characters.Character.height, 1.0f);
			characters.CharacterUnknown = Utils.findChildRecurse(characters.InfoPanel, "Character_Q");
			characters.CharacterLabel = Utils.findChildRecurse(characters.InfoPanel, "CharacterLabel").GetComponent<UILabel>();
			
			characters.TabLore = Utils.findChildRecurse(characters.InfoPanel, "Tab_Lore");
			characters.LoreText = Utils.findChildRecurse(characters.InfoPanel, "LoreText").GetComponent<UILabel>();
			characters.mScrollBar = Utils.findChildRecurse(characters.InfoPanel, "ScrollBar").GetComponent<UIScrollBar>();
			// All three instances receive the same tint panel.
			characters.Tint = Utils.findChildRecurse(mRootGO, "TintPanel").GetComponent<UIPanel>();
			
			characters.TabArt = Utils.findChildRecurse(characters.InfoPanel, "Tab_Art");
			characters.ArtPanel = Utils.findChildRecurse(characters.TabArt, "ArtPanel").GetComponent<UIPanel>();
			characters.ArtImage = Utils.findChildRecurse(characters.TabArt, "ArtImage").GetComponent<UITexture>();
			characters.ArtNextPage = Utils.findChildRecurse(characters.TabArt, "NextPage");
			characters.ArtPrevPage = Utils.findChildRecurse(characters.TabArt, "PrevPage");
			characters.ArtPageNumber = Utils.findChildRecurse(characters.TabArt, "PageNum").GetComponent<UILabel>();
			characters.ArtFullscreenButton = characters.ArtImage.GetComponent<BoxCollider>();
			
			characters.TabStats = Utils.findChildRecurse(characters.InfoPanel, "Tab_Stats");
			characters.StatsArmor = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Armor"), "Label").GetComponent<UILabel>();
			characters.StatsHealth = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Health"), "Label").GetComponent<UILabel>();
			characters.StatsDamage = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Damage"), "Label").GetComponent<UILabel>();
			characters.StatsSpeed = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Speed"), "Label").GetComponent<UILabel>();
			characters.StatsRegen = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Regen"), "Label").GetComponent<UILabel>();
			characters.StatsCrit = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Crit"), "Label").GetComponent<UILabel>();
			characters.StatsLuck = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Luck"), "Label").GetComponent<UILabel>();
			characters.StatsCooldown = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabStats, "Stat_Cooldown"), "Label").GetComponent<UILabel>();
			characters.StatsPlayerOnly = Utils.findChildRecurse(characters.TabStats, "PlayerStats");
			
			characters.TabVanity = Utils.findChildRecurse(characters.InfoPanel, "Tab_Vanity");
			characters.VanityHelmetSprite = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Helmet"), "Icon").GetComponent<UISprite>();
			characters.VanityHelmetNameLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Helmet"), "Name").GetComponent<UILabel>();
			characters.VanityHelmetDescLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Helmet"), "Description").GetComponent<UILabel>();
			characters.VanityWeaponSprite = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Weapon"), "Icon").GetComponent<UISprite>();
			characters.VanityWeaponNameLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Weapon"), "Name").GetComponent<UILabel>();
			characters.VanityWeaponDescLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Weapon"), "Description").GetComponent<UILabel>();
			characters.VanityOutfitSprite = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Outfit"), "Icon").GetComponent<UISprite>();
			characters.VanityOutfitNameLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Outfit"), "Name").GetComponent<UILabel>();
			characters.VanityOutfitDescLabel = Utils.findChildRecurse(Utils.findChildRecurse(characters.TabVanity, "Outfit"), "Description").GetComponent<UILabel>();
			characters.VanityNextPage = Utils.findChildRecurse(characters.TabVanity, "NextPage");
			characters.VanityPrevPage = Utils.findChildRecurse(characters.TabVanity, "PrevPage");
			characters.VanityPageNumber = Utils.findChildRecurse(characters.TabVanity, "PageNum").GetComponent<UILabel>();
			
			// Initial slot visibility by data count; RecalculateAllKnownData recomputes it when
			// the window opens.
			for (int j = 0; j < TabCharacters.kNumCharsPerPage; ++j)
			{
				// If the index is greater than the total number of data available to show, remove them
				if (j < characters.Data.Count)
				{
					characters.SelectCharButtons[j].SetActive(true);
				}
				else
				{
					characters.SelectCharButtons[j].SetActive(false);
				}
			}
			
			 // Add Tabs to List
			characters.mTabs.Add(characters.TabLore);
			characters.mTabs.Add(characters.TabArt);
			characters.mTabs.Add(characters.TabStats);
			characters.mTabs.Add(characters.TabVanity);
			
			 // Reset alpha (all but Lore is disabled)
			for (int j = 1; j < (int)TabCharacters.Tab.kMax; ++j)
			{
				characters.mTabs[j].GetComponent<UIPanel>().alpha = 0.0f;
				characters.mTabs[j].SetActive(false);
			}
			
			characters.mCurrentTab = TabCharacters.Tab.Lore;
			characters.mTabs[(int)characters.mCurrentTab].SetActive(true);
			
			characters.TabArtButton = Utils.findChildRecurse(characters.InfoPanel, "Tab_Art_Btn");
			characters.TabArtButtonBG = Utils.findChildRecurse(characters.TabArtButton, "Background").GetComponent<UISprite>();
			ButtonScript script = characters.TabArtButton.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.TabArtCallback);
			
			characters.TabLoreButton = Utils.findChildRecurse(characters.InfoPanel, "Tab_Lore_Btn");
			characters.TabLoreButtonBG = Utils.findChildRecurse(characters.TabLoreButton, "Background").GetComponent<UISprite>();
			script = characters.TabLoreButton.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.TabLoreCallback);
			
			characters.TabStatsButton = Utils.findChildRecurse(characters.InfoPanel, "Tab_Stats_Btn");
			characters.TabStatsButtonBG = Utils.findChildRecurse(characters.TabStatsButton, "Background").GetComponent<UISprite>();
			script = characters.TabStatsButton.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.TabStatsCallback);
			
			characters.TabVanityButton = Utils.findChildRecurse(characters.InfoPanel, "Tab_Vanity_Btn");
			characters.TabVanityButtonBG = Utils.findChildRecurse(characters.TabVanityButton, "Background").GetComponent<UISprite>();
			script = characters.TabVanityButton.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.TabVanityCallback);
			
			script = Utils.findChildRecurse(characters.InfoPanel, "Back_Btn").GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.BackCallback);
			
			script = characters.ArtNextPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.ArtNextPageCallback);
			
			script = characters.ArtPrevPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.ArtPrevPageCallback);
			
			script = characters.VanityNextPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.VanityNextPageCallback);
			
			script = characters.VanityPrevPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.VanityPrevPageCallback);
			
			characters.SelectNextPage = Utils.findChildRecurse(characters.SelectPanel, "SelectNextPage");
			script = characters.SelectNextPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.SelectNextPageCallback);
			
			characters.SelectPrevPage = Utils.findChildRecurse(characters.SelectPanel, "SelectPrevPage");
			script = characters.SelectPrevPage.GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.SelectPrevPageCallback);
			
			 // Callback for fullscreening View Art
			script = characters.ArtImage.GetComponent<ButtonScript>();
			script.ClickCallback = new ButtonScript.OnClickCallback(characters.ArtFullScreenPageCallback);
			
			 // Callback for fullscreening the Character portrait
			script = characters.Character.GetComponent<ButtonScript>();
			script.ClickCallback = new ButtonScript.OnClickCallback(characters.CharacterFullScreenPageCallback);
			
			// UserData is the slot index that SelectedCharCallback turns into an entry index.
			for (int j = 0; j < characters.SelectCharButtons.Count; ++j )
			{
				script = characters.SelectCharButtons[j].GetComponent<ButtonScript>();
				script.MouseUpCallback = new ButtonScript.OnClickCallback(characters.SelectedCharCallback);
				script.UserData = j;
			}
			
			characters.SelectPanel.SetActive(true);
			characters.InfoPanel.SetActive(false);

			// Enemies and friends have no Stats or Vanity sub-tab buttons and hide the player-only
			// stats block.
			if (i == 0)
			{
				// PlayerOnly
			}
			else if (i == 1)
			{
				// EnemyOnly
				characters.TabStatsButton.SetActive(false);
				characters.TabVanityButton.SetActive(false);
				characters.StatsPlayerOnly.SetActive(false);
			}
			else if (i == 2)
			{
				// FriendOnly
				characters.TabStatsButton.SetActive(false);
				characters.TabVanityButton.SetActive(false);
				characters.StatsPlayerOnly.SetActive(false);
			}

			// Runs last because it reads Data and ArtImage, both assigned above.
			characters.Init();
		}

		 // Scrolls
		mTabScrolls = new TabScrolls();

		mTabScrolls.SelectPanel = Utils.findChildRecurse(mTabs[(int)Tab.Scrolls], "SelectPanel");
		mTabScrolls.ScrollPanel = Utils.findChildRecurse(mTabs[(int)Tab.Scrolls], "ScrollPanel");

		// Each scroll button carries its slot index 0 to 3 as UserData.
		for (int i = 0; i < TabScrolls.kNumScrollsPerPage; ++i)
		{
			mTabScrolls.SelectButtons.Add(Utils.findChildRecurse(mTabScrolls.SelectPanel, "Select" + (i + 1)));
			mTabScrolls.SelectIcons.Add(Utils.findChildRecurse(mTabScrolls.SelectButtons[i], "Icon").GetComponent<UISprite>());
			mTabScrolls.SelectIconUnknowns.Add(Utils.findChildRecurse(mTabScrolls.SelectButtons[i], "Icon_q").GetComponent<UISprite>());

			ButtonScript script = mTabScrolls.SelectButtons[i].GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(mTabScrolls.SelectedCallback);
			script.UserData = i;
		}

		mTabScrolls.SelectPageNum = Utils.findChildRecurse(mTabScrolls.SelectPanel, "SelectPageNum").GetComponent<UILabel>();

		mTabScrolls.ScrollImage = Utils.findChildRecurse(mTabScrolls.ScrollPanel, "Image").GetComponent<UITexture>();
		// The text labels are looked up from the window root rather than from the scroll panel.
		mTabScrolls.ScrollText1 = Utils.findChildRecurse(mRootGO, "ScrollText_1").GetComponent<UILabel>();
		mTabScrolls.ScrollText2 = Utils.findChildRecurse(mRootGO, "ScrollText_2").GetComponent<UILabel>();

		{
			ButtonScript script = Utils.findChildRecurse(mTabScrolls.ScrollPanel, "BackButton").GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(mTabScrolls.BackCallback);
		}

		{
			ButtonScript script = Utils.findChildRecurse(mTabScrolls.SelectPanel, "SelectNextPage").GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(mTabScrolls.SelectNextPageCallback);
		}

		{
			ButtonScript script = Utils.findChildRecurse(mTabScrolls.SelectPanel, "SelectPrevPage").GetComponent<ButtonScript>();
			script.MouseUpCallback = new ButtonScript.OnClickCallback(mTabScrolls.SelectPrevPageCallback);
		}

		mTabScrolls.Data = EncyclopediaData.ScrollsData;

		// The voice-over AudioSource sits on the same "Image" object as the scroll texture.
		mTabScrolls.AudioVoiceOver = Utils.findChildRecurse(mTabScrolls.ScrollPanel, "Image").GetComponent<AudioSource>();

		// Needs ScrollImage, both text labels and ScrollPanel assigned; Data is set above for
		// later calls.
		mTabScrolls.Init();

		 // Level Art
		mTabLevelArt = new TabLevelArt();

		mTabLevelArt.MainPanel = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "MainPanel").GetComponent<UIPanel>();
		mTabLevelArt.ArtPanel = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "ArtPanel").GetComponent<UIPanel>();
		mTabLevelArt.ArtImage = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "ArtImage").GetComponent<UITexture>();
		mTabLevelArt.ArtPageNumber = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "PageNum").GetComponent<UILabel>();
		mTabLevelArt.ArtFullscreenButton = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "ArtImage").GetComponent<BoxCollider>();
		mTabLevelArt.Tint = Utils.findChildRecurse(mRootGO, "TintPanel").GetComponent<UIPanel>();
		
		ButtonScript script2 = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "ArtImage").GetComponent<ButtonScript>();
		script2.ClickCallback = new ButtonScript.OnClickCallback(mTabLevelArt.ArtFullScreenPageCallback);
		
		script2 = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "NextPage").GetComponent<ButtonScript>();
		script2.MouseUpCallback = new ButtonScript.OnClickCallback(mTabLevelArt.OnNextPageClickCallback);
		
		script2 = Utils.findChildRecurse(mTabs[(int)Tab.LevelArt], "PrevPage").GetComponent<ButtonScript>();
		script2.MouseUpCallback = new ButtonScript.OnClickCallback(mTabLevelArt.OnPrevPageClickCallback);
		
		// Reads level art ownership immediately.
		mTabLevelArt.Init();
		
		Hide();
	}

	/// <summary>
	/// Records the requested tab and resets every tab object, sending each back to its grid or
	/// first view.
	/// </summary>
	public void OpenTab(Tab tab)
	{
		mCurrentTab = tab;
		mTabCharacters.Reset();
		mTabEnemies.Reset();
		mTabFriends.Reset();
		mTabLevelArt.Reset();
		mTabScrolls.Reset();
	}

	/// <summary>
	/// Shows the window and hides the HUD. A network client is disconnected when it opens. Enemy
	/// and friend data is sorted before the grids are recomputed, so page contents follow the
	/// sorted order.
	/// </summary>
	public void Open()
	{
		Show();

		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

		mRootGO.SetActive(true);
		if (Network.peerType == NetworkPeerType.Client)
		{
			GameSingletons.GetInstance().GetClientServer().DisconnectClient();
		}
		mIsShowing = true;

		EncyclopediaData.SortEnemiesAndFriends();

		mTabCharacters.RecalculateAllKnownData();
		mTabEnemies.RecalculateAllKnownData();
		mTabFriends.RecalculateAllKnownData();
	}

	private void OnCloseCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		Close();
	}

	/// <summary>
	/// Tabs are repositioned before each tab's Update, then any tab farther than 99% of the
	/// parchment width from centre is deactivated and the rest are activated.
	/// </summary>
	public void Update()
	{
		for (int i = 0; i < (int)EncyclopediaWindow.Tab.kMax; ++i)
		{
			mTabs[i].transform.localPosition = new Vector3(mScrollViewer.GetTabPositionEncyclopedia((Tab)i), mTabs[i].transform.localPosition.y, 0);
		}

		mTabCharacters.Update();
		mTabEnemies.Update();
		mTabFriends.Update();
		mTabLevelArt.Update();
		mTabScrolls.Update();

		for (int i = 0; i < (int)EncyclopediaWindow.Tab.kMax; ++i)
		{
			float pos = mScrollViewer.GetTabPositionEncyclopedia((Tab)i);

			if (Mathf.Abs(pos) > mScrollViewer.mParchmentWidth * 0.99f)
			{
				mTabs[i].SetActive(false);
			}
			else
			{
				mTabs[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Resetting releases the tabs' loaded textures before UnloadUnusedAssets frees anything no
	/// longer referenced; toy UI is re-enabled afterward.
	/// </summary>
	public void Close()
	{
		mTabCharacters.Reset();
		mTabEnemies.Reset();
		mTabFriends.Reset();
		mTabLevelArt.Reset();
		mTabScrolls.Reset();

		Hide();
		mIsShowing = false;

		Resources.UnloadUnusedAssets();

		ToyManager.GetInstance().EnableUI(true);
	}

	/// <summary>
	/// Closes the window when a screen fade-out finishes.
	/// </summary>
	private void OnScreenFadeOutCompleted(object userData)
	{
		Close();
	}

	/// <summary>
	/// Guarded because mUIRootGO is only set in Start.
	/// </summary>
	public void Hide()
	{
		if (mUIRootGO != null)
		{
			mUIRootGO.SetActive(false);
		}
	}

	public void Show()
	{
		if (mUIRootGO != null)
		{
			mUIRootGO.SetActive(true);
		}
	}

	/// <summary>
	/// Toy removal hides the window whether or not it is open. Placement shows it again only while
	/// mIsShowing is set, so a closed window stays hidden.
	/// </summary>
	public void OnEvent(string eventString, string userData)
	{
		if (eventString == "Runtime_ToyManager_ToyRemoved")
		{
			Hide();
		}
		else if (eventString == "Runtime_ToyManager_ToyPlaced" && mIsShowing)
		{
			Show();
		}
	}
}
