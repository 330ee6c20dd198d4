/*
 * Keeps an object for Lifetime seconds, then destroys it. During the final ScaleDuration seconds
 * it stops its child particle systems and sine-eases its scale from the starting scale to
 * EndScale. If Prefab is set, one copy is spawned at the position plus PrefabOffset after
 * PrefabSpawnTime seconds.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class ScaleAndDie : MonoBehaviour
{
    public float Lifetime = 5;
    public float ScaleDuration = 1;
    public Vector3 EndScale = new Vector3(0, 1, 0);
    public GameObject Prefab;
    public float PrefabLifetime = 1;
    public float PrefabSpawnTime = 4;
    public Vector3 PrefabOffset = Vector3.zero;

    ParticleSystem[] mFx;
    Vector3 mStartScale = Vector3.one;

    float mfTime;
    float mfLifeTimer;
    bool mbScaleAnimationStarted;

    bool mbSpawnPrefab = true;

    void Start()
    {
        mStartScale = transform.localScale;

        mFx = GetComponentsInChildren<ParticleSystem>();

        mbSpawnPrefab = (Prefab != null);
    }

    void Update()
    {
        mfLifeTimer += Time.deltaTime;

        if (mfLifeTimer >= Lifetime)
        {
            Destroy(gameObject);
        }
        else if(!mbScaleAnimationStarted && Lifetime - mfLifeTimer <= ScaleDuration)
        {
            // With a Lifetime of 5 and a ScaleDuration of 1 this fires at 4 s; a ScaleDuration of
            // 0 never fires, because the destroy branch is taken first.
            mfTime = ScaleDuration;
            mbScaleAnimationStarted = true;

            if(mFx != null)
            {
                foreach (ParticleSystem fx in mFx)
                {
                    fx.Stop();
                }
            }
        }

        //when time to spawn prefab, spawn it and clean it up when done
        if (mbSpawnPrefab)
        {
            // The public field itself counts down, so the inspector value is consumed.
            PrefabSpawnTime -= Time.deltaTime;
            if (PrefabSpawnTime <= 0)
            {
                mbSpawnPrefab = false;
                if (Prefab != null)
                {
                    Utils.spawnOneShotPrefab(Prefab, transform.position + PrefabOffset, PrefabLifetime);
                }
            }
        }

        if (mfTime > 0)
        {
            mfTime -= Time.deltaTime;
            mfTime = Mathf.Max(0, mfTime);

            // mfTime counts down, so step rises from 0 to 1 over ScaleDuration.
            float step = 1 - mfTime / ScaleDuration;

            step = Utils.SineEaseIn(0, 1.0f, step, 1.0f);

            Vector3 localScale = Vector3.Lerp(mStartScale, EndScale, step);
            transform.localScale = localScale;
        }
    }
}
