/*
 * Synchronizes tasks remotely: a seeded start, plus byte-array state capture and restore.
 */
using UnityEngine;

public interface IRemoteSync
{
	void RemoteSetTask(int randomSeed, byte[] syncStateParamStream);
	
	byte[] GetTaskState();
	
	void SetTaskStateFromStream(byte[] b);
	
}
