/*
 * A nav-mesh buff carrier and the pickup it spawns both use this component, told apart by
 * IsPickup. The carrier hides its mesh and wanders to random points. When MeshDelayTimer expires
 * it spawns a RandomBuffPickup under pickup_root and shows its mesh, and once that pickup is gone
 * it plays a death effect and destroys itself. When OrbGO and PickupScript are set, the buff type
 * is rerolled every quarter second within minBuff to maxBuff.
 */
using UnityEngine;

public class RandomBuff : MonoBehaviour
{
    public Pickup PickupScript;
    public NavMeshAgent NavMeshAgent;
    public GameObject OrbGO;
    public GameObject MeshGO;
    public bool IsPickup = true;
    public float MeshDelayTimer = 1.5f;

    public const float kMinSpawnTime = 90;
    public const float kMaxSpawnTime = 120;
    public const int kMaxNumBuffsPerLevel = 9999;

    const float kChangeInterval = 0.25f;
    const float kNavInterval = 8;

    Pickup.eType minBuff = Pickup.eType.kBuffMin;
    Pickup.eType maxBuff = Pickup.eType.kBuffMax;

    float mChangeTimer;
    float mNavTimer;
    GameObject mBuffPickup;

    void Start()
    {
        if (!IsPickup)
        {
            MeshGO.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A destroyed pickup compares equal to null in Unity, so the carrier removes itself once
        // its pickup is gone.
        if (mBuffPickup == null && MeshDelayTimer <= 0 && !IsPickup)
        {
            GameObject explosive = Utils.spawnOneShotPrefab((GameObject)Resources.Load("Prefabs/Effects/random_buff_death"), transform.position, 2);
            explosive.transform.position += new Vector3(0, 2, 0);
            Destroy(gameObject);
            return;//escape out this update because this object won't exist after the destroy
        }

        if (mChangeTimer <= 0 && OrbGO != null && PickupScript != null)
        {
            // The cast truncates, so the roll runs from minBuff up to one below maxBuff; for
            // example, 4 steps times 0.6 gives minBuff + 2.
            PickupScript.meType = (Pickup.eType)(Random.value * ((int)maxBuff - (int)minBuff) + (int)minBuff);
            Color buffColor = Buff.GetNewBuff(Buff.GetTypeFromID(Pickup.GetBuffIDByType(PickupScript.meType))).mColor;
            Utils.setMaterialColor(OrbGO, buffColor * 0.75f);
            mChangeTimer = kChangeInterval;
        }

        mChangeTimer -= Time.deltaTime;

        if (NavMeshAgent != null)
        {
            if (mNavTimer <= 0)
            {
                Vector3 destination = transform.position;
                NavMeshAgent.areaMask = GameSingletons.GetInstance().GetWalkableMask();
                NavMeshHit hit;

                NavMeshPath path = new NavMeshPath();

                Vector3 direction = new Vector3(GetRandomRange(-1, 1), 0, GetRandomRange(-1, 1));
                direction.Normalize();
                direction.y = 0;
                float distance = Random.value * 40 + 40;
                destination = direction * distance + transform.position;

                // The point is snapped onto the mesh within 100 units; if that fails, the old
                // destination stands until the next interval.
                if (NavMesh.SamplePosition(destination, out hit, 100, NavMeshAgent.areaMask))
                {
                    destination = hit.position;
                    if (NavMeshAgent.isOnNavMesh)
                    {
                        NavMeshAgent.SetDestination(destination);
                    }
                }
                mNavTimer = kNavInterval;
            }

            mNavTimer -= Time.deltaTime;
            // Arriving within one unit zeroes the timer so that a new destination is picked on the
            // next frame.
            if (NavMeshAgent.isOnNavMesh && NavMeshAgent.remainingDistance < 1)
            {
                mNavTimer = 0;
            }
        }

        MeshDelayTimer -= Time.deltaTime;
        // The mesh is shown at the end of this block, so the spawn happens only once.
        if (!IsPickup && MeshDelayTimer <= 0 && !MeshGO.activeSelf)
        {
            mBuffPickup = Instantiate(Resources.Load("Prefabs/Items/RandomBuffPickup") as GameObject) as GameObject;
            mBuffPickup.transform.SetParent(Utils.findChildRecurse(gameObject.transform, "pickup_root"), false);
            mBuffPickup.transform.localPosition = Vector3.zero;

            // The pickup rerolls its type on its own, so it is given the current range.
            RandomBuff rb = mBuffPickup.GetComponent<RandomBuff>();
            rb.minBuff = minBuff;
            rb.maxBuff = maxBuff;

            NavMeshAgent.enabled = false;
            NavMeshAgent.enabled = true;

            MeshGO.SetActive(true);
        }
    }

    float GetRandomRange(float start, float end)
    {
        return start + Random.value * (end - start);
    }

    /// <summary>
    /// Entering combat picks kBuffMin to kBuffRegen and leaving picks kBuffHeal to kBuffMax; a
    /// pickup already spawned gets the new range too.
    /// </summary>
    public void SetCombatBuffs(bool toggle)
    {
        // is true if player is entering combat
        if (toggle)
        {
            maxBuff = Pickup.eType.kBuffRegen;
            minBuff = Pickup.eType.kBuffMin;
        }
        else
        {
            minBuff = Pickup.eType.kBuffHeal;
            maxBuff = Pickup.eType.kBuffMax;

        }

        if (mBuffPickup != null)
        {
            RandomBuff rb = mBuffPickup.GetComponent<RandomBuff>();
            rb.minBuff = minBuff;
            rb.maxBuff = maxBuff;
        }
    }
}
