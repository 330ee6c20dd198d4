/*
 * Runs the game's networking on Unity's legacy Network and MasterServer APIs, acting as either the
 * server or a client. A client sends its local player's actions to the server as RPCs, and the
 * server applies them to its own copies and relays them to the other peers. Most client handlers
 * ignore messages about their own GUID. Per-player level, toy, position and pending move live in
 * mClientServerPacketDatas, keyed by network GUID. The server also tracks each client's
 * NetworkPlayer, which NPCs each client has active, and which NPCs were destroyed, so that a
 * client joining late can be resynced through SendToServerSync. A state machine shared by both
 * roles runs the world lobby map vote: the server drives the transitions and pushes each new state
 * to the clients, while OnGUI draws a debug panel laid out by a row cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Net.NetworkInformation;
using NetworkSerialization;

public class ClientServer : MonoBehaviour
{
	/// <summary>
	/// Static, so the static LoadLevelFinished can send it. A client sets it to Network.player.guid
	/// in OnConnectedToServer, and the server sets it to the machine name plus ":" plus
	/// mClusterPort in StartServer. The Client* send methods only fire once the local player
	/// controller carries this same value.
	/// </summary>
	static  string mGUID = "Requires connection";

	static string kAWS = "203.0.113.10";
	static string kLocalhost = "127.0.0.1";
	/// <summary>
	/// Seeds mMasterServerIP and mFacilitatorIP below; ReadArgs or the public setters can replace
	/// them before StartClient or StartServer applies them.
	/// </summary>
	static string kServerIP = kLocalhost;

	/// <summary>
	/// Passed to Network.InitializeServer as the connection limit.
	/// </summary>
	public int MaxNumPlayers = 8;
	/// <summary>
	/// x and y form the OnGUI layout cursor; OnGUI resets y to 0 and each drawn row adds 25.
	/// </summary>
	int x = 500;
	int y = 0;


	/// <summary>
	/// Lets ReadArgs parse the command line only once; ReadArgs clears it on its first call.
	/// </summary>
	bool mReadInput = true;	
	/// <summary>
	/// Appended to by DebugLog and shown in the scroll view when mShowLogs is set; nothing in this
	/// class clears it.
	/// </summary>
	string mLogs = string.Empty;

	/// <summary>
	/// Used both to register the host and to request the host list, so servers and clients only
	/// find each other when they share this value.
	/// </summary>
	string mGameTypeName = "LegendNetworkGameType";
	/// <summary>
	/// The port the server listens on; it also becomes the suffix of the server's GUID.
	/// </summary>
	int mClusterPort = 50;


	string mMasterServerIP = kServerIP;
	string mFacilitatorIP = kServerIP;
	int mMasterServerPort = 23466;
	int mFacilitatorPort = 50005;

	Vector2 scrollPosition = new Vector2(100,200);

	/// <summary>
	/// The host picked most recently in ConnectTo.
	/// </summary>
	HostData mHostData;
	/// <summary>
	/// While disconnected with an empty host list, UpdateClient counts this down and re-requests
	/// the list each time it drops below zero, then resets it to 1 second.
	/// </summary>
	float mCheckServerTimer = 0.0f;
	/// <summary>
	/// The server batches move orders; ServerUpdate flushes them whenever this runs out and then
	/// resets it to 0.5 seconds.
	/// </summary>
	float mSendPositionsTimer = 0.0f;
	/// <summary>
	/// The role chosen through the UI, set by StartClient or StartServer and reset on disconnect.
	/// It can differ from Network.peerType: StartClient sets Client before any connection exists.
	/// OnGUI picks its panel from it, and two server RPC handlers use it as their guard.
	/// </summary>
	NetworkPeerType mLocalNetworkType = NetworkPeerType.Disconnected;

	bool mShowLogs = false;
	bool mStartAsServer = false;

	/// <summary>
	/// Server only: GUID to NetworkPlayer handle, filled in OnPlayerConnected and used to address
	/// RPCs to a single client. GetNetworkPlayer indexes it directly, so the GUID must be present.
	/// </summary>
	Dictionary<string, NetworkPlayer> mNetworkPlayers = new Dictionary<string, NetworkPlayer>();


	/// <summary>
	/// Server only: for each client GUID, the NPC view IDs that client reported active through
	/// SendToNPCServerSetActive. The NPCServer* broadcasts reach a client only if the NPC is in its
	/// list.
	/// </summary>
	Dictionary<string, List<NetworkViewID>> mClientsToActiveNPCs = new Dictionary<string, List<NetworkViewID>>();
	/// <summary>
	/// On the server, every view ID passed to NPCServerDestroy, sent to each client that syncs. On
	/// a client, the IDs received in SendToClientSyncNPCs.
	/// </summary>
	List<NetworkViewID> mDestroyedNPCs = new List<NetworkViewID>();
	/// <summary>
	/// Per-player state on both sides, keyed by GUID. Several handlers index it directly, so they
	/// need the GUID to be registered first.
	/// </summary>
	Dictionary<string, ClientServerPacketData> mClientServerPacketDatas = new Dictionary<string, ClientServerPacketData>();

	/// <summary>
	/// Filled lazily from Network.player.ipAddress on first use and then reused.
	/// </summary>
	string mServerIPAddress = string.Empty;



	
	/// <summary>
	/// Handlers are registered in InitializeWorldLobby; UpdateMapVote ticks the machine every frame
	/// while connected as either role.
	/// </summary>
	StateMachine mWorldLobbyStateMachine = new StateMachine();
	/// <summary>
	/// Voting lasts this long from the first frame of kState_VotingInProgress on the server.
	/// </summary>
	const float kVoteTimerInSeconds = 5.0f;
	/// <summary>
	/// Voter GUID to voted level ID; each voter holds one entry, and a later vote by the same GUID
	/// overwrites the earlier one.
	/// </summary>
	Dictionary<string, string> mMapVote = new Dictionary<string, string>();
	/// <summary>
	/// Negative means no countdown is running. SendToServerSetMapVote starts a new round only while
	/// this is negative and mMapVote is empty.
	/// </summary>
	float mVoteTimer = -1.0f;
	/// <summary>
	/// The whole-second value last posted, so the timer message is re-posted only when the integer
	/// part changes.
	/// </summary>
	int mPrettyPrintVoteTimer = -1;
	string mCurrentVotedLevelID = string.Empty;
	/// <summary>
	/// Static, so the static LoadLevelFinished can send RPCs; the first Awake fetches it from
	/// GameSingletons and later instances keep that one.
	/// </summary>
	static NetworkView mNetworkView;
	
	/// <summary>
	/// The server changes this through SetLevelLoadedAndReadyOnServer, which broadcasts it; clients
	/// receive it through SendToClientSyncWorldLobby.
	/// </summary>
	bool mbLevelLoadedAndReadyOnServer = false;

	/// <summary>
	/// Keys for the lobby state machine, also sent as plain ints over RPC.
	/// </summary>
	public const int kState_WaitingForVoteStart		= 0;
	public const int kState_VotingInProgress			= 1;
	public const int kState_CalculateResults			= 2;
	public const int kState_VotingOver					= 3;

	// The world lobby states under the names MapScreenWindow reads.
	public static class WorldLobbyConstants
	{
		/// <summary>
		/// State_ActiveGame takes the value of kState_CalculateResults (2) and State_LoadingPhase
		/// takes kState_VotingOver (3), so a check against these names matches those vote states.
		/// </summary>
		public enum eState { State_Start = kState_WaitingForVoteStart, State_VotingPhase = kState_VotingInProgress, State_ActiveGame = kState_CalculateResults, State_LoadingPhase = kState_VotingOver }
	}

	/// <summary>
	/// Sent as an int by NPCServerDie; on the client it selects whether EnemyBase or
	/// SmashableObject receives RemoteDie.
	/// </summary>
	public enum RemoteClassType
	{
		kEnemyBase,
		kSmashableObject,
	};

	/// <summary>
	/// Client only, and only after OnConnectedToServer has stamped mGUID onto the local player
	/// controller; the toy travels as its int value.
	/// </summary>
	public void ClientUpdateToy( ToyManager.eToy toy )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{			
				mNetworkView.RPC("SendToServerChangeToy", RPCMode.Server, new object[] { mGUID, (int)toy });
			}
		}
	}
	

	/// <summary>
	/// Unlike its siblings, this compares mGUID with the guid passed in rather than with the local
	/// controller's GUID.
	/// </summary>
	public void ClientTogglePlayer(string guid, bool toggle)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == guid )
			{			
				mNetworkView.RPC("SendToServerTogglePlayer", RPCMode.Server, new object[] { mGUID, toggle });
			}
		}
	}

	/// <summary>
	/// The level is recorded locally before the server is told, so GetLevelLocalPlayerIsIn on this
	/// client reflects the change at once. This needs an entry for mGUID, which the server's
	/// SendToClientRegisterUser broadcast creates.
	/// </summary>
	public void ClientChangeLevel(string levelID)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				mClientServerPacketDatas[mGUID].SetLevel( levelID );
				mNetworkView.RPC("SendToServerChangeLevel", RPCMode.Server, new object[] { mGUID, levelID });
			}
		}	
	}
	
	public void ClientTaskGotoLocation( Vector3 targetPos, PlayerBase.eMoveSpeed speedType )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				// Rounds each axis to 3 decimals, for example 1.23456 becomes 1.235. The server
				// stores the result and forwards it only on its next batched flush in
				// ServerUpdate.
				Vector3 roundedPos = new Vector3((float)Math.Round(targetPos.x, 3), (float)Math.Round(targetPos.y, 3), (float)Math.Round(targetPos.z, 3));

				mNetworkView.RPC("SendToServerTaskGotoLocation", RPCMode.Server, new object[] { mGUID, roundedPos, (int)speedType });
			}
		}	
	}
	
	public void ClientTaskAttackEnemy( NetworkViewID nvID, bool bUseDefaultWeapon )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				// nvID is the target enemy's NetworkView ID; the server ignores the request if it
				// cannot find that view.
				mNetworkView.RPC("SendToServerTaskAttackEnemy", RPCMode.Server, new object[] { mGUID, nvID, bUseDefaultWeapon });
			}
		}	
	}
	
	public void ClientCastSpell( int attackNum )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				mNetworkView.RPC("SendToServerCastSpell", RPCMode.Server, new object[] { mGUID, attackNum } );
			}
		}	
	}
	
	public void ClientShootAtTarget( Vector3 targetPos )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				mNetworkView.RPC("SendToServerShootAtTarget", RPCMode.Server, new object[] { mGUID, targetPos } );
			}
		}		
	}

	/// <summary>
	/// Only OnApplicationQuit calls this, and it disconnects only while connected as a client.
	/// </summary>
	void ClientOnApplicationQuit()
	{   //Clean up network
		if(Network.peerType == NetworkPeerType.Client)
		{
			DisconnectClient();
		}
	}

	void ClientUpdate()
	{
	}

	/// <summary>
	/// Called from OnGUI when the chosen role is Client. While disconnected it lists hosts or keeps
	/// re-requesting them; once connected it shows a status box and a Logout button.
	/// </summary>
	void UpdateClient()
	{
		if(Network.peerType == NetworkPeerType.Disconnected)
		{
			// PollHostList returns the last list the master server sent; it stays empty until a
			// RequestHostList reply arrives.
			if(MasterServer.PollHostList().Length == 0)
			{
				mCheckServerTimer -= Time.deltaTime;
				if(mCheckServerTimer < 0.0f)
				{
					mCheckServerTimer = 1.0f;
					RefreshList();
				}

				if (GUI.Button(new Rect(x, y,100,25), "Back")) 
				{
					DisconnectClient();
				}
				y += 25;	
			}
			else
			{		
				GUI.Label(new Rect(x,y,100,25),"Client","box");
				y += 25;
				HostData[] hostData = MasterServer.PollHostList();
				for(var i = 0; i < hostData.Length; i++)
				{
					// A null password makes ConnectTo use the Network.Connect overload without a
					// password.
					if(GUI.Button(new Rect(x,y,300,25), "connect to " + hostData[i].gameName))
						ConnectTo(hostData[i], null);
					y += 25;
				}
				if(GUI.Button(new Rect(x,y,100,25), "Refresh List"))
				{
					RefreshList();
				}
				y += 25;
			}
		}
		else
		{
			GUI.Label(new Rect(x,y,100,25),"Client","box");
			y += 25;
			// Shows the master server address, not the address of the host that was joined.
			GUI.Label(new Rect(x,y,300,25),"Connected to: " + string.Format("{0}", mMasterServerIP),"box");
			y += 25;

			if(GUI.Button(new Rect(x,y,100,25), "Logout","box"))
			{
				DisconnectClient();
			}
			y += 25;
		}
	}

	/// <summary>
	/// Stores the chosen host and returns Unity's connection result. An empty or null password
	/// selects the overload without a password; success is only reported later, through
	/// OnConnectedToServer.
	/// </summary>
	public NetworkConnectionError ConnectTo(HostData hostData, string password)
	{
		mHostData = hostData;

		Debug.Log("Client connect to: " + mMasterServerIP + " (" + mHostData.ip[0] + ") : " + mHostData.port);

		if( string.IsNullOrEmpty(password) )
			return Network.Connect(mHostData);
		else
			return Network.Connect(mHostData, password);
	}

	public void RefreshList()
	{
		// Clearing first stops PollHostList from returning stale hosts while the new request is
		// pending.
		MasterServer.ClearHostList();
		MasterServer.RequestHostList(mGameTypeName);
	}

	/// <summary>
	/// Network.Disconnect(250) waits up to 250 ms to notify the server. The role is reset even if
	/// no connection was made, which sends OnGUI back to the start buttons.
	/// </summary>
	public void DisconnectClient()
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			Network.Disconnect(250);
		}

		SetClientToDisconnected();
	}

	void SetClientToDisconnected()
	{
		mLocalNetworkType = NetworkPeerType.Disconnected;
	}

	/// <summary>
	/// Unity calls this on the client once the connection is up. It adopts the assigned GUID,
	/// clears EnemyBase and SmashableObject state recorded before connecting, and stamps the GUID
	/// on PlayerManager and the local controller; this enables the Client* send methods. It then
	/// asks the server for the current vote data.
	/// </summary>
	void OnConnectedToServer()
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mGUID = Network.player.guid;
			DebugLog(Network.peerType + " OnConnectedToServer : " + mGUID + " : " + Network.player.guid);
			EnemyBase.ClearPreConnections();
			SmashableObject.ClearPreConnections();
			PlayerManager.GetInstance().SetLocalNetworkGUID( mGUID );
		
			PlayerController localPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();
			localPlayerController.SetNetWorkGUID(mGUID);

			// if currently in a vote, say hi
			ClientSyncWorldLobby();
		}
	}

	/// <summary>
	/// On a client, resets the role and removes every remote player object PlayerManager holds.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info) 
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			SetClientToDisconnected();
			PlayerManager.GetInstance().DestroyRemotePlayers();
		}	
	}

	/// <summary>
	/// Static resync after a level load on a client; nothing is sent without a local player
	/// controller. Toy and position go out before the sync request, so the server has this player's
	/// current data when it answers with every player's state and the destroyed NPC list.
	/// </summary>
	public static void LoadLevelFinished()
	{
		// Synchronise post load level
		if(Network.peerType == NetworkPeerType.Client)
		{
			PlayerController localPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();
			if(localPlayerController != null)
			{
				// Send local data to server...
				ToyManager.eToy toy = localPlayerController.getToy();
				mNetworkView.RPC("SendToServerChangeToy", RPCMode.Server, new object[] { mGUID, (int)toy });
				
				mNetworkView.RPC("SendToServerWarpToPos", RPCMode.Server, new object[] { mGUID, localPlayerController.GetTargetPos() });
				mNetworkView.RPC("SendToServerSync", RPCMode.Server, new object[] { mGUID });

				// Tell the non mandatory synced objects that the client has connected...
				EnemyBase.OnConnectedToServer();
				SmashableObject.OnConnectedToServer();
		
				// Get synced with the towers
				EnemyTower[] enemyTowers = FindObjectsOfType<EnemyTower>();
				foreach(EnemyTower enemy in enemyTowers)
				{
					enemy.syncTaskWithServer();
				}
			}
		}
	}

	/// <summary>
	/// Decodes the four buffers built by SendAllPlayersState. GUIDs and levels are each an int32
	/// count, then per string an int32 length and that many 2-byte chars; for example one GUID "ab"
	/// takes 4+4+2+2 = 12 bytes. Toys hold one int32 per player and positions three floats per
	/// player. Index i in every buffer refers to the same player.
	/// </summary>
	[RPC]
	void SendToClientSync(byte[] guidsArray, byte[] toyArray, byte[] posArray, byte[] levelArray)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			DebugLog(Network.peerType + ": Sync ");

			List<string> guidsList = new List<string>();
			int i = 0;
			int numGUIDS = BitConverter.ToInt32(guidsArray, i); i+=4;
			for(int guidIterator = 0; guidIterator < numGUIDS; ++guidIterator)
			{
				int length = BitConverter.ToInt32(guidsArray, i); i+=4;
				string guidString = string.Empty;
				for(int charIterator = 0; charIterator < length; ++charIterator)
				{
					char guidChar = BitConverter.ToChar(guidsArray, i); i+=2;
					guidString += guidChar;
				}
				
				guidsList.Add(guidString);
			}
			
			// Four bytes per toy, so a 12-byte buffer yields 3 toys.
			int[] toyIntArray = new int[toyArray.Length / 4];
			for(int toyIterator = 0; toyIterator < toyIntArray.Length; ++toyIterator)
			{
				int toyInt = BitConverter.ToInt32(toyArray, (4*toyIterator));
				toyIntArray[toyIterator] = toyInt;  
			}
			
			float[] posFloatArray = new float[posArray.Length / 4];
			for(int posIterator = 0; posIterator < posFloatArray.Length; ++posIterator)
			{
				float f = BitConverter.ToSingle(posArray, (4*posIterator));
				posFloatArray[posIterator] = f;  
			}
			
			List<string> levelsList = new List<string>();
			i = 0;
			int numLevels = BitConverter.ToInt32(levelArray, i); i+=4;
			for(int levelIterator = 0; levelIterator < numLevels; ++levelIterator)
			{
				int length = BitConverter.ToInt32(levelArray, i); i+=4;
				string levelString = string.Empty;
				for(int charIterator = 0; charIterator < length; ++charIterator)
				{
					char levelChar = BitConverter.ToChar(levelArray, i); i+=2;
					levelString += levelChar;
				}
				
				levelsList.Add(levelString);
			}
			
			for(int i_guid = 0; i_guid < guidsList.Count; ++i_guid)
			{
				string currentGUID = guidsList[i_guid];
				// The position of player i occupies floats 3i to 3i+2; player 1 reads floats 3, 4
				// and 5.
				Vector3 currentPos = new Vector3(posFloatArray[3 * i_guid], posFloatArray[3 * i_guid + 1], posFloatArray[3 * i_guid + 2]);
				ToyManager.eToy currentToy = (ToyManager.eToy) toyIntArray[i_guid];
				
				string currentLevelID = levelsList[i_guid];
				
				// This client's own entry is skipped; the local player is driven locally.
				if(currentGUID != mGUID)
				{
					DebugLog(Network.peerType + ": Sync data: " + currentGUID + " : " + currentPos);
					
					// The order matters. Registering creates the packet entry and controller.
					// ChangeLevel then writes into that entry, and ChangeToy compares levels to
					// decide visibility, so it has to come after the level is set. Warp needs the
					// controller.
					SendToClientRegisterUser(currentGUID);
					SendToClientChangeLevel(currentGUID, currentLevelID);
					SendToClientChangeToy(currentGUID, (int)currentToy);
					SendToClientWarpToPos(currentGUID, currentPos);
				}
			}
		}
	}

	/// <summary>
	/// Creates the packet entry if missing and resets its level to empty even if it already
	/// existed. A controller is created only for other players, so this client's own GUID gets a
	/// packet entry but no controller.
	/// </summary>
	[RPC]
	void SendToClientRegisterUser(string guid)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{	
			if(mClientServerPacketDatas.ContainsKey(guid) == false)
			{
				mClientServerPacketDatas.Add(guid, new ClientServerPacketData());
			}

			mClientServerPacketDatas[guid].SetGUID(guid);
			mClientServerPacketDatas[guid].SetLevel(string.Empty);

			if(guid != mGUID)
			{
				DebugLog(Network.peerType + ": Register " + guid);
				
				PlayerManager.GetInstance().CreatePlayerController(guid);
			}
		}
	}
	
	/// <summary>
	/// Removing a GUID that is not present does nothing; only other players' objects are destroyed.
	/// </summary>
	[RPC]
	void SendToClientUnregisterUser(string guid)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{	
			DebugLog(Network.peerType + ": Unregister " + guid);
			mClientServerPacketDatas.Remove(guid);

			if(guid != mGUID)
			{
				PlayerManager.GetInstance().DestroyPlayer(guid);
			}
		}
	}

	/// <summary>
	/// A remote player is shown and switched to the new toy only if its recorded level equals the
	/// local player's level; otherwise it is hidden. For example, remote in "A" and local in "B"
	/// gives TogglePlayer(false). The GUID is re-stamped on the controller afterwards.
	/// </summary>
	[RPC]
	void SendToClientChangeToy(string guid, int toyAsInt)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				ToyManager.eToy clientToy = (ToyManager.eToy)toyAsInt;
				DebugLog(Network.peerType + ": ChangeToy " + guid + " : " + clientToy + " : " + GetLevelPlayerIsIn(guid) + " : " + GetLevelLocalPlayerIsIn());
				
				if(GetLevelPlayerIsIn(guid) == GetLevelLocalPlayerIsIn())
				{
					PlayerManager.GetInstance().TogglePlayer(guid, true);
					PlayerManager.GetInstance().SwitchPlayer(guid, clientToy);
				}
				else
				{
					PlayerManager.GetInstance().TogglePlayer(guid, false);
				}

				var playerController = PlayerManager.GetInstance().GetPlayerController( guid );
				if( playerController != null)
					playerController.SetNetWorkGUID(guid);
			}
		}	
	}
	
	[RPC]
	void SendToClientTogglePlayer(string guid, bool toggle)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				DebugLog(Network.peerType + ": TogglePlayer " + guid + " : " + toggle);
				
				PlayerManager.GetInstance().TogglePlayer(guid, toggle);
			}
		}	
	}

	
	/// <summary>
	/// Only records the level; visibility is recomputed on the next ChangeToy for that player.
	/// Needs the GUID to be registered.
	/// </summary>
	[RPC]
	void SendToClientChangeLevel(string guid, string levelID)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				DebugLog(Network.peerType + ": ChangeLevel " + guid + " : " + levelID);
				
				mClientServerPacketDatas[guid].SetLevel( levelID );
			}
		}		
	}

	/// <summary>
	/// The server answers with the level it actually has loaded; a client answers with its own
	/// packet entry, which ClientChangeLevel keeps current.
	/// </summary>
	public string GetLevelLocalPlayerIsIn()
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			return GameSingletons.GetInstance().GetCurrentLevelID();
		}
		else
		{
			return GetLevelPlayerIsIn(PlayerManager.GetInstance().GetLocalNetworkGUID());
		}
	}

	/// <summary>
	/// Unknown GUIDs yield an empty string, so two unregistered players compare as being in the
	/// same level.
	/// </summary>
	public string GetLevelPlayerIsIn(string guid)
	{
		if(mClientServerPacketDatas.ContainsKey(guid) )
		{
			return mClientServerPacketDatas[guid].GetLevelID();
		}

		return string.Empty;
	}

	/// <summary>
	/// The remote copy is placed at pos with its rotation reset to identity; missing controllers or
	/// bodies are skipped silently.
	/// </summary>
	[RPC]
	void SendToClientWarpToPos(string guid, Vector3 pos)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				DebugLog(Network.peerType + ": Warp To Pos " + guid + " : " + pos);

				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
				if(playerController != null && playerController.getPlayerBase() != null)
				{
					playerController.getPlayerBase().warpToLocation( pos, Quaternion.identity );
				}
			}
		}
	}
	
	/// <summary>
	/// Replays the attack number received from the server on the remote player's controller, if it
	/// exists.
	/// </summary>
	[RPC]
	void SendToClientCastSpell(string guid, int attackNum)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
				if(playerController != null)
				{
					playerController.RemoteSetPlayerAttack( attackNum );
				}
			}
		}	
	}
	
	/// <summary>
	/// The shot starts from the remote player's own transform.
	/// </summary>
	[RPC]
	void SendToClientShootAtTarget(string guid, Vector3 targetPos)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
				if(playerController != null)
				{
					playerController.RemoteShootAtTarget( playerController.getPlayerTransform(), targetPos );
				}
			}
		}	
	}
	
	/// <summary>
	/// Skipped if either the target view or the player controller cannot be found on this client.
	/// </summary>
	[RPC]
	void SendToClientTaskAttackEnemy(string guid, NetworkViewID viewID, bool bUseDefaultWeapon)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				DebugLog(Network.peerType + ": Attack Enemy " + guid + " : " + viewID + " : " + bUseDefaultWeapon);

				NetworkView targetNetworkView = NetworkView.Find( viewID );
				if( targetNetworkView != null )
				{
					GameObject targetGameObject = targetNetworkView.gameObject;				
					PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
					if(playerController != null)
					{
						playerController.RemoteAttackEnemy( playerController.getPlayerTransform(), targetGameObject, bUseDefaultWeapon );
					}
				}
			}
		}	
	}
	
	/// <summary>
	/// Arrives from the server's batched flush in ServerUpdate rather than directly from the
	/// requesting client.
	/// </summary>
	[RPC]
	void SendToClientTaskGotoLocation(string guid, Vector3 targetPos, int speedTypeAsInt)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			if(guid != mGUID)
			{
				PlayerBase.eMoveSpeed speedType = (PlayerBase.eMoveSpeed)speedTypeAsInt;
				
				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
				if(playerController != null && playerController.getPlayerBase() != null)
				{
					playerController.getPlayerBase().RemoteTaskGotoLocation( targetPos, speedType );
				}
			}
		}	
	}
	
	/// <summary>
	/// The object found by view ID is expected to carry a Triggerable component.
	/// </summary>
	[RPC]
	void SendToClientOnTriggerSwitchEnter( NetworkViewID viewID )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				
				Triggerable triggerable = targetGameObject.GetComponent<Triggerable>();
				triggerable.OnTriggerSwitchEnter();
			}
		}
	}
	
	[RPC]
	void SendToClientOnTriggerSwitchExit( NetworkViewID viewID )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				
				Triggerable triggerable = targetGameObject.GetComponent<Triggerable>();
				triggerable.OnTriggerSwitchExit();
			}
		}
	}
	
	/// <summary>
	/// userData is never null here, because ServerEvent replaces a null with an empty string before
	/// sending.
	/// </summary>
	[RPC]
	void SendToClientEvent( NetworkViewID viewID, string eventString, string userData )
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				
				EventManager eventManager = targetGameObject.GetComponent<EventManager>();
				eventManager.RemoteTriggerEvent(eventString, userData);
			}
		}
	}

	public static ClientServer GetInstance()
	{
		return GameSingletons.GetInstance().GetClientServer();
	}

	/// <summary>
	/// Shares the network view across instances and enters kState_WaitingForVoteStart, so the vote
	/// handlers exist before the first Update.
	/// </summary>
	void Awake()
	{
		if(mNetworkView == null) 
			mNetworkView = GameSingletons.GetInstance().GetNetworkView();	


		InitializeWorldLobby();
	}

	public void ProcessInput(GameInput.eTouchEvent type, Vector2 touchPos, int touchCount)
	{

	}

	/// <summary>
	/// While disconnected it parses the command line once and, if -server was given, starts the
	/// server. A failed start leaves peerType Disconnected and mStartAsServer set, so the attempt
	/// repeats on the next frame.
	/// </summary>
	void Update()
	{
		if(Network.peerType == NetworkPeerType.Disconnected)
		{
			ReadArgs();

			if(mStartAsServer)
			{
				StartServer(mMasterServerIP, mMasterServerPort, mFacilitatorIP, mFacilitatorPort);
			}
		}


		// Both roles tick the vote machine; each state handler branches on peer type itself.
		if(Network.peerType == NetworkPeerType.Client)
		{		
			UpdateMapVote();
			ClientUpdate();
		}

		if(Network.peerType == NetworkPeerType.Server)
		{
			UpdateMapVote();
			ServerUpdate();
		}

	}

	void OnApplicationQuit()
	{   //Clean up network
		ClientOnApplicationQuit();
	}

	/// <summary>
	/// Adds a newline only when the text lacks one, so each call ends up on its own log line.
	/// </summary>
	public void DebugLog(string s)
	{
		mLogs += s;
		if(!s.EndsWith("\n"))
		{
			mLogs += "\n";
		}
	}


	/// <summary>
	/// Dictionary indexing throws KeyNotFoundException when the GUID has not connected.
	/// </summary>
	NetworkPlayer GetNetworkPlayer(string guid)
	{
		return mNetworkPlayers[guid];
	}
	/// <summary>
	/// State_VotingOver uses this to reset the lobby once every client has left.
	/// </summary>
	int GetNumNetworkPlayers()
	{
		return mNetworkPlayers.Count;
	}	

	
	public void DebugShowLogs()
	{
		mShowLogs = !mShowLogs;
	}
	
	public NetworkPeerType GetLocalNetworkType()
	{
		return mLocalNetworkType;
	}
	
	public string GetMasterServerIP()
	{
		return mMasterServerIP;
	}
	
	/// <summary>
	/// These setters only change the fields; the values reach MasterServer and Network when
	/// StartClient or StartServer applies them through the four-argument SetMasterServerIP.
	/// </summary>
	public void SetMasterServerIP(string ip)
	{
		mMasterServerIP = ip;
	}

	public int GetMasterServerPort()
	{
		return mMasterServerPort;
	}

	public void SetMasterServerPort(int port)
	{
		mMasterServerPort = port;
	}

	public string GetFacilitatorIP()
	{
		return mFacilitatorIP;
	}

	public void SetFacilitatorIP(string ip)
	{
		mFacilitatorIP = ip;
	}

	public int GetFacilitatorPort()
	{
		return mFacilitatorPort;
	}

	public void SetFacilitatorPort(int port)
	{
		mFacilitatorPort = port;
	}

	public string GetGUID()
	{
		return mGUID;
	}

	/// <summary>
	/// Unity may call this several times per frame, so y is reset first. The chosen role picks the
	/// panel, and the log view is drawn below it.
	/// </summary>
	void OnGUI()
	{
		y = 0;
		if(mLocalNetworkType == NetworkPeerType.Server)
		{
			UpdateServer();
		}
		else if(mLocalNetworkType == NetworkPeerType.Client)
		{
			UpdateClient();
		}
		else
		{
			if(GUI.Button(new Rect(x,y,100,25), "Start Server"))
			{
				StartServer();
			}
			y += 25;
			if(GUI.Button(new Rect(x,y,100,25), "Start Client"))
			{
				StartClient();
			}
			y += 25;
		}

		if(mShowLogs)
		{
			// The scroll content is a fixed 280x4000 box, so log text beyond that height is not
			// reachable by scrolling.
			scrollPosition = GUI.BeginScrollView(new Rect(x,y,300,400), scrollPosition, new Rect(0,0,280,4000));
			GUI.Label(new Rect(0,0,280,4000), mLogs, "box");
			GUI.EndScrollView();
		}
	}

	/// <summary>
	/// Only applies the master server and facilitator settings and switches the UI to the host
	/// list; the connection itself starts from a "connect to" button.
	/// </summary>
	public void StartClient()
	{
		mLocalNetworkType = NetworkPeerType.Client;
			
		SetMasterServerIP(mMasterServerIP, mMasterServerPort, mFacilitatorIP, mFacilitatorPort);
	}

	public void StartServer()
	{

		SetMasterServerIP(mMasterServerIP, mMasterServerPort, mFacilitatorIP, mFacilitatorPort);
		StartServer(mMasterServerIP, mMasterServerPort, mFacilitatorIP, mFacilitatorPort);
	}

	/// <summary>
	/// The GUID is the machine name followed by ":50" with the default port, and it is registered
	/// as the game name that clients see in their host list. NAT punch-through is requested only
	/// when the machine lacks a public address. Any error resets the role and clears player data.
	/// </summary>
	void StartServer(string masterServerIP, int masterServerPort, string facilitatorIP, int facilitatorPort)
	{		

		SetMasterServerIP(masterServerIP, masterServerPort, facilitatorIP, facilitatorPort);

		mLocalNetworkType = NetworkPeerType.Server;
		mGUID = System.Environment.MachineName + ":" + mClusterPort;

		bool useNat = !Network.HavePublicAddress();
        NetworkConnectionError error = Network.InitializeServer(MaxNumPlayers, mClusterPort, useNat);
		if(error == NetworkConnectionError.NoError)
		{
        	MasterServer.RegisterHost(mGameTypeName, mGUID, "comment line");
			Debug.Log("Server: RegisterHost \n");
		}
		else
		{
			Debug.Log("Server ERROR: " + error + "\n");
			SetServerToDisconnected();
		}
	}

	// Command line: -server starts a server; -masterServerIP, -masterServerPort, -facilitatorIP and -facilitatorPort
	// each take the value that follows; -logs shows the network log.
	void ReadArgs()
	{
		// Each recognised flag takes the argument after it as its value, or an empty string at the
		// end. A missing or non-numeric port makes int.Parse throw; unknown arguments are ignored.
		if(!mReadInput)
		{
			return;
		}
		mReadInput = false;

		string[] args = System.Environment.GetCommandLineArgs();
		for(int i = 0; i < args.Length; ++i)
		{
			string value = (i + 1 < args.Length) ? args[i + 1] : string.Empty;
			switch(args[i])
			{
			case "-server":				mStartAsServer = true; break;
			case "-logs":				mShowLogs = true; break;
			case "-masterServerIP":		mMasterServerIP = value; break;
			case "-masterServerPort":	mMasterServerPort = int.Parse(value); break;
			case "-facilitatorIP":		mFacilitatorIP = value; break;
			case "-facilitatorPort":	mFacilitatorPort = int.Parse(value); break;
			}
		}
	}

	/// <summary>
	/// Applies the four settings to Unity's static MasterServer and Network configuration, which
	/// connecting and host registration read.
	/// </summary>
	void SetMasterServerIP(string masterServerIP, int masterServerPort, string facilitatorIP, int facilitatorPort)
	{
		MasterServer.ipAddress = masterServerIP;
		MasterServer.port = masterServerPort;
		Network.natFacilitatorIP = facilitatorIP;
		Network.natFacilitatorPort = facilitatorPort;
	}

	//NPC
	public void NPCClientSetActivate( NetworkViewID viewID, bool activate )
	{
		// Tells the server whether this client has the NPC active, which decides whether the
		// server's NPC broadcasts reach this client.
		if( Network.peerType == NetworkPeerType.Client && 
		    mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
		{
			mNetworkView.RPC("SendToNPCServerSetActive", RPCMode.Server, 
			                            new object[] 
			                            { 
				mGUID, 
				viewID,
				activate,
			});
		}
	}

	public void NPCClientRequestStateSync( NetworkViewID viewID )
	{
		if(Network.peerType == NetworkPeerType.Client )
		{
			// Logs even when the GUID guard below stops the request.
			DebugLog(Network.peerType + " NPCClientRequestSync : " + mGUID + " : " + viewID);
			if( mGUID == PlayerManager.GetInstance().GetLocalPlayerController().GetNetworkGUID() )
			{
				mNetworkView.RPC("SendToNPCServerRequestStateSync", RPCMode.Server, 
				                 new object[] 
				                 { 
					mGUID, 
					viewID,
				});
			}
		}
	}
	
	/// <summary>
	/// The buffer is an int32 count followed by three int32 values per view ID (allocated count,
	/// this ID, owner ID), 12 bytes each; two IDs make 4 + 24 = 28 bytes. Each NPC is destroyed
	/// locally through a direct call and remembered, so ClientIsNPCDestroyedOnServer reports it.
	/// </summary>
	[RPC]
	void SendToClientSyncNPCs(byte[] networkViewIDArray)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			DebugLog(Network.peerType + ": Sync NPCs ");
			List<NetworkViewID> networkViewIDList = new List<NetworkViewID>();
			
			int i = 0;
			int numNetworkViewIDs = BitConverter.ToInt32(networkViewIDArray, i); i+=4;
			for(int iterator = 0; iterator < numNetworkViewIDs; ++iterator)
			{
				int allocatedIDCount = BitConverter.ToInt32(networkViewIDArray, i); i+=4;
				int thisID = BitConverter.ToInt32(networkViewIDArray, i); i+=4;
				int ownerID = BitConverter.ToInt32(networkViewIDArray, i); i+=4;
				NetworkViewID newViewID = NetworkSerializationHelpers.ToViewID(allocatedIDCount, thisID, ownerID);
				
				SendToNPCClientDestroy(newViewID);
				mDestroyedNPCs.Add(newViewID);
			}
		}
	}
	
	public bool ClientIsNPCDestroyedOnServer(NetworkViewID viewID)
	{
		return mDestroyedNPCs.Contains(viewID);
	}
	
	//EnemyBase
	[RPC]
	void SendToNPCClientCurrentState( NetworkViewID viewID, int state, Vector3 pos, 
	                                 int randomSeed, string playerGUID, byte[] taskParamStream)
	{
		// The player GUID resolves to that player's transform, or null if unknown. The NPC is
		// moved to pos first, then handed the task, seed, target and parameters.
		if(Network.peerType == NetworkPeerType.Client)
		{
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(playerGUID);
			Transform transformTarget = null;
			if( playerController != null)
			{
				transformTarget = playerController.getPlayerTransform();
			}
			

			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				targetGameObject.transform.position = pos;
				
				
				EnemyBase enemyBase = targetGameObject.GetComponent<EnemyBase>();

				if(enemyBase != null)
				{
					enemyBase.RemoteSetTask(state, randomSeed, transformTarget, taskParamStream);
				}
			}
		}
	}

	
	/// <summary>
	/// The server's reply to NPCClientRequestStateSync, sent with a seed of 0; the object is
	/// expected to carry an IRemoteSync component.
	/// </summary>
	[RPC]
	void SendToNPCClientStateRequest( NetworkViewID viewID, int randomSeed, byte[] taskParamStream)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			DebugLog(Network.peerType + ": State Request " + viewID + " : " + randomSeed + " : " + taskParamStream);


			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;

				IRemoteSync enemyBase = targetGameObject.GetComponent<IRemoteSync>();
				enemyBase.RemoteSetTask(randomSeed, taskParamStream);
			}
		}
	}

	[RPC]
	void SendToNPCClientCurTargetTransform(NetworkViewID viewID, string targetNetworkGUID)
	{
		// An empty target GUID, or one with no controller, clears the NPC's target by passing
		// null.
		if(Network.peerType == NetworkPeerType.Client)
		{
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				EnemyBase enemyBase = targetGameObject.GetComponent<EnemyBase>();

				Transform transformTarget = null;
				if(string.IsNullOrEmpty(targetNetworkGUID) == false )
				{
					PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(targetNetworkGUID);
					if(playerController != null)
					{
						transformTarget = playerController.getPlayerTransform();
					}
				}
				

				if(enemyBase != null)
				{
					enemyBase.RemoteSetCurTargetTransform(transformTarget);
				}
			}
		}
	}
	
	[RPC]
	void SendToNPCClientDie( NetworkViewID viewID, Vector3 dir, Vector3 attackerPos, int weaponTypeAsInt, int classTypeAsInt)
	{
		// The class type picks which component receives RemoteDie, so the sender must match the
		// component the object actually carries.
		if(Network.peerType == NetworkPeerType.Client)
		{
			Weapon.eType weaponType = (Weapon.eType)weaponTypeAsInt;
			RemoteClassType classType = (RemoteClassType)classTypeAsInt;

			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;

				if( classType == RemoteClassType.kEnemyBase )
				{
					EnemyBase enemyBase = targetGameObject.GetComponent<EnemyBase>();
					enemyBase.RemoteDie(dir, attackerPos, weaponType);
				}
				else if( classType == RemoteClassType.kSmashableObject )
				{
					SmashableObject smashableObject = targetGameObject.GetComponent<SmashableObject>();
					smashableObject.RemoteDie(dir, attackerPos, weaponType);
				}
			}	
		}
	}
	
	[RPC]
	void SendToNPCClientDestroy( NetworkViewID viewID )
	{
		// Only EnemyBase objects react; other objects with that view ID are left alone.
		if(Network.peerType == NetworkPeerType.Client)
		{
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;
				EnemyBase enemyBase = targetGameObject.GetComponent<EnemyBase>();

				if(enemyBase != null)
				{
					enemyBase.RemoteDestroy();
				}
			}
		}
	}
		
	public void NPCServerCurrentState( NetworkViewID viewID, int state, Vector3 pos, 
	                                  int randomSeed, string playerGUID, byte[] taskParamStream)
	{
		// Sent only to clients that listed this NPC as active; the server does not apply the state
		// to its own copy here.
		if(Network.peerType == NetworkPeerType.Server)
		{
			foreach(string guid in mNetworkPlayers.Keys)
			{
				NetworkPlayer currentNetworkPlayer = mNetworkPlayers[guid];
				if(IsNPCActiveOnClient(guid, viewID))
				{
					mNetworkView.RPC("SendToNPCClientCurrentState", currentNetworkPlayer, 
					                 new object[]
					 { 
						viewID,
						state,
						pos,
						randomSeed,
						playerGUID,
						taskParamStream,
					});
				}
			}
		}		
	}

	/// <summary>
	/// Follows the same active-client filter as NPCServerCurrentState.
	/// </summary>
	public void NPCServerCurTargetTransform(NetworkViewID viewID, string targetNetworkGUID)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			foreach(string guid in mNetworkPlayers.Keys)
			{
				NetworkPlayer currentNetworkPlayer = mNetworkPlayers[guid];
				if(IsNPCActiveOnClient(guid, viewID))
				{
					mNetworkView.RPC("SendToNPCClientCurTargetTransform", currentNetworkPlayer, 
					                 new object[]
					 { 
						viewID,
						targetNetworkGUID,
					});
				}
			}
		}		
	}
	
	/// <summary>
	/// The enums travel as ints and are cast back in SendToNPCClientDie.
	/// </summary>
	public void NPCServerDie( NetworkViewID viewID, Vector3 dir, Vector3 attackerPos, 
	                         Weapon.eType weaponType, RemoteClassType classType)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			foreach(string guid in mNetworkPlayers.Keys)
			{
				NetworkPlayer currentNetworkPlayer = mNetworkPlayers[guid];
				if(IsNPCActiveOnClient(guid, viewID))
				{
					mNetworkView.RPC("SendToNPCClientDie", currentNetworkPlayer, 
					                 new object[]
					 { 
						viewID,
						dir,
						attackerPos,
						(int)weaponType,
						(int)classType,
						
					});
				}
			}
		}	
	}
	
	public void NPCServerDestroy( NetworkViewID viewID )
	{
		// Besides notifying the active clients, the ID is recorded so that SendAllNPCsState
		// destroys the NPC for clients that sync later; repeated calls record it again.
		if(Network.peerType == NetworkPeerType.Server)
		{
			foreach(string guid in mNetworkPlayers.Keys)
			{
				NetworkPlayer currentNetworkPlayer = mNetworkPlayers[guid];
				if(IsNPCActiveOnClient(guid, viewID))
				{
					mNetworkView.RPC("SendToNPCClientDestroy", currentNetworkPlayer, 
					                 new object[]
					 { 
						viewID,
					});
				}
			}

			mDestroyedNPCs.Add(viewID);
		}
	}



	/// <summary>
	/// Clients that never reported any NPC count as having none active.
	/// </summary>
	bool IsNPCActiveOnClient(string guid, NetworkViewID viewID)
	{
		if(mClientsToActiveNPCs.ContainsKey(guid) == false)
		{
			return false;
		}

		return mClientsToActiveNPCs[guid].Contains(viewID);
	}

	[RPC]
	void SendToNPCServerSetActive(string guid, NetworkViewID viewID, bool activate)
	{
		// The list is created on the first report. Activating the same ID twice stores it twice,
		// and List.Remove drops only one copy per deactivation.
		if(mLocalNetworkType == NetworkPeerType.Server)
		{
			if(mClientsToActiveNPCs.ContainsKey(guid) == false)
			{
				List<NetworkViewID> currentNPCsActive = new List<NetworkViewID>();
				mClientsToActiveNPCs.Add(guid, currentNPCsActive);	
			}

			if(activate)
			{
				mClientsToActiveNPCs[guid].Add(viewID);
			}
			else
			{
				mClientsToActiveNPCs[guid].Remove(viewID);
			}
		}
	}

	[RPC]
	void SendToNPCServerRequestStateSync(string guid, NetworkViewID viewID)
	{
		// Answers only the requesting client with the NPC's current task state; the GUID must be a
		// connected player.
		if(Network.peerType == NetworkPeerType.Server)
		{
			DebugLog(Network.peerType + ": SendToNPCServerRequestStateSync " + guid + " : " + viewID);
			NetworkPlayer networkPlayer = mNetworkPlayers[guid];
			
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;

				IRemoteSync remoteSync = targetGameObject.GetComponent<IRemoteSync>();
				
				if( remoteSync != null )
				{
					byte[] taskParamStream = remoteSync.GetTaskState();
					
					mNetworkView.RPC("SendToNPCClientStateRequest", networkPlayer, 
					                 new object[] 
					 { 
						viewID,
						0,
						taskParamStream,
					});
				}
			}
		}	
	}

	//World Object

	public void ServerOnTriggerSwitchEnter(NetworkViewID id)
	{
		// Broadcasts to every other peer, which from the server means every client.
		if(Network.peerType == NetworkPeerType.Server)
		{
			mNetworkView.RPC("SendToClientOnTriggerSwitchEnter", RPCMode.Others, new object[] { id });
		}
	}

	public void ServerOnTriggerSwitchExit(NetworkViewID id)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			mNetworkView.RPC("SendToClientOnTriggerSwitchExit", RPCMode.Others, new object[] { id });
		}
	}
	
	public void ServerEvent(NetworkViewID viewID, string eventString, string userData)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			// Replaced so that the RPC always carries a string argument.
			if(userData == null)
			{
				userData = string.Empty;
			}

			mNetworkView.RPC("SendToClientEvent", RPCMode.Others, new object[] { viewID, eventString, userData });
		}
	}

	void ServerOnApplicationQuit()
	{   //Clean up network
		if(Network.peerType == NetworkPeerType.Server)
		{
			DisconnectServer();
		}
	}

	/// <summary>
	/// Every 0.5 s, each player with a changed move order gets its current target broadcast and
	/// applied to the server's copy. Orders that arrive between flushes are reduced to whatever
	/// GetGotoLocationData holds at flush time.
	/// </summary>
	void ServerUpdate()
	{
		if(Network.peerType == NetworkPeerType.Server)
		{		
			//Send Positions
			
			mSendPositionsTimer -= Time.deltaTime;
			if(mSendPositionsTimer < 0.0f)
			{
				mSendPositionsTimer = 0.5f;
				
				foreach(ClientServerPacketData packetData in mClientServerPacketDatas.Values)
				{
					if(packetData.IsModifiedGotoLocationData())
					{
						ClientServerPacketData.GotoLocationData gotoLocationData = packetData.GetGotoLocationData();
						mNetworkView.RPC("SendToClientTaskGotoLocation", RPCMode.Others, new object[] { packetData.GetGUID(), gotoLocationData.targetPos, (int)gotoLocationData.speedType });

					    PlayerController playerBase = PlayerManager.GetInstance().GetPlayerController(packetData.GetGUID());
						PlayerBase playerBaseGC = playerBase.getPlayerBase();
						
					    if(playerBaseGC != null)
						{
							playerBaseGC.RemoteTaskGotoLocation(gotoLocationData.targetPos, gotoLocationData.speedType);
						}
					}
					
					// Every entry is cleared on each flush, whether or not it was sent.
					packetData.ClearModified();

				}
			}

			
		}
	}


	public string GetServerIPAddress()
	{
		
		if(string.IsNullOrEmpty(mServerIPAddress))
		{
			mServerIPAddress = Network.player.ipAddress;
		}
		
		return mServerIPAddress;		
	}

	
	/// <summary>
	/// Returns a new list of the registered GUIDs, so changes by the caller do not touch the
	/// dictionary.
	/// </summary>
	public List<string> GetPlayerNames()
	{
		return (new List<string>(mClientServerPacketDatas.Keys));
	}

	/// <summary>
	/// Server status panel drawn from OnGUI: server GUID and address, connection count, one row per
	/// registered GUID, and a Kill Server button.
	/// </summary>
	void UpdateServer()
	{
		if(string.IsNullOrEmpty(mServerIPAddress))
		{
			mServerIPAddress = Network.player.ipAddress;
		}

		GUI.Label(new Rect(x,y,300,25),"Server: " + mGUID + " (" + mServerIPAddress + ")","box");
		y += 25;
		GUI.Label(new Rect(x,y,300,25),"Connections: " + Network.connections.Length,"box");
		y += 25;

		foreach(string guid in mClientServerPacketDatas.Keys)
		{
			GUI.Label(new Rect(x,y,300,25),"Player: " + guid,"box");
			y += 25;
		}

		if(GUI.Button(new Rect(x,y,100,25), "Kill Server")) 
		{
			DisconnectServer();
		}
		y += 25;
	}

	/// <summary>
	/// Unregisters from the master server before disconnecting; the local role and player data are
	/// reset in every case.
	/// </summary>
	public void DisconnectServer()
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			MasterServer.UnregisterHost();
			Network.Disconnect(250);
		}

		SetServerToDisconnected();
	}

	/// <summary>
	/// Clears per-player data and the role. mNetworkPlayers and the NPC tracking lists are left as
	/// they are.
	/// </summary>
	void SetServerToDisconnected()
	{
		mClientServerPacketDatas.Clear();
		mLocalNetworkType = NetworkPeerType.Disconnected;
	}

	/// <summary>
	/// A stale entry with the same GUID is replaced. Registration, called directly, creates the
	/// server's packet entry and controller and broadcasts it to all clients. The server's own
	/// local player is then switched to toy None.
	/// </summary>
	void OnPlayerConnected(NetworkPlayer player) 
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			if(mNetworkPlayers.ContainsKey(player.guid))
			{
				mNetworkPlayers.Remove(player.guid);
			}

			mNetworkPlayers.Add(player.guid, player);		
			SendToServerRegisterUser(player.guid);

			PlayerManager.GetInstance().SwitchPlayer(PlayerManager.GetInstance().GetLocalNetworkGUID(), ToyManager.eToy.None);
		}
	}
	
	/// <summary>
	/// The toy is set to -1 and broadcast before the player is unregistered, because
	/// SendToServerChangeToy indexes the packet entry that unregistering removes. Buffered RPCs and
	/// network-instantiated objects owned by that player are then removed.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer player) 
	{
		if(Network.peerType == NetworkPeerType.Server)
		{			
			SendToServerChangeToy(player.guid, -1);
			SendToServerUnregisterUser(player.guid);
			

			Network.RemoveRPCs(player);
			Network.DestroyPlayerObjects(player);	
			
			if(mNetworkPlayers.ContainsKey(player.guid))
			{
				mNetworkPlayers.Remove(player.guid);
			}
		}
	}

	/// <summary>
	/// Replies only to the requester: first every player's state, then the list of destroyed NPCs.
	/// </summary>
	[RPC]
	void SendToServerSync(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			NetworkPlayer np = GetNetworkPlayer(guid);

			SendAllPlayersState(np);
			SendAllNPCsState(np);
		}
	}

	/// <summary>
	/// Builds parallel arrays in dictionary iteration order, so index i means the same player in
	/// every buffer. Each position is refreshed from the server's controller transform, or zero
	/// when there is none. The encoding is the one SendToClientSync decodes, with two bytes per
	/// char from BitConverter.
	/// </summary>
	void SendAllPlayersState(NetworkPlayer np)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			List<string> guidsList = new List<string>();
			int[] toysAsDest = new int[mClientServerPacketDatas.Count];
			float[] posArray = new float[mClientServerPacketDatas.Count * 3];

			List<string> levelsList = new List<string>();
			
			int i = 0;
			foreach(ClientServerPacketData packetData in mClientServerPacketDatas.Values)
			{
				guidsList.Add( packetData.GetGUID() );
				levelsList.Add( packetData.GetLevelID() );

				toysAsDest[i] = (int)packetData.GetToy();
				
				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(packetData.GetGUID());
				Vector3 pos = Vector3.zero;
				Transform transformPlayer = playerController.getPlayerTransform();
				if(transformPlayer != null)
				{
					pos = transformPlayer.position;
				}
				
				packetData.SetPos(pos);
				
				posArray[3 * i] = packetData.GetPos().x;
				posArray[3 * i + 1] = packetData.GetPos().y;
				posArray[3 * i + 2] = packetData.GetPos().z;
				
				++i; 
			}


			MemoryStream mStream = new MemoryStream();
			
			byte[] bNumGUIDS = BitConverter.GetBytes(guidsList.Count);
			mStream.Write(bNumGUIDS, 0, bNumGUIDS.Length);
			foreach(string oneGUID in guidsList)
			{
				byte[] bGUIDLength = BitConverter.GetBytes(oneGUID.Length);
				mStream.Write(bGUIDLength, 0, bGUIDLength.Length);
				foreach(char guidChar in oneGUID)
				{
					byte[] bChar = BitConverter.GetBytes(guidChar);
					mStream.Write(bChar, 0, bChar.Length);
				}
			}
			
			byte[] guidsAsArray = mStream.ToArray();
			
			mStream = new MemoryStream();
			foreach(int oneToy in toysAsDest)
			{
				byte[] bToy = BitConverter.GetBytes(oneToy);
				mStream.Write(bToy, 0, bToy.Length);
			}
			
			byte[] toysAsArray = mStream.ToArray();
			
			mStream = new MemoryStream();
			foreach(float onePos in posArray)
			{
				byte[] bPos = BitConverter.GetBytes(onePos);
				mStream.Write(bPos, 0, bPos.Length);
			}
			
			byte[] posAsArray = mStream.ToArray();



			mStream = new MemoryStream();
			bNumGUIDS = BitConverter.GetBytes(levelsList.Count);
			mStream.Write(bNumGUIDS, 0, bNumGUIDS.Length);
			foreach(string oneLevel in levelsList)
			{
				byte[] bLevelLength = BitConverter.GetBytes(oneLevel.Length);
				mStream.Write(bLevelLength, 0, bLevelLength.Length);
				foreach(char levelChar in oneLevel)
				{
					byte[] bChar = BitConverter.GetBytes(levelChar);
					mStream.Write(bChar, 0, bChar.Length);
				}
			}
			
			byte[] levelsAsArray = mStream.ToArray();
			
			mNetworkView.RPC("SendToClientSync", np, 
			                 new object[] {guidsAsArray, toysAsArray, posAsArray, levelsAsArray});
		}
	}



	/// <summary>
	/// Encodes the count, then three int32 values per destroyed view ID, matching the reader in
	/// SendToClientSyncNPCs.
	/// </summary>
	void SendAllNPCsState(NetworkPlayer np)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			MemoryStream mStream = new MemoryStream();
			byte[] numNetworkViewIDs = BitConverter.GetBytes(mDestroyedNPCs.Count);
			mStream.Write(numNetworkViewIDs, 0, numNetworkViewIDs.Length);
			foreach(NetworkViewID networkViewID in mDestroyedNPCs)
			{
				SerializableNetworkViewID serializableNetworkViewID = NetworkSerializationHelpers.ToSerializableNetworkViewID(networkViewID);
				byte[] allocatedIDCount = BitConverter.GetBytes(serializableNetworkViewID.allocatedIDCount);
				mStream.Write(allocatedIDCount, 0, allocatedIDCount.Length);
				byte[] thisID = BitConverter.GetBytes(serializableNetworkViewID.thisID);
				mStream.Write(thisID, 0, thisID.Length);
				byte[] ownerID = BitConverter.GetBytes(serializableNetworkViewID.ownerID);
				mStream.Write(ownerID, 0, ownerID.Length);
			}

			byte[] networkViewIDArray = mStream.ToArray();
			
			DebugLog(Network.peerType + ": Sync NPCs: " + networkViewIDArray.Length + "\n");
			mNetworkView.RPC("SendToClientSyncNPCs", np, new object[] { networkViewIDArray});
		}
	}

	/// <summary>
	/// A controller is created only on first registration, but the level is reset to empty every
	/// time, and the registration is broadcast to all clients.
	/// </summary>
	[RPC]
	void SendToServerRegisterUser(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			if(mClientServerPacketDatas.ContainsKey(guid) == false)
			{
				mClientServerPacketDatas.Add(guid, new ClientServerPacketData());
				PlayerManager.GetInstance().CreatePlayerController(guid);
			}

			mClientServerPacketDatas[guid].SetGUID(guid);
			mClientServerPacketDatas[guid].SetLevel(string.Empty);

			mNetworkView.RPC("SendToClientRegisterUser", RPCMode.Others, new object[] { guid });
		}
	}
	
	/// <summary>
	/// Removes the server's data and object for the player, then tells every client to do the same.
	/// </summary>
	[RPC]
	void SendToServerUnregisterUser(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			mClientServerPacketDatas.Remove(guid);
			PlayerManager.GetInstance().DestroyPlayer(guid);
			mNetworkView.RPC("SendToClientUnregisterUser", RPCMode.Others, new object[] { guid });
		}
	}

	/// <summary>
	/// Needs a registered GUID. The toy is stored for later syncs, the player is shown or hidden by
	/// comparing its level with the server's loaded level, and the raw int is relayed so clients
	/// apply the same rule.
	/// </summary>
	[RPC]
	void SendToServerChangeToy(string guid, int toyAsInt)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			ToyManager.eToy clientToy = (ToyManager.eToy)toyAsInt;
			mClientServerPacketDatas[guid].SetToy(clientToy);

			DebugLog(Network.peerType + ": ChangeToy " + guid + " : " + clientToy + " : " + GetLevelPlayerIsIn(guid) + " : " + GetLevelLocalPlayerIsIn());

			if(GetLevelPlayerIsIn(guid) == GetLevelLocalPlayerIsIn())
			{
				DebugLog(Network.peerType + ": ChangeToy : remote level: " + GetLevelPlayerIsIn( guid ) + " : local Level : " + GetLevelLocalPlayerIsIn());
				PlayerManager.GetInstance().TogglePlayer(guid, true);
				PlayerManager.GetInstance().SwitchPlayer(guid, clientToy);
			}
			else
			{
				PlayerManager.GetInstance().TogglePlayer(guid, false);
			}

			PlayerController pc =  PlayerManager.GetInstance().GetPlayerController(guid);
			pc.SetNetWorkGUID(guid);

			mNetworkView.RPC("SendToClientChangeToy", RPCMode.Others, new object[] { guid, toyAsInt });
		}
	}


	[RPC]
	void SendToServerTogglePlayer(string guid, bool toggle)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			DebugLog(Network.peerType + ": TogglePlayer " + guid + " : " + toggle);
			
			PlayerManager.GetInstance().TogglePlayer(guid, toggle);
			mNetworkView.RPC("SendToClientTogglePlayer", RPCMode.Others, new object[] { guid, toggle });
		}
	}

	
	/// <summary>
	/// Records the level for later syncs and visibility checks and relays it; visibility itself
	/// changes only on the next ChangeToy.
	/// </summary>
	[RPC]
	void SendToServerChangeLevel(string guid, string levelID)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			DebugLog(Network.peerType + ": ChangeLevel " + guid + " : " + levelID);

			mClientServerPacketDatas[guid].SetLevel( levelID );
			mNetworkView.RPC("SendToClientChangeLevel", RPCMode.Others, new object[] { guid,  levelID });
		}		
	}

	
	/// <summary>
	/// Stores the position, warps the server's copy, then relays to every client.
	/// </summary>
	[RPC]
	void SendToServerWarpToPos(string guid, Vector3 pos)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			mClientServerPacketDatas[guid].SetPos(pos);
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
			if(playerController != null && playerController.getPlayerBase() != null)
			{
				playerController.getPlayerBase().warpToLocation( pos, Quaternion.identity );
			}
			
			mNetworkView.RPC("SendToClientWarpToPos", RPCMode.Others, new object[] { guid, pos });
		}
	}
	
	/// <summary>
	/// Applied on the server first, then relayed to all clients; the sender ignores the echo of its
	/// own GUID.
	/// </summary>
	[RPC]
	void SendToServerCastSpell(string guid, int attackNum)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
			if(playerController != null)
			{
				playerController.RemoteSetPlayerAttack( attackNum );
			}

			mNetworkView.RPC("SendToClientCastSpell", RPCMode.Others, new object[] { guid, attackNum });
		}	
	}
	
	[RPC]
	void SendToServerShootAtTarget(string guid, Vector3 targetPos)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
			if(playerController != null)
			{
				playerController.RemoteShootAtTarget( playerController.getPlayerTransform(), targetPos );
			}

			mNetworkView.RPC("SendToClientShootAtTarget", RPCMode.Others, new object[] { guid, targetPos });
		}	
	}
	
	[RPC]
	void SendToServerTaskAttackEnemy(string guid, NetworkViewID viewID, bool bUseDefaultWeapon)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			// Nothing is applied or relayed if the server cannot find the target view.
			NetworkView targetNetworkView = NetworkView.Find( viewID );
			if( targetNetworkView != null )
			{
				GameObject targetGameObject = targetNetworkView.gameObject;			
				PlayerController playerController = PlayerManager.GetInstance().GetPlayerController(guid);
				playerController.RemoteAttackEnemy( playerController.getPlayerTransform(), targetGameObject, bUseDefaultWeapon );
			
				mNetworkView.RPC("SendToClientTaskAttackEnemy", RPCMode.Others, new object[] { guid, viewID, bUseDefaultWeapon });
			}
		}	
	}	
	
	/// <summary>
	/// Only stores the order; ServerUpdate forwards it on its next flush. The guard uses the UI
	/// role rather than Network.peerType.
	/// </summary>
	[RPC]
	void SendToServerTaskGotoLocation(string guid, Vector3 targetPos, int speedTypeAsInt)
	{
		if(mLocalNetworkType == NetworkPeerType.Server)
		{		
			PlayerBase.eMoveSpeed speedType = (PlayerBase.eMoveSpeed)speedTypeAsInt;
			mClientServerPacketDatas[guid].SetGotoLocationData(targetPos, speedType);
		}	
	}

	
	/// <summary>
	/// Asks for the vote data; the reply handler stores level, timer and ready flag but not the
	/// state, which ClientSyncWorldLobbyState fetches instead.
	/// </summary>
	public void ClientSyncWorldLobby()
	{
		mNetworkView.RPC("SendToServerSyncWorldLobby", RPCMode.Server, new object[] { mGUID} );
	}
	
	[RPC]
	void SendToServerSyncWorldLobby(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			// The GUID must be a connected player, otherwise GetNetworkPlayer throws.
			NetworkPlayer np = GetNetworkPlayer(guid);
			int state = mWorldLobbyStateMachine.currentState();
			mNetworkView.RPC("SendToClientSyncWorldLobby", np, new object[] { state, mCurrentVotedLevelID, mVoteTimer, mbLevelLoadedAndReadyOnServer} );

		}
	}

	[RPC]
	void SendToClientSyncWorldLobby(int state, string levelID, float voteTimer, bool levelLoadedAndReadyOnServer)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mCurrentVotedLevelID = levelID;
			mVoteTimer = voteTimer;
			mbLevelLoadedAndReadyOnServer = levelLoadedAndReadyOnServer;
		}
	}

	public void ClientSyncWorldLobbyState()
	{
		mNetworkView.RPC("SendToServerSyncWorldLobbyState", RPCMode.Server, new object[] { mGUID} );
	}

	[RPC]
	void SendToServerSyncWorldLobbyState(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			NetworkPlayer np = GetNetworkPlayer(guid);
			mNetworkView.RPC("SendToClientSyncWorldLobbyState", np, new object[] { mWorldLobbyStateMachine.currentState() });
		}
	}

	[RPC]
	void SendToClientSyncWorldLobbyState(int state)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mWorldLobbyStateMachine.changeState(state);
		}
	}

	/// <summary>
	/// Only pushes the state to clients; the server changes its own machine separately, just before
	/// calling this.
	/// </summary>
	void ServerSendWorldLobbyState(int state)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			mNetworkView.RPC("SendToClientSendWorldLobbyState", RPCMode.Others, new object[] { state } );
		}
	}

	[RPC]
	void SendToClientSendWorldLobbyState(int state)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mWorldLobbyStateMachine.changeState(state);
		}
	}

	[RPC]
	public void ClientGetPlayersList()
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mNetworkView.RPC("SendToServerGetPlayersList", RPCMode.Server, new object[] { mGUID} );
		}
	}

	[RPC]
	void SendToServerGetPlayersList(string guid)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			mNetworkView.RPC("SendToClientPlayersList", RPCMode.Others, new object[] { } );
		}
	}

	[RPC]
	void SendToClientPlayersList()
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
		}
	}


	/// <summary>
	/// Runs the handler of the current lobby state, passing whether this is its first frame.
	/// </summary>
	void UpdateMapVote()
	{
		mWorldLobbyStateMachine.runStates();
	}

	public bool IsLevelLoadedAndReadyOnServer()
	{
		return mbLevelLoadedAndReadyOnServer;
	}

	/// <summary>
	/// Broadcasts the whole vote snapshot, not just the flag, to every other peer.
	/// </summary>
	public void SetLevelLoadedAndReadyOnServer(bool toggle)
	{
		mbLevelLoadedAndReadyOnServer = toggle;
		mNetworkView.RPC("SendToClientSyncWorldLobby", RPCMode.Others, new object[] { mWorldLobbyStateMachine.currentState(), mCurrentVotedLevelID, mVoteTimer, mbLevelLoadedAndReadyOnServer} );
	}

	/// <summary>
	/// The ready flag is reset and broadcast while mCurrentVotedLevelID still holds the old result,
	/// so clients receive that old ID with it. Votes are then cleared, and the map screen level
	/// loads unless its window is already open.
	/// </summary>
	void ClearCurrentVotedLevel()
	{
		DebugLog(Network.peerType + " : ClearCurrentVotedLevel \n");
		SetLevelLoadedAndReadyOnServer(false);
		mCurrentVotedLevelID = string.Empty;
		ClearMapVote();
		
		if(UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow()) == false)
		{
			GameSingletons.GetInstance().SwitchLevel("MapScreen");
		}

	}

	void ClearMapVote()
	{
		mMapVote.Clear();
	}

	public Dictionary<string, string> GetMapVote()
	{
		return mMapVote;
	}

	public int GetWorldLobbyState()
	{
		return mWorldLobbyStateMachine.currentState();
	}

	public float GetVoteTimer()
	{
		return mVoteTimer;
	}

	public string GetCurrentVotedLevelID()
	{
		return mCurrentVotedLevelID;
	}

	public void ClientSetMapVote(string levelID)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mNetworkView.RPC("SendToServerSetMapVote", RPCMode.Server, new object[] { mGUID, levelID} );
		}
	}
	
	/// <summary>
	/// A vote arriving with no countdown running and no votes recorded starts a round: the old
	/// result is cleared and the lobby moves to VotingInProgress on both sides. Because mMapVote is
	/// emptied only in ClearCurrentVotedLevel, votes arriving while it still holds entries are just
	/// recorded. Each vote is then stored, relayed and posted.
	/// </summary>
	[RPC]
	void SendToServerSetMapVote(string guid, string levelID)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			if( (mVoteTimer < 0) && (mMapVote.Count == 0) )
			{
				ClearCurrentVotedLevel();
				mWorldLobbyStateMachine.changeState(kState_VotingInProgress);
				ServerSendWorldLobbyState(kState_VotingInProgress);
			}

			mMapVote[guid] = levelID;
			mNetworkView.RPC("SendToClientMapVote", RPCMode.Others, new object[] { guid, levelID } );
			
			string message = guid + " voted for: " + levelID;
			UIManager.GetInstance().GetMessageWindow().AddMessage("_vote_" + guid,message);
		}
	}
	
	[RPC]
	void SendToClientMapVote(string guid, string levelID)
	{
		if(Network.peerType == NetworkPeerType.Client)
		{
			mMapVote[guid] = levelID;
			
			string message = guid + " voted for: " + levelID;
			UIManager.GetInstance().GetMessageWindow().AddMessage("_vote_" + guid,message);
		}
	}
	
	/// <summary>
	/// Maps each state ID to its handler and starts in the waiting state.
	/// </summary>
	void InitializeWorldLobby()
	{
		mWorldLobbyStateMachine.registerStateHandler(kState_WaitingForVoteStart, State_WaitingForVoteStart);
		mWorldLobbyStateMachine.registerStateHandler(kState_VotingInProgress, State_VotingInProgress);
		mWorldLobbyStateMachine.registerStateHandler(kState_CalculateResults, State_CalculateResults);
		mWorldLobbyStateMachine.registerStateHandler(kState_VotingOver, State_VotingOver);


		// start world lobby state
		mWorldLobbyStateMachine.changeState(kState_WaitingForVoteStart);
	}

	/// <summary>
	/// No per-frame work on either side; the round is started from SendToServerSetMapVote.
	/// </summary>
	void State_WaitingForVoteStart(bool bFirstFrame)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
		}
		else
		{
			// wait
		}
	}
	
	void State_VotingInProgress(bool bFirstFrame)
	{
		// Both sides post the start message on the first frame.
		if(bFirstFrame) 
		{ 
			string message = "Voting started!";
			UIManager.GetInstance().GetMessageWindow().AddMessage(message);
		}

		if(Network.peerType == NetworkPeerType.Server)
		{
			if(bFirstFrame) 
			{
				// The server starts the 5-second countdown and broadcasts it, so clients count
				// down from the same value.
				mVoteTimer = kVoteTimerInSeconds;
				mNetworkView.RPC("SendToClientSyncWorldLobby", RPCMode.Others, new object[] { mWorldLobbyStateMachine.currentState(), mCurrentVotedLevelID, mVoteTimer, mbLevelLoadedAndReadyOnServer} );
			}

			mVoteTimer -= Time.deltaTime;
			if(mVoteTimer < 0)
			{
				// When the countdown passes zero, the server moves both itself and the clients to
				// tallying.
				mWorldLobbyStateMachine.changeState(kState_CalculateResults);
				ServerSendWorldLobbyState(kState_CalculateResults);
			}
		}
		else if(Network.peerType == NetworkPeerType.Client)
		{
			// Clients count down only for display and stop once the value is no longer positive.
			if(mVoteTimer > 0)
				mVoteTimer -= Time.deltaTime;
			
		}

		// Casting truncates toward zero, so 4.7 through 4.0 all show "4", and -0.5 shows "0".
		if( (int)mVoteTimer != mPrettyPrintVoteTimer )
		{
			mPrettyPrintVoteTimer = (int)mVoteTimer;
			
			string message = "Voting timer: " + mPrettyPrintVoteTimer.ToString("N0");
			UIManager.GetInstance().GetMessageWindow().AddMessage("_game_vote_timer_", message);
		}

	}
	
	void State_CalculateResults(bool bFirstFrame)
	{
		if(bFirstFrame) 
		{ 
			string message = "Tallying voting results";
			UIManager.GetInstance().GetMessageWindow().AddMessage(message);
		}

		// Tallies votes per level and sorts ascending by count, so the winners sit at the end. For
		// votes {p1: A, p2: B, p3: A}, the counts A:2 and B:1 sort to [B:1, A:2] and the top tally
		// is 2.
		if(Network.peerType == NetworkPeerType.Server)
		{
			// Find the map with the most votes...
			Dictionary<string, int> mapVoteCounts = new Dictionary<string, int>();
			foreach(string levelIDVoted in mMapVote.Values)
			{
				if( !mapVoteCounts.ContainsKey(levelIDVoted) )
				{
					mapVoteCounts.Add(levelIDVoted, 1);
				}
				else
				{
					mapVoteCounts[levelIDVoted] = mapVoteCounts[levelIDVoted] + 1;
				}
			}
			
			List<KeyValuePair<string, int>> voteList = mapVoteCounts.ToList();
			
			// Orders the votes from lowest to highest
			voteList.Sort( (KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair) => 
			              { 
				return firstPair.Value.CompareTo(nextPair.Value); 
			}
			);
			
			// Get the highest vote value...
			int voteTally = voteList[voteList.Count - 1].Value;
			
			// Get all the levels with that vote tally.
			List<string> tiedHighVoteList = new List<string>();
			// Walks back from the end while the count equals the top tally, collecting every level
			// tied for first. In the example the walk takes A and stops at B.
			for(int i = voteList.Count - 1; i >= 0; --i)
			{
				KeyValuePair<string, int> voteKeyValue = voteList[i];
				if(voteKeyValue.Value == voteTally)
				{
					voteTally = voteKeyValue.Value;
					
					if(tiedHighVoteList.Contains(voteKeyValue.Key) == false)
					{
						tiedHighVoteList.Add(voteKeyValue.Key);
					}
				}
				else
				{
					break;
				}
			}
			
			if( tiedHighVoteList.Count == 1 )
			{
				// Only one level with highest votes, set the level...
				mCurrentVotedLevelID = tiedHighVoteList[0];
			}
			else
			{
				// Choose the next level at random
				int indexForTiedHighVotedLevel = UnityEngine.Random.Range(0, tiedHighVoteList.Count);
				mCurrentVotedLevelID = tiedHighVoteList[indexForTiedHighVotedLevel];
			}

			{
				// Post the results
				string message = "Voting result: ";
				foreach(string levelID in tiedHighVoteList)
				{
					message += levelID;
					message += "\n";
				}
				UIManager.GetInstance().GetMessageWindow().AddMessage(message);
			}

			// The result is only applied on the server; clients receive the new state but not the
			// chosen level in this step.
			mWorldLobbyStateMachine.changeState(kState_VotingOver);
			ServerSendWorldLobbyState(kState_VotingOver);
		}
		else
		{
			// Wait...
		}
	}

	void State_VotingOver(bool bFirstFrame)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			// The server loads the winning level once, on entering this state.
			if( bFirstFrame ) 
			{
				Utils.Assert(string.IsNullOrEmpty(mCurrentVotedLevelID) == false,
				             "Vote can't fail currently" );

				GameSingletons.GetInstance().SwitchLevel(mCurrentVotedLevelID, string.Empty);
			}

			// When no clients remain connected, the lobby is cleared and returned to waiting on
			// both sides.
			if( GetNumNetworkPlayers() == 0 )
			{
				ClearCurrentVotedLevel();
				mWorldLobbyStateMachine.changeState(kState_WaitingForVoteStart);
				ServerSendWorldLobbyState(kState_WaitingForVoteStart);
			}
		}
		else
		{
			if( bFirstFrame ) 
			{
				// The client posts whatever mCurrentVotedLevelID it last received through
				// SendToClientSyncWorldLobby.
				string message = "Voting result: " + mCurrentVotedLevelID;
				UIManager.GetInstance().GetMessageWindow().AddMessage(message);
			}
		}
	}

}
