using UnityEngine;

/// <summary>
/// An expanding damage ring left by a projectile. Its object carries a trigger collider and a
/// HitBox; the ring grows across the ground from its start size to its end size over its duration,
/// so the collider sweeps outward and every enemy (or player) it reaches takes the hit box's damage
/// once, as any other projectile hit. Once fully grown it is removed.
/// </summary>
public class Shockwave : Projectile
{
	private float mfStartSize;
	private float mfEndSize;
	private float mfDuration;
	private float mfElapsed;
	private float mfSpin;				// degrees per second around the up axis
	private bool mbLaunched = false;
	private Vector3 mOrigScale = Vector3.one;

	protected override void Awake()
	{
		base.Awake();
		mOrigScale = transform.localScale;
	}

	public void launch(Vector3 pos, float startSize, float endSize, float duration)
	{
		launch(pos, startSize, endSize, duration, 0.0f, 0);
	}

	/// <summary>
	/// The damage dealt is the hit box's, which CopyWeaponData sets from the same weapon the damage
	/// here was read from.
	/// </summary>
	public void launch(Vector3 pos, float startSize, float endSize, float duration, float spin, int damage)
	{
		transform.position = pos;
		mfStartSize = startSize;
		mfEndSize = endSize;
		mfDuration = duration;
		mfSpin = spin;
		mfElapsed = 0.0f;
		mbLaunched = true;

		setSize(mfStartSize);
	}

	public override Vector3 getDir()
	{
		return transform.forward;
	}

	protected override void Update()
	{
		if (!mbLaunched)
		{
			return;
		}

		mfElapsed += Time.deltaTime;
		float t = (mfDuration > 0.0f) ? Mathf.Clamp01(mfElapsed / mfDuration) : 1.0f;
		setSize(Mathf.Lerp(mfStartSize, mfEndSize, t));

		if (mfSpin != 0.0f)
		{
			transform.rotation = Quaternion.AngleAxis(mfSpin * Time.deltaTime, Vector3.up) * transform.rotation;
		}

		if (t >= 1.0f)
		{
			mbLaunched = false;
			OnDie();
			GameObject.Destroy(gameObject);
		}
	}

	/// <summary>
	/// The ring widens on the ground plane; its height stays as built.
	/// </summary>
	private void setSize(float size)
	{
		transform.localScale = new Vector3(mOrigScale.x * size, mOrigScale.y, mOrigScale.z * size);
	}
}
