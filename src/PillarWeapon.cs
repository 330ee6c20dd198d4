using UnityEngine;

public class PillarWeapon : MonoBehaviour, IEventListener
{
	public Pillar pillar;
    public GameObject container;

	public Pillar mInstance;
	public string mStartEvent = null;

	// Use this for initialization
	void Start () 
	{
		RegisterEvents();
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	/// <summary>
	/// Spawns a new pillar at the template's pose under the container, raising it at once.
	/// </summary>
	private void SpawnPillar()
    {
        // only instantiate if we don't have an instance or if we pillar is dead
        if ( mInstance == null || mInstance.pillarDead() )
        {
			mInstance = Instantiate(pillar, new Vector3(0, 0, 0), Quaternion.identity) as Pillar;
			mInstance.transform.parent = this.container.transform;
			mInstance.transform.position = this.pillar.transform.position;
			mInstance.transform.rotation = this.pillar.transform.rotation;
			mInstance.gameObject.SetActive(true);
			mInstance.publicRaisePillars();
        }
    }

    private void RegisterEvents()
    {
        // Without a start event nothing is registered and no pillar ever spawns.
        if ( mStartEvent != null && mStartEvent.Length > 0 )
        {
            EventManager.GetInstance().AddListener( mStartEvent, this );
        }
	}
	
	
	
	public void OnEvent(string eventString, string userData)
	{
        if ( eventString == mStartEvent )
        {
			SpawnPillar();
        }
    }	
}
