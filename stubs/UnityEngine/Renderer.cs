// Stand-in for the Unity engine: renderers (mesh, skinned mesh, line, trail): enabled state, materials and bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool mEnabled = true;
        // A renderer out of a prefab view has the one material slot its art would have, holding a blank material.
        private Material[] mMaterials = new Material[] { DefaultMaterial() };
        // The per-renderer copies this renderer made when its materials were read, as Unity makes "(Instance)" copies.
        private List<Material> mOwnedInstances = new List<Material>();
        private string mSortingLayerName = "Default";

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public string sortingLayerName
        {
            get { return mSortingLayerName; }
            set { mSortingLayerName = value; }
        }

        // A box the size of the object's world scale around its world position.
        public Bounds bounds
        {
            // Unity's bounds enclose the rendered geometry in world space; here mesh and rotation
            // are ignored, so a rotated or off-pivot mesh gets a box that does not fit it.
            get { return new Bounds(transform.position, transform.lossyScale); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = (value != null) ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                if (mMaterials.Length == 0)
                {
                    return null;
                }
                mMaterials[0] = Instanced(mMaterials[0]);
                return mMaterials[0];
            }
            set
            {
                if (mMaterials.Length == 0)
                {
                    mMaterials = new Material[1];
                }
                mMaterials[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mMaterials.Length; ++i)
                {
                    mMaterials[i] = Instanced(mMaterials[i]);
                }
                return (Material[])mMaterials.Clone();
            }
            set { sharedMaterials = value; }
        }

        private static Material DefaultMaterial()
        {
            Material material = new Material();
            material.name = "Default-Material";
            return material;
        }

        private Material Instanced(Material shared)
        {
            if (shared == null || mOwnedInstances.Contains(shared))
            {
                return shared;
            }
            Material instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            mOwnedInstances.Add(instance);
            return instance;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private List<Vector3> mPositions = new List<Vector3>();
        private float mStartWidth = 1.0f;
        private float mEndWidth = 1.0f;
        private Color mStartColor = Color.white;
        private Color mEndColor = Color.white;
        private bool mUseWorldSpace = true;

        public bool useWorldSpace
        {
            get { return mUseWorldSpace; }
            set { mUseWorldSpace = value; }
        }

        public void SetVertexCount(int count)
        {
            count = Mathf.Max(0, count);
            while (mPositions.Count > count)
            {
                mPositions.RemoveAt(mPositions.Count - 1);
            }
            while (mPositions.Count < count)
            {
                mPositions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= mPositions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            mPositions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            mStartWidth = start;
            mEndWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            mStartColor = start;
            mEndColor = end;
        }
    }

    public class TrailRenderer : Renderer
    {
        private float mTime = 5.0f;

        public float time
        {
            get { return mTime; }
            set { mTime = value; }
        }

    }
}
