/*
 * Shows one-shot in-game messages for each level, using a static table that maps level IDs to
 * event names and each message's tag and text. Initialize subscribes to the scene's events, and
 * OnEvent posts the matching message to the message window and then unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

// This class is really only for Level 1, but have it here for
// generic use in case we have the same occourance in other levels
public class GameMessagesManager : IEventListener
{
    public class GameMessageData
    {
        public Dictionary<string, MessageData> eventToMsgMap = new Dictionary<string, MessageData>();
    }

    public class MessageData
    {
        public string tag;
        public string msg;
    }

    /// <summary>
    /// Static, so registrations are shared by every instance and outlive any single scene.
    /// </summary>
    static Dictionary<string, GameMessageData> mMessageDatas = new Dictionary<string, GameMessageData>();

    public static void RegisterGameMessage(string levelID, GameMessageData gmd)
    {
        // Dictionary.Add throws if the level ID is already registered, so each level can be
        // registered only once.
        mMessageDatas.Add(levelID, gmd);
    }

    public void Initialize(string sceneName)
    {
        // A null or unregistered scene name subscribes to nothing.
        if (sceneName != null)
        {
            if (mMessageDatas.ContainsKey(sceneName))
            {
                GameMessageData gmd = mMessageDatas[sceneName];
                foreach (string eventStr in gmd.eventToMsgMap.Keys)
                {
                    EventManager.GetInstance().AddListener(eventStr, this);
                }
            }
        }
    }

    public void OnEvent(string eventString, string userData)
    {
        // The lookup uses the current level ID rather than the scene name passed to Initialize.
        string currLevelID = GameSingletons.GetInstance().GetCurrentLevelID();
        if (mMessageDatas.ContainsKey(currLevelID))
        {
            GameMessageData gmd = mMessageDatas[currLevelID];
            if (gmd.eventToMsgMap.ContainsKey(eventString))
            {
                MessageData messageData = gmd.eventToMsgMap[eventString];
                UIManager.GetInstance().GetMessageWindow().AddMessage(messageData.tag, messageData.msg);
                // remove it, so that we don't do it twice
                EventManager.GetInstance().RemoveListener(eventString, this);
            }
        }
    }
}
