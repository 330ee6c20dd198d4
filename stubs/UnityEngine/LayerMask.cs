// Stand-in for the Unity engine: LayerMask, with the project's layer settings (Unity's built-in layers, then the
// game's own from 8 on).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The index is the layer number. Unlike Unity, which reads layer names from the project's
        /// Tags and Layers settings, this stub fixes them in this table, so a renamed or added
        /// layer has to be changed here.
        /// </summary>
        static readonly string[] kLayerNames = new string[]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Ground", "Pickup", "Enemy", "PlayerProjectile", "EnemyProjectile", "NPC", "NPCProjectile",
            "SmashableObject", "TriggerSwitch", "CameraBox", "CameraBoxTrigger", "Wall", "PickableEnemyProjectile",
            "RemotePlayer", "LockedGate", "Selectable", "TargetableByEnemy", "GodProjectile", "NGUI", "3DHud",
            "GroundPlane", "PlayerCharacter", "RemotePlayerCharacter"
        };

        int mMask;

        public int value
        {
            get { return mMask; }
            set { mMask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mMask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.mMask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(kLayerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < kLayerNames.Length ? kLayerNames[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
