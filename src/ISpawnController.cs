/*
 * Reports creep totals, tears down, and moves task state through packets.
 */
using UnityEngine;

public interface ISpawnController {
	int getTotalCreeps();
	void Destroy();
	void GetTaskState(RPCTaskParamPacket packet);
	void SetTaskStateFromStream(RPCTaskParamPacket packet);
}
