/*
 * Drives a player-fired projectile that sits still, flies straight, optionally keeping its height
 * above ground, or follows a cubic Bezier path, counting mfDuration down each frame. One of
 * launchStatic, launch or launchCurvedPath must run first to set duration, path and damage; Update
 * does nothing while mfDuration is zero. When time runs out, the ground is reached, or, with
 * mbDestroyOnTouch, an enemy, smashable or dead object is touched, it can spawn a shockwave, rain
 * smaller projectiles on nearby targets and play a death effect. destroy() then marks it dead and
 * removes it, optionally after a soft-kill delay.
 */
using UnityEngine;

public class PlayerProjectile : Projectile {
    public bool mbDestroyOnTouch = true;
    public Vector3 mDeathFxOffset = Vector3.zero;


    public GameObject mStartFxPrefab;
    public GameObject mDeathFxPrefab;

    // normal shockwave prefab
    public GameObject mShockwavePrefab;
    public float mfShockwaveStartSize;
    public float mfShockwaveEndSize;
    public float mfShockwaveSpin;
    public float mfShockwaveDuration;
    public int miShockwaveDamage;
    public string mShockwaveSfx;
    public Vector3 mShockwaveOffset = Vector3.zero;
    public GameObject mShockwaveFx;

    public GameObject mRainDownProjectilePrefab;
    public int miRainDownProjectileDamage;
    public float mfRainDownRadius;
    public float mfRainDownProjectileSpeed;


    /// <summary>
    /// Read only on expiry in Update; touch kills never rain down.
    /// </summary>
    public bool mbRaindownUponReachingTarget;
    public int miDamage;
    /// <summary>
    /// Returned by causesRepeatDamage.
    /// </summary>
    public bool mbRepeatDamage;
    public bool mbDestroyOnGroundCollision;
    public bool mbSpawnShockwaveAtGroundPos;

    /// <summary>
    /// Straight flight then keeps the height above ground that launch measured at the start point.
    /// </summary>
    public bool mbMaintainHeightFromGround;

    /// <summary>
    /// Scale runs from mStartScale to mEndScale as the duration counts down.
    /// </summary>
    public bool mbAnimateScale;
    public Vector3 mStartScale;
    public Vector3 mEndScale;

    /// <summary>
    /// Only used during a soft kill in destroy().
    /// </summary>
    public bool mbFadeOut;



    public bool mbSpawnShockwaveOnDeath;

    /// <summary>
    /// The launch end point reduced to x and y by the Vector2 cast.
    /// </summary>
    protected Vector2 mTargetPos;
    protected float mfSpeed;
    /// <summary>
    /// Seconds remaining, counted down in Update; nothing moves once it reaches zero.
    /// </summary>
    protected float mfDuration;
    /// <summary>
    /// Set by destroy(); stops Update and further trigger hits during a soft-kill delay.
    /// </summary>
    protected bool mbDestroyed = false;

    /// <summary>
    /// Set by the launch methods or spawnShockwaveOnDeath; makes expiry spawn a shockwave.
    /// </summary>
    protected bool mbExplodeUponReachingTarget;

    /// <summary>
    /// Set only by launchCurvedPath; Update then evaluates the curve instead of moving along mDir.
    /// </summary>
    protected bool mbCurve;
    /// <summary>
    /// Denominator for curve and scale progress.
    /// </summary>
    protected float mfTotalDuration;
    protected Vector3 mCurveStart;
    protected Vector3 mCurveEnd;
    protected Vector3 mCurveControlPoint1;
    protected Vector3 mCurveControlPoint2;

    protected float mfHeightFromGround;

    protected override void Start() {
    }

    protected override void Update() {
        // Runs only after a launch has set a positive duration and before destroy(), so the death
        // branch at the end fires once, in the frame the countdown crosses zero.
        if (mfDuration > 0 && !mbDestroyed) {
            mfDuration -= Time.deltaTime;

            Vector3 pos = transform.localPosition;

            // With a target the projectile re-aims every frame; on a curve only the end point's x
            // and z follow the target, and the original end height is kept.
            if(mTarget != null) {
                Vector3 currentTargetPos = mTarget.position;

                mDir = Utils.direction(pos, mTarget.position);

                transform.LookAt(mTarget);

                if(mbCurve) {
                    float origY = mCurveEnd.y;
                    mCurveEnd = currentTargetPos;
                    mCurveEnd.y = origY;
                }
            }

            // Example: a total of 2 s with 0.5 s left gives t = 1 - 0.5/2 = 0.75. Clamping the
            // remaining time at zero keeps t at most 1 on the last frame, so the projectile
            // finishes exactly on mCurveEnd.
            if (mbCurve) {
                mfDuration = Mathf.Max(mfDuration, 0);
                float t = 1 - ( mfDuration / mfTotalDuration );
                pos = Utils.Bezier3(mCurveStart, mCurveControlPoint1, mCurveControlPoint2, mCurveEnd, t);
            }
            else {
                // Straight flight moves speed times frame time along mDir; when the ground query
                // fails, the height is left as moved.
                pos += mDir * (mfSpeed * Time.deltaTime);

                Vector3 groundPos;
                if (mbMaintainHeightFromGround && GameManager.GetInstance().GetGroundPosAt(pos, out groundPos)) {
                    pos.y = groundPos.y + mfHeightFromGround;
                }
            }
            
            transform.localPosition = pos;

            applyLocalSpin();

            if (mbAnimateScale) {
                // Progress uses mfTotalDuration, which launch sets before doubling: distance 10 at
                // speed 5 gives a total of 2 s but a duration of 4 s, so the ratio starts at 2,
                // clamps to 1, and the scale stays at mStartScale for the first 2 seconds.
                float t = mfDuration / mfTotalDuration;
                t = 1 - Mathf.Clamp(t, 0, 1);
                Vector3 currScale = Vector3.Lerp(mStartScale, mEndScale, t);
                transform.localScale = currScale;
            }


            // Reaching or dropping below the ground ends the flight in this same frame.
            if (mbDestroyOnGroundCollision) {
                Vector3 currGroundPos = GameManager.GetInstance().GetGroundPosAt(pos);
                if (currGroundPos.y >= pos.y) {
                    mfDuration = 0;
                }
            }

            // Shockwave, rain-down and death effect spawn before destroy(); the death effect uses
            // mDeathFxOffset here but not on touch.
            if (mfDuration <= 0) {
                if (mbExplodeUponReachingTarget || mbSpawnShockwaveOnDeath) {
                    spawnShockwave(transform.position);
                }
                
                if (mbRaindownUponReachingTarget) {
                    rainDownProjectiles();
                }

                if (mDeathFxPrefab != null) {
                    Utils.spawnOneShotPrefab(mDeathFxPrefab, pos + mDeathFxOffset, 2.0f);
                }

                destroy();
            }
        }

    }

    /// <summary>
    /// Keeps the projectile at start for duration seconds; zero direction and speed mean
    /// straight-mode movement adds nothing.
    /// </summary>
    public void launchStatic(Vector3 start, float duration, Vector3 startFxOffset, bool explodeAtTarget) {
        mfDuration = duration;
        mfTotalDuration = mfDuration;

        mbExplodeUponReachingTarget = false;

        mDir = Vector3.zero;
        mfSpeed = 0;

        transform.localPosition = start;

        mbExplodeUponReachingTarget = explodeAtTarget;

        if (mStartFxPrefab != null) {
            Utils.spawnOneShotPrefab(mStartFxPrefab, start + startFxOffset, 5.0f);
        }
    }

    /// <summary>
    /// Duration is distance over speed: points 12 apart at speed 6 give 2 s. A touch-destroyed
    /// projectile that does not explode at the target gets 4 s, so it flies past end instead of
    /// dying there. The height offset for mbMaintainHeightFromGround is captured here.
    /// </summary>
    public void launch(Vector3 start, Vector3 end, float speed, int damage, bool explodeAtTarget) {
        float dist = Vector3.Distance(start, end);
        mfDuration = dist / speed;

        mbExplodeUponReachingTarget = explodeAtTarget;

        mfTotalDuration = mfDuration;

        if (mbDestroyOnTouch && !explodeAtTarget) {
            mfDuration *= 2.0f;
        }

        mDir = Utils.direction(start, end);
        mfSpeed = speed;
        miDamage = damage;
        mTargetPos = (Vector2)end;

        if (mbMaintainHeightFromGround) {
            Vector3 groundPos = GameManager.GetInstance().GetGroundPosAt(start);
            mfHeightFromGround = start.y - groundPos.y;
        }

        transform.localPosition = start;
        transform.LookAt(end);

        if (mStartFxPrefab != null) {
            Utils.spawnOneShotPrefab(mStartFxPrefab, start, 5.0f);
        }
    }
    
    /// <summary>
    /// Control points sit at random fractions 0.3–0.5 and 0.6–0.8 along start to end, pushed out by
    /// the two direction vectors times one shared random amount between minCurve and maxCurve.
    /// Without explodeAtTarget the duration grows 1.5 times before mfTotalDuration is set, so the
    /// curve is traced more slowly and still ends at end: distance 10 at speed 5 takes 3 s instead
    /// of 2.
    /// </summary>
    public virtual void launchCurvedPath(Vector3 start, Vector3 end, float minCurve, float maxCurve, Vector3 controlPointDir1, Vector3 controlPointDir2, float speed, int damage, bool explodeAtTarget) {
        float dist = Vector3.Distance(start, end);
        mfDuration = dist / speed;

        mbExplodeUponReachingTarget = explodeAtTarget;

        if(!explodeAtTarget) {
            mfDuration *= 1.5f;
        }

        mDir = Utils.direction(start, end);
        mfSpeed = speed;
        miDamage = damage;
        mTargetPos = (Vector2)end;

        transform.localPosition = start;
        transform.LookAt(end);

        float ran1 = Random.Range(0.3f, 0.5f);
        float ran2 = Random.Range(0.6f, 0.8f);

        mCurveControlPoint1 = Vector3.Lerp(start, end, ran1);
        mCurveControlPoint2 = Vector3.Lerp(start, end, ran2);

        float curveAmount = Random.Range(minCurve, maxCurve);
        mCurveControlPoint1 += controlPointDir1 * curveAmount;
        mCurveControlPoint2 += controlPointDir2 * curveAmount;

        mCurveStart = start;
        mCurveEnd = end;

        mfTotalDuration = mfDuration;

        mbCurve = true;

        if (mStartFxPrefab != null) {
            Utils.spawnOneShotPrefab(mStartFxPrefab, start, 5.0f);
        }
    }

    public override bool causesRepeatDamage() {
        return mbRepeatDamage;
    }

    public void setDamage(int val) {
        miDamage = val;
    }

    /// <summary>
    /// Falls back to the projectile itself when no owner was set.
    /// </summary>
    public override Transform getOwner() {
        if (mOwner == null) {
            return transform;
        }
        
        return mOwner;
    }

    /// <summary>
    /// Only the expiry path in Update reads this flag; touch kills spawn a shockwave regardless.
    /// </summary>
    public void spawnShockwaveOnDeath() {
        mbExplodeUponReachingTarget = true;
    }

    /// <summary>
    /// Resets the total as well, so curve and scale progress restart from zero.
    /// </summary>
    public void setDuration(float duration) {
        mfDuration = duration;
        mfTotalDuration = duration;
    }

    public float getTotalDuration() {
        return mfTotalDuration;
    }

    /// <summary>
    /// Default-layer objects tagged DeadObject count as hits alongside enemies and smashables.
    /// mbDestroyed blocks a second death when more triggers fire before the object is actually
    /// removed.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        int layer = other.gameObject.layer;
        bool isDead = false;
        if (layer == 0 && other.gameObject.tag == "DeadObject") {
            isDead = true;
        }       
        if (layer == ObjectLayer.kEnemy || layer == ObjectLayer.kSmashableObject || isDead) {
            if (!mbDestroyed && mbDestroyOnTouch) {
                spawnShockwave(transform.position);

                if (mDeathFxPrefab != null) {
                    Utils.spawnOneShotPrefab(mDeathFxPrefab, transform.position, 2.0f);
                    
                }
				

                destroy();
            }
        }
    }

    /// <summary>
    /// OnDie runs first. With a soft-kill time, particles stop, meshes and the hitbox may be hidden
    /// and a fade may start, while the object survives for mfSoftKillTime seconds. mbDestroyed is
    /// set in both branches, so Update and triggers ignore it meanwhile.
    /// </summary>
    protected void destroy() {
        OnDie();

        if (mfSoftKillTime > 0.0f) {
            ParticleSystem[] fx = this.GetComponentsInChildren<ParticleSystem>();
            if (fx != null && fx.Length > 0) {
                foreach (ParticleSystem ps in fx) {
                    ps.Stop();
                }
            }

            if (mbHideMeshOnSoftKill) {
                Utils.setVisibilityOfMeshes(gameObject, false);

                if (mHitBox != null) {
                    mHitBox.disable();
                }
            }

            if (mbFadeOut) {

                FadeObject fadeObject = GetComponent<FadeObject>();
                if (fadeObject != null) {
                    fadeObject.fadeOut();
                }
            }

            GameObject.Destroy(transform.gameObject, mfSoftKillTime);
        }
        else {
            GameObject.Destroy(transform.gameObject);
        }
        mbDestroyed = true;
    }

    /// <summary>
    /// With mbSpawnShockwaveAtGroundPos the position becomes the ground position sampled from a
    /// point 5 units above it, and mShockwaveOffset is added afterwards. A Shockwave takes its size
    /// from the weapon's mShockwaveSize when positive, and its damage from the weapon whenever one
    /// exists. A prefab without Shockwave but with Projectile still gets weapon data and owner.
    /// </summary>
    protected void spawnShockwave(Vector3 pos) {
        if (mbSpawnShockwaveAtGroundPos) {

            Vector3 tmpOffset = pos;
            tmpOffset.y += 5.0f;

            pos = GameManager.GetInstance().GetGroundPosAt(tmpOffset);
        }

        pos += mShockwaveOffset;
        
        if (mShockwavePrefab) {
            GameObject temp = Utils.spawnOneShotPrefab(mShockwavePrefab, pos, mfShockwaveDuration);
            
            Shockwave s = temp.GetComponent<Shockwave>();
            if (s != null) {
                float shockwaveSize = mfShockwaveEndSize;
                if (mWeapon != null && mWeapon.mAttackInfo.mShockwaveSize > 0) {
                    shockwaveSize = mWeapon.mAttackInfo.mShockwaveSize;
                }
                    
                int dmg = mWeapon != null ? mWeapon.GetDamage() : miShockwaveDamage;
                s.launch(pos, mfShockwaveStartSize, shockwaveSize, mfShockwaveDuration, mfShockwaveSpin, dmg);
                if (mWeapon != null) {
                    s.CopyWeaponData(mWeaponID, mWeapon.mAggregateStatsData);
                }
                s.setOwner(mOwner);
            }
            else {
                Projectile p = temp.GetComponent<Projectile>();
                if (p != null) {
                    if (mWeapon != null) {
                        p.CopyWeaponData(mWeaponID, mWeapon.mAggregateStatsData);
                    }
                    p.setOwner(mOwner);
                }
            }
        }

        if(mShockwaveSfx != null) {
            SoundBank.playSound(pos, mShockwaveSfx, 1.0f, 300.0f, false);
        }

        if(mShockwaveFx != null) {
            GameObject go = Utils.spawnOneShotPrefab(mShockwaveFx, pos, 5.0f);
        }
    }

    /// <summary>
    /// Each child flies at 80–100% of mfRainDownProjectileSpeed toward end, homing on target when
    /// given. It is launched without explodeAtTarget, so launch doubles its duration when it
    /// destroys on touch.
    /// </summary>
    private GameObject spawnRainDownProjectile(Vector3 start, Vector3 end, Transform target) {
        GameObject go = Utils.spawnOneShotPrefab(mRainDownProjectilePrefab, start, Vector3.zero, 2.0f);

        PlayerProjectile pp = go.GetComponent<PlayerProjectile>();
        pp.setOwner(mOwner);
        pp.setTarget(target);
        pp.launch(start, end, mfRainDownProjectileSpeed * Random.Range(0.8f, 1.0f), miRainDownProjectileDamage, false);

        if (mWeapon != null) {
            pp.CopyWeaponData(mWeaponID, mWeapon.mAggregateStatsData);
        }

        return go;
    }

    /// <summary>
    /// The radius is measured around the owner, not the projectile, so mOwner must be set. Every
    /// Enemy and SmashableObject inside it gets a homing projectile from this projectile's
    /// position, and 30 more go to random points at the owner's height.
    /// </summary>
    private void rainDownProjectiles() {
        float rainDownRadiusSqr = mfRainDownRadius * mfRainDownRadius;

        // rain down on enemies
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Vector3 ownerPos = mOwner.localPosition;
        foreach (GameObject curr in enemies) {
            Vector3 currPos = curr.transform.localPosition;
            float dist = Utils.distanceSquared(ownerPos, currPos);
            if (dist <= rainDownRadiusSqr) {
                GameObject go = this.spawnRainDownProjectile(transform.localPosition, currPos, curr.transform);
            }
        }

        enemies = GameObject.FindGameObjectsWithTag("SmashableObject");
        foreach (GameObject curr in enemies) {
            Vector3 currPos = curr.transform.localPosition;
            float dist = Utils.distanceSquared(ownerPos, currPos);
            if (dist <= rainDownRadiusSqr) {
                this.spawnRainDownProjectile(transform.localPosition, currPos, curr.transform);
            }
        }

        Vector3 origPos = transform.localPosition;

        // random positions
        for (int i = 0; i < 30; ++i) {
            Vector3 randomPos = Vector3.zero;
            // Integer overload of Random.Range, so offsets are whole numbers from -30 to 29
            // inclusive.
            randomPos.x = ownerPos.x + Random.Range(-30, 30);
            randomPos.y = ownerPos.y;
            randomPos.z = ownerPos.z + Random.Range(-30, 30);

            this.spawnRainDownProjectile(origPos, randomPos, null);
        }
    }

    /// <summary>
    /// Null when no weapon is attached.
    /// </summary>
    public StatAttribute.AggregateData GetAggregateStatData() { 
        if (mWeapon != null) {
            return mWeapon.mAggregateStatsData;
        }

        return null;
    }
}
