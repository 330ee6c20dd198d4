/*
 * Gathers every HitBox under this object, including inactive ones, keyed by ID, and gives
 * animation events and callers one place to drive them. Weapon data and multipliers fan out to all
 * hitboxes. Effect events use the weapon last passed to CopyWeaponData, sounds go to SoundBank,
 * and named events go to EventManager. resetAllEvents returns the hitboxes to disabled and empty,
 * but mCurWeapon keeps its last non-null weapon.
 */
using UnityEngine;
using System.Collections.Generic;

public class HitBoxController : MonoBehaviour
{
	public delegate void customTriggerFunction(string eventName, float eventTime);
	
	public bool		mInitialStateOn;

	private Dictionary<int, HitBox>	 mHitBoxMap			= new Dictionary<int, HitBox>();
	private Dictionary<string, Transform> mParentNodeMap = new Dictionary<string, Transform>();
	private Dictionary<string, customTriggerFunction> mCustomFunctionMap = new Dictionary<string, customTriggerFunction>();

	private bool	mbInterrupt		= false;			
	private Weapon	mCurWeapon		= null;				// current weapon 

	void Start()
	{
		HitBox[] list = gameObject.GetComponentsInChildren<HitBox>(true);
		foreach (HitBox h in list)
		{
			// If two hitboxes share an ID, the later one replaces the earlier one in the map, so
			// only the later one is reached by later calls; both are still initialised and
			// switched on or off here.
			mHitBoxMap[h.ID] = h;
			
			h.init();
	
			if ( mInitialStateOn )
			{
				h.enable();
			}
			else
			{
				h.disable();
			}
			
			// Projectile hitboxes are told this object is their owner.
			Projectile currentProjectile = h.GetComponent<Projectile>() as Projectile;
			if (currentProjectile != null)
			{
				currentProjectile.setOwner(gameObject.transform);
			}
 		}
	}
	
	// give the weapon info to all our hitboxes
	public void CopyWeaponData(Weapon w, StatAttribute.AggregateData aggregateData)
	{
		foreach (var e in mHitBoxMap.Values)
		{
			e.SetDataFromWeapon(w, aggregateData);
		}
		
		// A null weapon clears the hitboxes but keeps mCurWeapon, so effect events still reach the
		// previous weapon.
		if ( w != null )
		{
			mCurWeapon = w;
		}
	}

	// set damage multiplier for each of our hitboxes
	public void SetDamageMultiplier( float val )
	{
		foreach (var e in mHitBoxMap.Values)
		{
			e.SetDamageMultiplier( val );
		}
	}
	
	public void eventHitBoxOn( int id )
	{
		HitBox hitbox;
		if (mHitBoxMap.TryGetValue(id, out hitbox))
		{
			hitbox.enable();
		}
	}

	public void eventHitBoxOff(int id)
	{
		HitBox hitbox;
		if (mHitBoxMap.TryGetValue(id, out hitbox))
		{
			hitbox.disable();
		}
	}

	/// <summary>
	/// The id argument is ignored; a single flag covers the whole object.
	/// </summary>
	public void eventInterruptOn(int id)
	{
		mbInterrupt = true;
	}

	public void eventInterruptOff(int id)
	{
		mbInterrupt = false;
	}

	public void triggerLocalEvent(string eventName)
	{
		// Appending the instance ID scopes the event to this object, so "Hit" on an object with ID
		// 1234 fires "Hit1234".
		eventName += gameObject.GetInstanceID();
		EventManager.GetInstance().TriggerEvent(eventName, null);
	}

	public void triggerGlobalEvent(string eventName)
	{
		EventManager.GetInstance().TriggerEvent(eventName, null);
	}

	public bool canInterrupt()
	{
		return mbInterrupt;
	}

	public void registerCustomTriggerFunction(string eventName, customTriggerFunction fn)
	{
		mCustomFunctionMap[eventName] = fn;
	}

	/// <summary>
	/// Dispatches to the function registered under the event's string; a later registration under
	/// the same name replaces the earlier one, and unknown names do nothing.
	/// </summary>
	public void customTrigger(AnimationEvent eventParams)
	{
		if (eventParams.stringParameter != null)
		{
			customTriggerFunction fn = null;
			mCustomFunctionMap.TryGetValue(eventParams.stringParameter, out fn);
			if (fn != null)
			{
				fn.Invoke(eventParams.stringParameter, eventParams.time);
			}
		}
	}

	public void playSound(AnimationEvent eventParams)
	{
		if (eventParams.stringParameter != null)
		{
			// Pitch is randomised between 0.75 and 1.
			SoundBank.playRandomSound(transform.position, eventParams.stringParameter, eventParams.intParameter, Random.Range(0.75f, 1f), eventParams.floatParameter, false);
		}
	}

	public void eventEffectOn( AnimationEvent eventParams )
	{
		if ( mCurWeapon != null )
		{
			string parentNode = eventParams.stringParameter;
			int effectId = eventParams.intParameter;
			Transform parent = transform;
			// A null or empty node name uses this transform. A known name comes from the cache,
			// and an unknown name is searched for once and cached when found. A failed lookup
			// leaves parent null from TryGetValue, and that null is passed to startEffect.
			if (parentNode != null && parentNode.Length > 0 && !mParentNodeMap.TryGetValue(parentNode, out parent))
			{
				GameObject child = Utils.findChildRecurse(gameObject, parentNode);
				if (child != null)
				{
					mParentNodeMap[parentNode] = child.transform;
					parent = child.transform;
				}
				else
				{
					Debug.LogError("Unable to find parent " + parentNode + " for effect " + effectId + " on gameObject " + name);
				}
			}

			mCurWeapon.startEffect(effectId, parent, transform);
		}
	}
	
	public void eventEffectOff( AnimationEvent eventParams )
	{
		if ( mCurWeapon != null )
		{
			mCurWeapon.stopEffect(eventParams.intParameter, eventParams.floatParameter);
		}
	}

	public void enableAllHitBoxes()
	{
		foreach (var e in mHitBoxMap.Values)
		{
			if ( e != null )
			{
				e.enable();
			}
		}
	}

	public void disableAllHitBoxes()
	{
		foreach (var e in mHitBoxMap.Values)
		{
			if ( e != null )
			{
				e.disable();
			}
		}
	}

	public void resetAllEvents()
	{
		foreach ( var e in mHitBoxMap.Values )
		{
			if ( e != null )
			{
				e.disable();
			}
		}

		mbInterrupt = false;

        if ( mCurWeapon != null )
		{
			mCurWeapon.stopAllEffects();
        }

		CopyWeaponData(null, null);
	}

	public void changeHitBoxLayer(int newLayer)
	{
		foreach (var e in mHitBoxMap.Values)
		{
			e.setLayer(newLayer);
		}
	}

	public void restoreHitBoxLayer()
	{
		foreach (var e in mHitBoxMap.Values)
		{
			e.restoreLayer();
		}
	}

	public void ignoreCollisionWithCollider(Collider collider)
	{
		if (collider != null)
		{
			foreach (var e in mHitBoxMap.Values)
			{
				// Hitboxes without a collider are skipped.
				Collider c = e.GetComponent<Collider>();
				if (c != null)
				{
					bool PutBackToBed = false;
					// An inactive hitbox is switched on for the IgnoreCollision call and then
					// switched back off, so its active state ends up as it was.
					if (!e.gameObject.activeInHierarchy)
					{
						PutBackToBed = true;
						e.enable();
					}
					Physics.IgnoreCollision(c, collider);
					if (PutBackToBed)
					{
						e.disable();
					}
				}
			}
		}
	}
}
