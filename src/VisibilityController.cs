/*
 * Shows or hides a configured set of objects: Start sets them all to the opposite of StartHidden,
 * and the event methods switch on or off those whose name matches.
 */
using UnityEngine;

public class VisibilityController : MonoBehaviour {

	public GameObject[] Objects;
	public bool StartHidden = true;

	private void Start () {
		resetAllEvents();
	}

	public void resetAllEvents(){
		bool onOff = !StartHidden;
		foreach(GameObject go in Objects){
			go.SetActive( onOff );
		}
	}

	/// <summary>
	/// Every object with a matching name changes, so objects with duplicate names switch together.
	/// </summary>
	public void eventObjectOn(string objectName){
		foreach(GameObject go in Objects){
			if(go.name == objectName){
				go.SetActive( true );
			}
		}
	}

	public void eventObjectOff(string objectName){
		foreach(GameObject go in Objects){
			if(go.name == objectName){
				go.SetActive( false );
			}
		}
	}
}
