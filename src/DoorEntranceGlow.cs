/*
 * Animates a door glow by cloning a hidden sun_beam child at random points on an ellipse under a
 * beam_anchor child. Each beam fades in, holds, then fades out over a fixed life. The work runs
 * only every third frame, with elapsed time scaled to match, and expired beams go to a pool for
 * reuse. OnEnable destroys live beams so the effect starts over.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorEntranceGlow : MonoBehaviour
{
    public float MaxBeamAngle = 16.0f;
    public float DownAngleBias = 10.0f;
    public float GlowWidth = 2.5f;
    public float GlowHeight = 2.5f;

    private const  float      kSunBeamLife = 6.0f;
    private const  float      kBeamMaxAlpha = 0.3f;
    private const  float      kBeamTimeToMaxAlpha = 1.0f;

    private const  int        kMaxBeams = 8;

    /// <summary>
    /// After each working frame Update skips this many frames, so the work runs once every
    /// kFrameSkip + 1 = 3 frames.
    /// </summary>
    private const  int         kFrameSkip = 2;
    private        int         mFrameUpdateTimer = 0;

    private GameObject mSunBeamReferenceFX;
    private GameObject mSunBeamAnchor;

    /// <summary>
    /// One pooled beam: its clone, its fade state and the materials whose alpha is driven each
    /// working frame.
    /// </summary>
    private class SunBeam
    {
        public float Life;
        public float Alpha;
        public GameObject GO;
        public GameObject BackGO;
        public List<Material> Materials = new List<Material>();

        public void AssignMaterials()
        {
            // Reading renderer.materials gives per-renderer material instances, so fading one beam
            // leaves the template's shared materials alone.
            Renderer[] trackedRenderers = GO.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in trackedRenderers)
            {
                for (int i = 0; i < renderer.materials.Length; ++i)
                {
                    Materials.Add(renderer.materials[i]);
                }
            }
        }
    }

    private List<SunBeam> mSunBeams = new List<SunBeam>();
    private List<SunBeam> mDeadSunBeamPool = new List<SunBeam>();

    private float mSunSpawnTimer = 0.0f;

    // use this for initialization
    void Start()
    {
        mSunBeamReferenceFX = Utils.findChildRecurse(this.gameObject, "sun_beam");
        mSunBeamAnchor = Utils.findChildRecurse(this.gameObject, "beam_anchor");
        mSunBeamReferenceFX.SetActive(false);

        // turn it on the first time thru the update event, so we'll re-init all particles
        mFrameUpdateTimer = 0;
    }

    // update is called once per frame
    void Update()
    {
        if (mFrameUpdateTimer > 0)
        {
            mFrameUpdateTimer--;
            return;
        }

        // Approximates the time since the last working frame: 0.016 s × 3 gives 0.048 s at 60 fps.
        float elapsedTime = Time.deltaTime * (kFrameSkip + 1);

        // At most one beam spawns per working frame, after which the timer waits 0.75 s of scaled
        // time.
        if (mSunSpawnTimer <= 0.0f && gameObject.activeInHierarchy)
        {
            SunBeam newSunBeam;

            if (mDeadSunBeamPool.Count == 0)
            {
                newSunBeam = new SunBeam();
                newSunBeam.GO = (GameObject)Instantiate(mSunBeamReferenceFX);
                newSunBeam.BackGO = Utils.findChildRecurse(newSunBeam.GO, "Quad");
                newSunBeam.GO.transform.parent = mSunBeamAnchor.transform;
                newSunBeam.AssignMaterials();
            }
            else
            {
                // A reused beam keeps its parent and materials, and its life and alpha are reset
                // just below.
                newSunBeam = mDeadSunBeamPool[0];
                mDeadSunBeamPool.Remove(newSunBeam);
            }

            newSunBeam.Life = kSunBeamLife;
            newSunBeam.Alpha = 0.0f;

            float randAng = Random.value * (Mathf.PI * 2.0f);
            // A random point on the ellipse with radii GlowWidth and GlowHeight, pulled inward by
            // a factor between 0.8 and 1.
            Vector3 firePos = new Vector3(Mathf.Cos(randAng) * GlowWidth, Mathf.Sin(randAng) * GlowHeight, 0.0f) * Mathf.Max(0.8f, Random.value);
            newSunBeam.GO.transform.localPosition = firePos;

            // Beams tilt in proportion to their offset. At the right edge (x = GlowWidth) a beam
            // yaws by the full MaxBeamAngle, 16 degrees by default. Pitch is further lowered by
            // DownAngleBias.
            float yawAngle = firePos.x * MaxBeamAngle / GlowWidth;
            float pitchAngle = firePos.y * MaxBeamAngle / GlowHeight - DownAngleBias;
            float spinAngle = Random.value * 360.0f;
            newSunBeam.GO.transform.localEulerAngles = new Vector3(-pitchAngle, yawAngle, spinAngle);

            // vary scale, for beam length
            newSunBeam.GO.transform.localScale = new Vector3(1.0f, 1.0f, Random.value * 0.2f + 0.9f);
            newSunBeam.GO.SetActive(true);
            mSunBeams.Add(newSunBeam);
            mSunSpawnTimer = 0.75f;
        }

        mSunSpawnTimer -= elapsedTime;

        for (int i = 0; i < mSunBeams.Count; ++i)
        {
            SunBeam sunBeam = mSunBeams[i];

            // Alpha rises by 0.3 per second during the first second of life and falls at that rate
            // in the last second. A beam therefore peaks near 0.3 and returns near 0 over its 6 s
            // life, unchanged in between.
            float currentDelta = kBeamMaxAlpha;

            if (sunBeam.Life > (kSunBeamLife - kBeamTimeToMaxAlpha))
            {
                sunBeam.Alpha += currentDelta * elapsedTime;
            }
            else if (sunBeam.Life < kBeamTimeToMaxAlpha)
            {
                sunBeam.Alpha -= currentDelta * elapsedTime;
            }

            foreach (Material mat in sunBeam.Materials)
            {
                Color col = mat.color;
                col.a = sunBeam.Alpha;
                mat.color = col;
            }

            sunBeam.Life -= elapsedTime;

            if (sunBeam.Life <= 0.0f)
            {
                mDeadSunBeamPool.Add(sunBeam);
                mSunBeams.Remove(sunBeam);
                // Stepping i back keeps the loop from skipping the beam that shifted into this
                // slot.
                --i;
            }
        }
        mFrameUpdateTimer = kFrameSkip;
    }

    // OnEnable() is called when this object is activated
    void OnEnable()
    {
        // clear out our particles, so we'll start over on enable
        foreach (SunBeam s in mSunBeams)
        {
            // Only live beams are destroyed here; pooled ones are kept for reuse.
            Destroy(s.GO);
        }
        mSunBeams.Clear();
    }
}
