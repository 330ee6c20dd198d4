/*
 * Adds five inspector-set fields to Projectile but no behavior of its own.
 */
using UnityEngine;

public class RainDownProjectile : Projectile {
  public GameObject mRainDownProjectilePrefab;
  public int miRainDownProjectileDamage;
  public float mfRainDownRadius;
  public float mfRainDownProjectileSpeed;
  public bool mbRaindownUponReachingTarget;
}
