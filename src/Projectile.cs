/*
 * Base for projectile components. Awake caches the HitBox, and CopyWeaponData looks up the weapon
 * for an attack ID and pushes it with aggregate stats into that HitBox. The setters hold owner,
 * target, offset and direction for subclasses, and OnDie spawns the destroy prefab at the current
 * position.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
  public GameObject mProjectileOnDestroyPrefab = null;

  public Vector3 mLocalSpinRate;
  public float mfSoftKillTime;
  public bool mbHideMeshOnSoftKill;

  protected Transform mOwner;
	protected Transform mTarget;
  protected Vector3 mTargetOffset;
  
	protected string mWeaponID;
  protected HitBox mHitBox;
  protected Weapon mWeapon;

	protected Vector3 mDir;

  protected virtual void Awake()
  {
    mHitBox = gameObject.GetComponent<HitBox>();
  }
	
	// Use this for initialization
	protected virtual void Start () {
  }
	
	// Update is called once per frame
  protected virtual void Update() {
  }

  protected virtual void OnDie() {
    if (mProjectileOnDestroyPrefab != null)
    {
      Utils.spawnOneShotPrefab(mProjectileOnDestroyPrefab, transform.position, Vector3.zero, 0.0f);
    }
  }

  public virtual void Show() {
    if (!gameObject.activeSelf) {
      gameObject.SetActive(true);
    }
  }

  public virtual void Hide() {
    if (gameObject.activeSelf) {
      gameObject.SetActive(false);
    }
  }
  
  public void SetWeaponID(string weaponID)
  {
    mWeaponID = weaponID;
  }

  public virtual Vector3 getDir() {
		return mDir;
	}
	
	public virtual void setOwner(Transform owner) {
		mOwner = owner;
	}

	public virtual Transform getOwner() {
		return mOwner;
	}
	
	public void setTarget(Transform target) {
		mTarget = target;
	}

  public void setTargetOffset(Vector3 offset) {
    mTargetOffset = offset;
  }
	
	public Weapon.eType getWeaponType() {
		// Reports kNone until CopyWeaponData has set a weapon.
		return mWeapon == null ? Weapon.eType.kNone : mWeapon.meType;
  }

  /// <summary>
  /// Subclasses override this to report repeat damage; the base answers false.
  /// </summary>
  public virtual bool causesRepeatDamage() {
    return false;
  }

  public virtual void CopyWeaponData(string attackID, StatAttribute.AggregateData aggregateData)
  {
    mWeaponID = attackID;
    
    Weapon weapon = Weapon.GetWeaponReadOnly(attackID);
    mWeapon = weapon;

    // Without a HitBox, only the attack ID and weapon are stored.
    if (mHitBox != null)
    {
      mHitBox.SetDataFromWeapon(weapon, aggregateData);
    }
  }

  /// <summary>
  /// Adds mLocalSpinRate degrees per second to the local Euler angles: a rate of (0, 360, 0) over a
  /// 0.5 second frame turns 180 degrees about Y.
  /// </summary>
  protected void applyLocalSpin() {
    Vector3 rot = this.transform.localEulerAngles;
    rot += (mLocalSpinRate * Time.deltaTime);

    this.transform.localEulerAngles = rot;
  }
}
