/*
 * Runs a toy's intro sequence. initialize stores the animator and objects and hides the toy model;
 * begin shows the model, spawns the start effect, plays the sound and picks a name glow; Update
 * then ticks the animation delay, the glow fade and the finish callback. With AutoStart set, Awake
 * creates Utils and EventManager if they are missing, Start calls initialize, and Update calls
 * begin after AutoStartDelay. The start event goes out once, on the first Update where AutoStart
 * is false.
 */
using UnityEngine;

public class IntroScript : MonoBehaviour {
  public delegate void IntroSequenceFinishedCallback(IntroScript introScript);

  private const string kIntroStartEvent = "ToyIntroStartEvent";

  public ToyManager.eToy         ToyType;
  public Animator                Animator;
  public GameObject              ToyModel;
  public GameObject              StartFxPrefab;
  public Vector3                 StartFxOffset;
  public GameObject              RunFxPrefab;
  public Vector3                 RunFxOffset;
  public string                  CharacterNameObject;
  public bool                    AutoStart;
  public float                   AutoStartDelay;
  public string                  SoundName;
  public float                   AnimationDelay;

  private bool mbSendIntroStartEvent = true;
  private GameObject ToyGO;
  private GameObject NameGO;

  private CompositeEffect mStartFx = null;
  private CompositeEffect mRunFx = null;

  private GameObject mNameGlowGO = null;
  private float mAlphaT = 0f;
  private float mCallbackDelay = 1.0f;
  private bool mbTired = false;

  private IntroSequenceFinishedCallback introDoneCallback;

  private bool mBegin = false;

  protected Camera mIntroCamera;

  private void Awake()
  {
    // Update sends through EventManager and begin spawns through Utils, so both must exist.
    if (AutoStart)
    {
      if (Utils.GetOneShotPrefabRootGO() == null)
      {
        Utils.Initialize();
      }

      if (EventManager.GetInstance() == null)
      {
        gameObject.AddComponent<EventManager>();
      }
    }
  } 

	// Use this for initialization
	public virtual void Start () {
    if (AutoStart)
    {
      Animator animator = GetComponentInChildren<Animator>();
      // ToyGO and NameGO pass their current values, which are null unless set earlier, and no
      // intro camera is given.
      initialize(animator, ToyGO, NameGO, null);
    }

    if (AnimationDelay > 0.0f)
    {
    }
  }

  public virtual void initialize(Animator animator, GameObject toyGO, GameObject nameGO, Camera introCam)
  {
    Animator = animator;
    ToyGO = toyGO;
    NameGO = nameGO;

    mIntroCamera = introCam;

    if (ToyModel != null)
    {
      ToyModel.SetActive(false);
    }
  }

  private void autostart()
  {
    begin(null);
    // Clearing AutoStart stops the countdown, so the next Update sends the start event.
    AutoStart = false;
  }

  public virtual void begin(IntroSequenceFinishedCallback introDoneCallback)
  {
    this.introDoneCallback = introDoneCallback;

    if (ToyModel != null)
    {
      ToyModel.SetActive(true);
    }

    if (Animator == null)
    {
      Animator = gameObject.GetComponent<Animator>();
    }

    // The mStartFx check spawns the start effect at most once per instance, even if begin is
    // called again.
    if (StartFxPrefab != null && mStartFx == null)
    {
      GameObject startFxGO = Utils.spawnOneShotPrefabWithParent(StartFxPrefab, transform, Vector3.zero, Vector3.zero, 0.0f);

      if (startFxGO != null)
      {
        startFxGO.layer = LayerMask.NameToLayer("Default");

        mStartFx = startFxGO.GetComponent<CompositeEffect>();

        if (mStartFx != null)
        {
          mStartFx.init();
          mStartFx.start(0.0f, transform, transform, StartFxOffset, Vector3.zero, 1.0f);
        }
      }
    }

    if (SoundName != null && SoundName.Length > 0)
    {
      SoundBank.playSound2d(Vector3.zero, SoundName, 1.0f, -1.0f, false);
    }

    // Only the Rama toy gets a fading name glow, and mAlphaT restarts its fade.
    if (ToyType == ToyManager.eToy.Rama && NameGO != null)
    {
      mNameGlowGO = Utils.findChildRecurse(NameGO, CharacterNameObject);
      mAlphaT = 0.0f;
    }
  }
	
	// Update is called once per frame
	public virtual void Update () {
    // This uses unscaled time. Once the delay runs out, the intro trigger is set again every frame
    // until SetTiredAnim sets mbTired.
    AnimationDelay -= Time.unscaledDeltaTime;

    if (AnimationDelay <= 0.0f && !mbTired)
    {
      Animator.SetTrigger("intro_anim");
    }

    if (AutoStart)
    {
      AutoStartDelay -= Time.deltaTime;

      if (AutoStartDelay <= 0.0f)
      {
        autostart();
      }
    }
    else if (mbSendIntroStartEvent)
    {
      EventManager.GetInstance().TriggerEvent(kIntroStartEvent, string.Empty);

      mbSendIntroStartEvent = false;
    }

    if (mNameGlowGO != null)
    {
      mAlphaT += Time.deltaTime;

      // Lerp clamps mAlphaT to 0..1, so alpha ramps over one second and then snaps back to 0; at
      // 60 frames per second, one pulse is about 60 frames.
      float fAlpha = Mathf.Lerp(0.0f, 1.0f, mAlphaT);

      Utils.setObjectAlpha(mNameGlowGO, fAlpha);

      if (fAlpha == 1.0f)
      {
        mAlphaT = 0.0f;
      }
    }

    // Waits for layer 0 to reach intro_end plus mCallbackDelay seconds, then fires once.
    // mCallbackDelay is never reset, so a later callback fires on its first intro_end frame.
    if (Animator.GetCurrentAnimatorStateInfo(0).IsName("intro_end") && introDoneCallback != null)
    {
      mCallbackDelay -= Time.unscaledDeltaTime;

      if (mCallbackDelay <= 0.0f)
      {
        introDoneCallback(this);
        introDoneCallback = null;
      }
    }
	}

  public void SetTiredAnim()
  {
    Animator.SetTrigger("tired_anim");
    mbTired = true;
  }

  public void SetIntroCam(Camera camera)
  {
    mIntroCamera = camera;
  }
}
