/*
 * A stepping stone that plays its start clip and stays dormant until first triggered. On the first
 * trigger it plays its appear clip and sound and enables the nav mesh layer named in
 * navMeshLayerName. The mbTriggeredOnce flag ignores every later trigger.
 */
using UnityEngine;

public class StepStoneFloat : Triggerable
{
    public AnimationClip clipStart;
    public AnimationClip clipAppear;
    public AudioClip stepstoneSound;
    public string navMeshLayerName;

    private bool mbTriggeredOnce;
    private NetworkView mNetworkView;

	// Use this for initialization
    void Start()
    {
        gameObject.GetComponent<Animation>().Play(clipStart.name);
        mNetworkView = gameObject.GetComponent<NetworkView>();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public override void OnTriggerSwitchEnter()
    {
        if (!mbTriggeredOnce)
        {
            mbTriggeredOnce = true;
            gameObject.GetComponent<Animation>().Play(clipAppear.name);
            AudioSource.PlayClipAtPoint(stepstoneSound, transform.position);
            // The layer name must match a nav mesh layer for the lookup to succeed.
            int navMeshLayer = NavMesh.GetNavMeshLayerFromName(navMeshLayerName);
            GameSingletons.GetInstance().EnableWalkableMask(navMeshLayer);
        }
    }

    public override NetworkView GetNetworkView()
    {
        return mNetworkView;
    }
}
