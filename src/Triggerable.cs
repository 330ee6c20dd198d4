/*
 * Base for objects driven by TriggerSwitch: the four hooks do nothing by default, and
 * GetNetworkView asserts and returns null unless overridden.
 */
using UnityEngine;

public class Triggerable : MonoBehaviour
{
	public virtual void OnTriggerSwitchPlayerEnter(GameObject obj, ToyManager.eToy toyType) {} 
	public virtual void OnTriggerSwitchPlayerExit(GameObject obj, ToyManager.eToy toyType) {} 
	
	public virtual void OnTriggerSwitchEnter() {}
	public virtual void OnTriggerSwitchExit() {}

	public virtual NetworkView GetNetworkView() { Utils.Assert(false, "Need to override GetNetworkView()"); return null; }
}
