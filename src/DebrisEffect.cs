/*
 * Spawns debris prefabs thrown back against a hit direction and plays one random sound from a
 * list. This happens when spawnDebris is called, or once at start when AutoSpawn is set.
 * spawnDebris reverses the hit direction, flattens it to the horizontal plane and gives each piece
 * type its own random yaw. It then passes the per-piece work to Utils.spawnDebris.
 */
using UnityEngine;
#pragma warning disable 0219

public class DebrisEffect : MonoBehaviour
{
    [System.Serializable]
    public class DebrisInfo
    {
        public GameObject Prefab;
        public int Count = 1;
    }

    public DebrisInfo[] Pieces;
    public Vector3 AutoSpawnDirMin = new Vector3(-1.0f, -1.0f, -1.0f);
    public Vector3 AutoSpawnDirMax = new Vector3(1.0f, 1.0f, 1.0f);
    public bool AutoSpawn = false;
    public float AutoSpawnDebrisScaleMin = 1.0f;
    public float AutoSpawnDebrisScaleMax = 1.0f;
    public float MinForce = 10.0f;
    public float MaxForce = 15.0f;
    public float MinYDir = 0.0f;
    public float MaxYDir = 0.2f;

    public float DebrisDeathDelay = 3.0f;

    public Vector3 EmitterVolume = Vector3.zero;

    public string[] SoundNames;
	
	public void spawnDebris(Vector3 startPos, Vector3 hitDir, float scaleMul)
	{
		Vector3 reversedDir = -hitDir;
		// Zeroing y keeps the base direction horizontal, so a purely vertical hit leaves a zero
		// vector here.
		reversedDir.y = 0;
		if(Pieces != null)
		{
			// The random scale is applied on top of the caller's multiplier, so the auto-spawn
			// path in Start multiplies two random factors: with a 1 to 1.2 range, 1.2 × 1.1 gives
			// 1.32.
			scaleMul *= Random.Range(AutoSpawnDebrisScaleMin, AutoSpawnDebrisScaleMax);
			
			foreach(DebrisInfo debrisInfo in Pieces)
			{
				if(debrisInfo.Prefab != null)
				{
					// With int arguments Random.Range excludes the upper bound, so the yaw is a
					// whole number from -90 to 89 degrees.
					Quaternion quat = Quaternion.Euler(0, Random.Range(-90, 90), 0);
	                Vector3 dir = quat * reversedDir;

					// The scale multiplier is passed as both minimum and maximum, and the emitter
					// volume is halved before it is passed.
					Utils.spawnDebris(debrisInfo.Prefab, startPos, debrisInfo.Count, scaleMul, scaleMul, 
									  100.0f, 150.0f, 0.0f, 0.2f, dir, DebrisDeathDelay,
				                      EmitterVolume*0.5f);
				}
			}
		}
		
		if(SoundNames != null && SoundNames.Length > 0)
		{
			// The int overload excludes its maximum, so the index always falls within the array.
			int index = Random.Range(0, SoundNames.Length);
			SoundBank.playSound(startPos, SoundNames[index], 1.0f, -1.0f, false);
		}
	}
	
	// Called at startup.
	void Start()
	{
		if(AutoSpawn)
		{
			AutoSpawn = false;
			
			Vector3 hitDir = Vector3.zero;
			hitDir.x = Random.Range(AutoSpawnDirMin.x, AutoSpawnDirMax.x);
			hitDir.y = Random.Range(AutoSpawnDirMin.y, AutoSpawnDirMax.y);
			hitDir.z = Random.Range(AutoSpawnDirMin.z, AutoSpawnDirMax.z);
			// Normalize yields a unit direction; if every range is zero the vector stays zero.
			hitDir.Normalize();
			
			float scaleMul = Random.Range(AutoSpawnDebrisScaleMin, AutoSpawnDebrisScaleMax);
			spawnDebris(transform.position, hitDir, scaleMul);
		}
	}
}
#pragma warning restore 0219
