using UnityEngine;
using System.Collections.Generic;

public class EffectManager
{
	private const string kPath = "Prefabs/Effects/";
	private static Dictionary<string, GameObject> sEffectPrefabMap = new Dictionary<string, GameObject>();
	
	private static void load(string name)
	{
		// A missing resource, or one that is not a GameObject, is stored as null rather than
		// skipped, so the lookup below still finds the key.
		GameObject prefab = Resources.Load(kPath + name) as GameObject;
		sEffectPrefabMap[name] = prefab;
	}
	
	/// <summary>
	/// Preloads the listed effects so getEffectPrefab can hit the map without a Resources.Load
	/// during play.
	/// </summary>
	public static void initialize()
	{
		// Confusion Effect
		load("mahiravana_confusion_effect");
		// Plague Effect
		load("mahiravana_plague_effect");
		// Underworld Portal
		load("mahiravana_underworld_portal");
		// Fire Arrow Damage
		load("fire_arrow_damage_fx");
		// Poison Arrow Damage
		load("poison_arrow_damage_fx");
		
		//	Rama Lightning
		load("rama_lightning_summon_fx");
		
		//	Rama Fire
		load("rama_fire_summon_swirl");
		
		//	Mahi Plague Charge Poly
		load ("mahiravana_plague_charge_poly_fx");
		
		//	Mahi Supercut
		load("mahiravana_supercut");
		load("mahiravana_super_kraken");
		load ("mahiravana_charge_spirits");
		
		//	Hanuman tornado
		load ("hanuman_tornado");
		load ("hanuman_super_tornado_beam");
		load ("hanuman_super_tornado_charge");
		load ("hanuman_super_tornado_shockwave");
		
		//	Sugriva Fx
		load ("sugriva_bulldoze_fx");
		load ("sugriva_super_portal_fx");

		//	Mahiravana Appear
		load ("mahiravana_snake_appear_fx");
		
		//	Mahiravana Two
		load ("mahiravana_metal_summon_start_fx");
		
		// Pet Eagle powerup
		load("pet_eagle_gold_buff_effect");

		// mountain bear tornado
		load("hanuman_bear_tornado");

		// sita
		load("sita_motionblur_quickstrike");
		load("sita_thousand_arc_trails");
		load("sita_thousand_arcs_ambient_fx");
		load("sita_bow_join_fx");
		load("sita_super_shockwave");
		load("jatayu_spin_particle_fx");
	}
	
	public static GameObject getEffectPrefab(string name)
	{
		GameObject prefab = null;
		
		// A name that loaded as null is found here and returns null without the warning or a
		// retry.
		if (sEffectPrefabMap.TryGetValue(name, out prefab))
		{
			return prefab;
		}
		else
		{
			// Take a chance and load it here if we didn't find it
			load (name);
			
			if (sEffectPrefabMap.TryGetValue(name, out prefab))
			{
				return prefab;
			}
			else
			{
				Debug.LogWarning("Effect " + name + " was not found in the EffectManager!");
				return null;
			}
		}
	}
}
