/*
 * Delivers a named event string along with its accompanying user data.
 */
using UnityEngine;

public interface IEventListener
{
	void OnEvent(string eventString, string userData);
}
