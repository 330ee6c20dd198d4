/*
 * Loads the StartScreen scene as soon as this component starts.
 */
using UnityEngine;

public class DownloadObbExample : MonoBehaviour
{
	private string nextScene = "StartScreen";
	
	void Start()
	{
		Application.LoadLevel(nextScene);
	}
}
