/*
 * Listens to every global event and collects those from StartEvent through EndEvent inclusive. On
 * EndEvent it writes them one per line to a text file named after CutSceneName under
 * Assets/Resources/GameData/CutScenes, then stops listening, so each component records only once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


/*
Records switch and pickup events that happen during cutscenes, then saved them in a file for playback during gameplay
*/
public class RecordCutScene : MonoBehaviour, IEventListener
{
    public string StartEvent;
    public string EndEvent;

    public string CutSceneName;
	
    List<string> mEvents = new List<string>();

    bool mRecording;


    void Start()
    {
        EventManager.GetInstance().AddGlobalListener(this);
    }

    public void OnEvent(string eventString, string userData)
    {
        // The add runs before the flag changes, so both boundary events land in the list.
        if (mRecording || eventString == StartEvent || eventString == EndEvent)
        {
            mEvents.Add(eventString);
        }

        if (eventString == StartEvent)
        {
            mRecording = true;
        }
        else if (eventString == EndEvent)
        {
            mRecording = false;
            Save();

            EventManager.GetInstance().RemoveGlobalListener(this);
        }        
    }

    void Save()
    {
        string fileName = "Assets/Resources/GameData/CutScenes/" + CutSceneName + ".txt";

        // The file is truncated first so that the appends below replace any earlier recording.
        File.WriteAllText(fileName, string.Empty);

        using (StreamWriter sw = File.AppendText(fileName))
        {
            foreach (string eventString in mEvents)
            {
                sw.WriteLine(eventString);
            }
        }

        Debug.Log("Saved cutscene events to " + fileName);
    }
}
