/*
 * Notified on load with the save type that triggered it.
 */
using UnityEngine;

public interface ISavable
{
    void OnLoad(LevelSaveManager.eSaveType type);
}
