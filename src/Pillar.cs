/*
 * Drives a pillar that waits for a raise event, slides up to a set height and stands until hit by
 * an enemy projectile whose owner is tagged "Agni". It then topples over, and finally replaces
 * itself with a hazard, an explosion and debris before destroying its object. A StateMachine run
 * from Update calls one handler per state. Start registers the handlers and picks the first state,
 * so publicRaisePillars only has an effect if it is called before Start. The progress fields
 * mfInterpTime and mfRotT are only ever advanced and clamped, never reset, so each phase runs
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pillar : MonoBehaviour, IEventListener {
    /// <summary>
    /// State ids for the StateMachine; the actual flow is 0, 1, 3, 2, 4, so the numbering does not
    /// follow the order.
    /// </summary>
    private const int kState_WaitForEvent  = 0;
    private const int kState_RisePillars   = 1;
    private const int kState_FallPillars   = 2;
    private const int kState_WaitForDestroy= 3;
    private const int kState_DestroyPillars= 4;
    
    public string startEvent;
    public string endEvent;
    public bool mChosen;
    
    public GameObject mDeathFxPrefab;
    public GameObject mDebrisPrefab;
    public GameObject mHazardPrefab;
    public List<GameObject> mRemainsPrefabs = new List<GameObject>();
    
    /// <summary>
    /// Absolute local y the pillar rises to; x and z stay at the start position.
    /// </summary>
    public float yMaxRaise;
    
    private StateMachine mStateMachine = new StateMachine();
    
    private float    mfInterpTime       = 0.0f;
    private float    mfRotT             = 0.0f;

    private Vector3  mStartPosition;
    private Vector3  mFinalPosition;
    private Vector3  mStartRotation;
    private Vector3  mEndRotation;
    
    /// <summary>
    /// -1 means no override, so Start falls back to waiting for the event.
    /// </summary>
    private int      mInitialState      = -1;
	// Use this for initialization
	void Start () {
        // Only non-empty names are registered; OnEvent reacts to "raise_pillars_event" whichever
        // name delivered it.
        if (startEvent != null && startEvent.Length > 0) EventManager.GetInstance().AddListener(startEvent, this);
        if (endEvent != null && endEvent.Length > 0) EventManager.GetInstance().AddListener(endEvent, this);
        mStartPosition = transform.localPosition;
        mFinalPosition = mStartPosition;
        // Example: start local (2,0,5) with yMaxRaise 3 gives a target of (2,3,5).
        mFinalPosition.y  = yMaxRaise;

        mStartRotation = transform.localEulerAngles;
        mEndRotation = mStartRotation;
        // The topple target is 85 degrees further around local x, reached by lerping Euler angles
        // in dropPillars.
        mEndRotation.x = mStartRotation.x + 85.0f;
        
        mStateMachine.registerStateHandler(kState_WaitForEvent, waitForEvent); 
        mStateMachine.registerStateHandler(kState_RisePillars, raisePillars);
        mStateMachine.registerStateHandler(kState_WaitForDestroy, waitForDestroy);        
        mStateMachine.registerStateHandler(kState_FallPillars, dropPillars);
        mStateMachine.registerStateHandler(kState_DestroyPillars, die);
        
        if (mInitialState != -1) mStateMachine.changeState(mInitialState);
        else mStateMachine.changeState(kState_WaitForEvent);
	}
	
	// Update is called once per frame
	void Update () {
	    mStateMachine.runStates();
	}
	
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == ObjectLayer.kEnemyProjectile)
        {
            Projectile proj = other.GetComponent<Projectile>();
            if (null!=proj)
            {
                Transform projOwner = proj.getOwner();
                if (null!=projOwner)
                {
                    // Hits count only while the pillar stands fully raised; hits during the rise
                    // or fall are ignored.
                    if (projOwner.gameObject.tag == "Agni" && mStateMachine.currentState() == kState_WaitForDestroy)
                    {
                        mStateMachine.changeState(kState_FallPillars);
                    }   
                }
            }
        }
    }
    
    private void waitForEvent(bool bFirstFrame) {
    }
    
    private void waitForDestroy(bool bFirstFrame) {
    }
    
    private void die(bool bFirstFrame) {
        SoundBank.playSound(gameObject.transform.position,
                            166,
                            1f,
                            400f,
                            false);
        
        // Order matters: index 2 (pillar_middle) anchors the hazard and explosion, and remains
        // cycle through all four.
        Vector3 [] piecePositions = new Vector3[] {gameObject.transform.Find("pillar_bottom").position,
                                                   gameObject.transform.Find("pillar_bottom_middle").position,
                                                   gameObject.transform.Find("pillar_middle").position,
                                                   gameObject.transform.Find("pillar_top").position};
                
        // Set off hazard
        Vector3 hazardRotation = mHazardPrefab.transform.localEulerAngles;
        // The hazard keeps the prefab's x and z rotation but takes the pillar's yaw.
        hazardRotation.y = transform.localEulerAngles.y;
        Utils.spawnOneShotPrefab(mHazardPrefab, piecePositions[2], hazardRotation, 50f);
        
        // Set off explosion
        hazardRotation.x = hazardRotation.x + 90.0f;
        // The explosion reuses that rotation tilted a further 90 degrees on x.
        Utils.spawnOneShotPrefab(mDeathFxPrefab, piecePositions[2], hazardRotation, 5.0f);
        
        Vector3 dir = new Vector3(0.0f, 0.1f, 0.0f);
        
        
        for (int i = 0; i < mRemainsPrefabs.Count; ++i)
        {
            // Prefab i goes to piece i mod 4, so with six remains the fifth and sixth land on
            // pillar_bottom and pillar_bottom_middle again.
            Utils.spawnDebris(mRemainsPrefabs[i], piecePositions[i % piecePositions.Length],1, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f, dir, 5, Vector3.zero);
        }

        GameObject.Destroy(transform.gameObject);
    }

    public void OnEvent(string eventString, string userData)
    {
        if (eventString == "raise_pillars_event")
        {
            // && binds tighter than ||, so this reads (this non-null and no userData) or userData
            // equal to the tag: a null payload raises every listening pillar, while a tag payload
            // raises only matching ones.
            if ((null!=this) && userData == null || userData == tag)
            {
                mStateMachine.changeState(kState_RisePillars);
            }
        }
    }
    
    public void publicRaisePillars()
    {
        mInitialState = kState_RisePillars;
    }
    
    public bool pillarDead()
    {
        return (mStateMachine.currentState() == kState_DestroyPillars);
    }
    
    
    private void raisePillars(bool bFirstFrame) {
        if ( bFirstFrame ) {
            // Once rising begins, startEvent no longer reaches this pillar; endEvent stays
            // registered.
            EventManager.GetInstance().RemoveListener(startEvent, this);  
        }
            
        float expansionSpeed = 0.8f;
        
        // At 0.8 per second, the rise takes 1.25 seconds.
        mfInterpTime += (Time.deltaTime * expansionSpeed);
        if (mfInterpTime >= 1.0f)
        {
            mfInterpTime = 1.0f;
            
            // The state changes before the final Lerp, so this frame still places the pillar
            // exactly on mFinalPosition.
            mStateMachine.changeState(kState_WaitForDestroy);
        }
        transform.localPosition = Vector3.Lerp(mStartPosition,
                                               mFinalPosition,
                                               mfInterpTime);
    }
    
    private void dropPillars(bool bFirstFrame) {
        if ( bFirstFrame ) {
            SoundBank.playSound(gameObject.transform.position,
                        46,
                        1f,
                        400f,
                        false);
                        
            // Random direction with all components in 0..1, normalized.
            Vector3 dir = new Vector3(UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f)).normalized;               
            
            Vector3 pos = gameObject.transform.Find("pillar_bottom").position;

            Vector3 scaleMod = Vector3.zero;
            scaleMod.Set(1.0f, 1.0f, 1.0f);
            Utils.spawnDebris( mDebrisPrefab, pos,10, 0.1f, 0.4f, 20, 40, 0.0f, 1.0f, dir, 5, scaleMod);
        }
            
        float length = 1.5f;
        
        // At 1/1.5 per second, mfRotT reaches 1 after 1.5 seconds.
        mfRotT += ( Time.deltaTime * (1.0f/ length)); 
        if ( mfRotT > 1.0f) {
            mfRotT = 1.0f;
        }
        
        float actualT = Utils.ExpoEaseIn(0.0f, 1.0f, mfRotT, 1.0f);        
        // Destruction starts only once the eased value reaches 1; the clamp keeps the rotation
        // from passing mEndRotation.
        if ( actualT >= 1.0f) { 
            actualT = 1.0f;
            mStateMachine.changeState(kState_DestroyPillars);
        }
        transform.localEulerAngles = Vector3.Lerp(mStartRotation, mEndRotation, actualT);
        
    }
}
