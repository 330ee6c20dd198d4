/*
 * Launches projectiles from LaunchPosition toward random points around TargetPosition every
 * LaunchInterval seconds. Launching is gated by a trigger switch when Triggered is set, by one
 * event when EventDriven is set, and is otherwise active from Start. Each launch spawns the
 * projectile, feeds its HitBox the weapon built in Start, randomizes its scale and gives its
 * Rigidbody a lobbed launch velocity.
 */
using UnityEngine;

public class ProjectileLauncher : Triggerable, IEventListener {

	// Attributes
  public bool Triggered = false;

  public bool EventDriven = false;
  public string EventName;

  public float LaunchInterval;
  public GameObject LaunchFx;

  public float MinLobHeight = 3f;
  public float MaxLobHeight = 6f;

  public float MinScale = 1f;
  public float MaxScale = 1f;

  public bool ApplyTorque = true;

  /// <summary>
  /// With -1 the launcher fires forever. A positive count drops by one per launch and stops at 0,
  /// and 0 launches nothing.
  /// </summary>
  public int ProjectileCount = -1;
  public GameObject Projectile;
  public Transform LaunchPosition;
  public Transform TargetPosition;
  public float RadiusAroundTarget;

  public string ProjectileAttackId;
  public Weapon.eType ProjectileWeaponType;

  private float mfTimer;
  private bool mbTriggered;
  private bool mbEventFired;

  private Weapon mWeapon;

	// Use this for initialization
	void Start () {
    AttackInfo attackInfo = AttackInfo.GetAttackInfo(ProjectileAttackId);
    mWeapon = new Weapon(attackInfo, ProjectileWeaponType, null, string.Empty, 0, null, null);

    // The first launch comes one full interval after Start.
    mfTimer = LaunchInterval;

    if (!Triggered)
    {
      mbTriggered = true;
    }

    if (EventDriven)
    {
      EventManager.GetInstance().AddListener(EventName, this);
    }
	}
	
	// Update is called once per frame
	void Update () {
    if (!EventDriven)
    {
      if (mbTriggered)
      {
        if (ProjectileCount > 0 || ProjectileCount == -1)
        {
          mfTimer -= Time.deltaTime;

          if (mfTimer <= 0.0f)
          {
            // The timer resets instead of carrying the overshoot, so intervals shorter than a
            // frame fire once per frame.
            mfTimer = LaunchInterval;

            launchProjectile();
          }
        }
      }
    }
    else
    {
      // Once the event fires, launching never stops, because nothing in this class clears
      // mbEventFired.
      if (mbEventFired)
      {
        if (ProjectileCount > 0 || ProjectileCount == -1)
        {
          mfTimer -= Time.deltaTime;

          if (mfTimer <= 0.0f)
          {
            mfTimer = LaunchInterval;

            launchProjectile();
          }
        }
      }
    }
	}

  /// <summary>
  /// LaunchPosition and TargetPosition are used without checks, so both must be assigned.
  /// </summary>
  private void launchProjectile()
  {
    if (LaunchFx != null)
    {
      Utils.spawnOneShotPrefab(LaunchFx, LaunchPosition.position, 2f);
    }

    if (Projectile != null)
    {
      GameObject projectile = Utils.spawnOneShotPrefab(Projectile, LaunchPosition.position, Vector3.zero, 0f);

      HitBox hitbox = projectile.GetComponent<HitBox>();
      if (hitbox != null)
      {
        hitbox.SetDataFromWeapon(mWeapon, null);
        hitbox.enable();
      }

      float randomScale = Random.Range(MinScale, MaxScale);
      Vector3 scale = new Vector3(randomScale, randomScale, randomScale);
      projectile.transform.localScale = scale;

      EnemyProjectile enemyProjectile = projectile.GetComponent<EnemyProjectile>();
      if (enemyProjectile != null)
      {
        enemyProjectile.SetWeaponID(ProjectileAttackId);
      }

      Rigidbody body = projectile.GetComponent<Rigidbody>();
      if (body != null)
      {
        Vector3 targetPos = Utils.randomPointAroundCenterXZ(TargetPosition.position, RadiusAroundTarget);
        Vector3 parabolicVelocity = computeParabolicVelocity(LaunchPosition.position,
                                                             targetPos,
                                                             Random.Range(MinLobHeight, MaxLobHeight),
                                                             Physics.gravity);
        body.AddForce(parabolicVelocity, ForceMode.VelocityChange);

        if (ApplyTorque)
        {
          float velocity = parabolicVelocity.magnitude;
          body.AddTorque(LaunchPosition.right * velocity);
        }
      }

      if (ProjectileCount > 0)
      {
        ProjectileCount--;
      }
    }
  }

  private Vector3 computeParabolicVelocity(Vector3 startPos, Vector3 endPos, float lobHeight, Vector3 gravity)
  {
    // http://en.wikipedia.org/wiki/Trajectory

    float dt = Time.fixedDeltaTime;
    // Works in fixed steps. n is the number of steps per second and h = lobHeight * n steps, so
    // lobHeight acts as the flight time in seconds. Solving end = start + h*v + h(h+1)/2 * g*dt²
    // for the per-step displacement v, then dividing by dt, gives the launch velocity. With dt
    // 0.02 and lobHeight 3, n is 50 and h is 150, and with gravity -9.81 the result is (end -
    // start)/3 plus 14.81 upward.
    float n = Mathf.Ceil(1.0f/dt);

    float h = lobHeight * n;

    Vector3 f = dt * dt * gravity;

    Vector3 v0 = ((startPos + ((h*h + h)*f/2.0f)) - endPos) * (-1.0f/h);
    v0 /= dt;

    return v0;
  }

  public void OnEvent(string eventString, string userData)
  {
    mbEventFired = true;
  }

  public override void OnTriggerSwitchEnter() {
    Debug.Log ("IN HERE");
    mbTriggered = true;
  }

  public override void OnTriggerSwitchExit() {
    mbTriggered = false;
  }

  public override NetworkView GetNetworkView() {
    return null;
  }
}
