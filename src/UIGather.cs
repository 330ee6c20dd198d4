/*
 * Fills this object with copies of the prefabs in Windows when play starts, and lets the editor
 * rebuild or remove those copies through two inspector flags. Copies keep their prefab's name, and
 * Clear finds them again by that name. InEditMode set to true turns off both gathering and
 * clearing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGather : MonoBehaviour {

	public GameObject[] Windows;
	public bool DebugGatherWindowsInEditor = false;
	public bool DebugDestroyWindowsInEditor = false;
	public bool InEditMode = false;

	void	GatherWindows(){
		if(this.InEditMode)
			return;
		foreach(GameObject window in this.Windows){
			if (window == null)
			{
				Debug.Log (window);
				continue;
			}
			GameObject clone = GameObject.Instantiate(window) as GameObject;
			// Keeping the prefab's name, instead of the "(Clone)" suffix that Instantiate adds, is
			// what lets Clear match these children by name.
			clone.name = window.name;
			clone.transform.SetParent(this.transform, false);
			clone.transform.localScale = Vector3.one;
		}
	}
	
	// Use this for initialization
	void Start () {
		if(Application.isPlaying && !this.InEditMode)
			GatherWindows();
	}
	
	// Update is called once per frame
	void Update () {
		if(!Application.isPlaying){
			if(this.DebugGatherWindowsInEditor){
				// The flag is cleared first so that one tick of the toggle acts once; the rebuild
				// then runs on every UIGather in the scene, not only on this one.
				this.DebugGatherWindowsInEditor = false;
				UIGather[] gatherer = GameObject.FindObjectsOfType<UIGather>() as UIGather[];
				foreach(UIGather window in gatherer){
					window.Clear ();
					window.GatherWindows ();
				}
			}
			if(this.DebugDestroyWindowsInEditor){
				this.DebugDestroyWindowsInEditor = false;
				UIGather[] gatherer = GameObject.FindObjectsOfType<UIGather>() as UIGather[];
				foreach(UIGather window in gatherer){
						window.Clear ();
				}
			}
		}
	}

	void Clear(){
		if(!Application.isPlaying && !this.InEditMode){
			// Walking the children from last to first keeps the indices of the children not yet
			// visited valid as matches are destroyed.
			for(int i = this.transform.childCount -1; i >= 0; --i){
				Transform child = this.transform.GetChild(i);
				foreach(GameObject window in this.Windows){
					if(child.name == window.name){
						GameObject.DestroyImmediate(child.gameObject);
						break;
					}
				}
			}
		}
	}
}
