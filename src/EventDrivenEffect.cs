using UnityEngine;

/// <summary>
/// Starts and stops child particle systems and composite effects when named events fire or a player
/// enters the trigger, with optional auto-stop and self-destruct.
/// </summary>
public class EventDrivenEffect : Triggerable, IEventListener {


	public string StartOnEvent;
    public string StopOnEvent;

    // turn off effect after a delay.  disabled if <= 0
	public float AutoStopDelay;

    // optional delay to control when effect is destroyed
	public string DestroyOnEvent;
    public float DestroyDelay;

    // sound effect control
    public string SoundEffect;
    public float SoundRange = -1f;

    // sound is played as a 2d sound in game mode
    public bool PlayAs2DSound;

    // filter to only trigger when the event comes from a certain hitbox controller (like a player).
    // events need to be formatted with the gameobject instance id as a postfix
    public HitBoxController OnlyEventsFrom;

    // internal data
    private ParticleSystem[] mParticles;
    private CompositeEffect[] mEffects;
    private float mfTimer;
	
	// Use this for initialization
	void Start () {
        // The postfix is appended once here, before registering, so listeners and removal use the
        // same suffixed names; the sender must append the same instance id.
        if (OnlyEventsFrom != null)
        {
            string postFix = OnlyEventsFrom.gameObject.GetInstanceID().ToString();

            if (!string.IsNullOrEmpty(StartOnEvent) )
                StartOnEvent += postFix;
            if (!string.IsNullOrEmpty(StopOnEvent))
                StopOnEvent += postFix;
            if (!string.IsNullOrEmpty(DestroyOnEvent))
                DestroyOnEvent += postFix;
        }

        // Passing true also collects effects on inactive children, so effects that start disabled
        // still play.
        mParticles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        mEffects = gameObject.GetComponentsInChildren<CompositeEffect>(true);

        // Registration comes after the names are suffixed; registering first would listen on the
        // unsuffixed names.
        RegisterEvents();
	}

    // Update is called once per frame
    void Update()
    {

        if (mfTimer > 0f)
        {
            mfTimer -= Time.deltaTime;
            // The timer is clamped to zero so Update stops counting and stopFx runs only once per
            // auto-stop.
            if (mfTimer <= 0f)
            {
                mfTimer = 0f;
                stopFx();
            }
        }
    	
	}

    void OnDestroy()
    {
        RemoveEvents();
    }

    void RegisterEvents()
    {
        EventManager.GetInstance().AddListener(StartOnEvent, this);
        EventManager.GetInstance().AddListener(StopOnEvent, this);
        EventManager.GetInstance().AddListener(DestroyOnEvent, this);
    }

    void RemoveEvents()
    {
        EventManager.GetInstance().RemoveListener(StartOnEvent, this);
        EventManager.GetInstance().RemoveListener(StopOnEvent, this);
        EventManager.GetInstance().RemoveListener(DestroyOnEvent, this);
    }

    public void OnEvent(string eventString, string userData)
    {
        // invalid state
        if (this == null || gameObject == null)
            return;

		// These checks are not exclusive: if two fields hold the same event, one event can start,
		// stop and destroy in that order.
		if (StartOnEvent == eventString)
        {
			startFx();
			
			// if event specifies auto-stop, start it up
			if(AutoStopDelay > 0)
			{
				// A repeated start event resets the timer, so the stop is pushed back rather than
				// stacked.
				mfTimer = AutoStopDelay;
			}
		}
		if (StopOnEvent == eventString)
        {
			stopFx();
		}
		
		// perform self-destruct
		if(DestroyOnEvent == eventString)
		{
			// Listeners are removed at once, not after DestroyDelay, so no more events reach this
			// object while it waits to be destroyed.
			RemoveEvents();
			if(this != null)
			{
				DestroyObject(gameObject, DestroyDelay);
			}
			
		}
	}

    // triggerable overrides...

    public override void OnTriggerSwitchPlayerEnter( GameObject obj, ToyManager.eToy toyType)
    {
        startFx();

        // if event specifies auto-stop, start it up
        if (AutoStopDelay > 0)
        {
            mfTimer = AutoStopDelay;
        }
    }

    public override NetworkView GetNetworkView()
    {
        return null;
    }
    

    void startFx()
    {
        if (mParticles != null)
        {
            foreach (ParticleSystem particle in mParticles)
            {
                if (particle != null)
                {
                    // fix sprite position bug
                    particle.transform.localPosition = particle.transform.localPosition;
                    // A tiny simulate step before Play starts the system from a fresh state.
                    particle.Simulate(0.005f, true);
                    particle.Play();
                }
            }
        }

        Vector3 hitPoint = this.transform.position;

        if (mEffects != null)
        {
            foreach (CompositeEffect effect in mEffects)
            {
                if (effect != null)
                {

                    // The effect is anchored at this object's position, facing world forward, at
                    // full scale.
                    effect.start(0f, transform, transform, hitPoint, Vector3.forward, 1.0f);
                }
            }
        }

        // play a sound
        if (this.SoundEffect != null && this.SoundEffect.Length > 0)
        {
            if (PlayAs2DSound)
            {
                // SoundRange keeps its default of -1 unless set in the inspector.
                SoundBank.playSound2d(hitPoint, this.SoundEffect, 1.0f, SoundRange, false);
            }
            else
            {
                SoundBank.playSound(hitPoint, this.SoundEffect, 1.0f, SoundRange, false);
            }
        }
    }

    void stopFx()
    {
        if (mParticles != null)
        {
            foreach (ParticleSystem particle in mParticles)
            {
                if (particle != null)
                {
                    particle.Stop();
                }
            }
        }

        if (mEffects != null)
        {
            foreach (CompositeEffect effect in mEffects)
            {
                if (effect != null)
                {
                    effect.stop(0f);
                }
            }
        }
    }


}
