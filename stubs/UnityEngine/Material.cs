// Stand-in for the Unity engine: Material and Shader: named material properties really stored and read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static List<string> sPropertyNames = new List<string>();

        public Shader()
        {
        }

        // One id per property name, handed out from 1 in the order names are first asked for.
        public static int PropertyToID(string name)
        {
            lock (sPropertyNames)
            {
                int index = sPropertyNames.IndexOf(name);
                if (index < 0)
                {
                    sPropertyNames.Add(name);
                    index = sPropertyNames.Count - 1;
                }
                return index + 1;
            }
        }

        internal static string IDToProperty(int id)
        {
            lock (sPropertyNames)
            {
                return (id >= 1 && id <= sPropertyNames.Count) ? sPropertyNames[id - 1] : string.Empty;
            }
        }
    }

    public class Material : Object
    {
        private const string kColor = "_Color";
        private const int kGeometryQueue = 2000;

        private int mRenderQueue = kGeometryQueue;
        private List<string> mColorNames = new List<string>();
        private List<Color> mColorValues = new List<Color>();
        // The material whose property lists these are; a copy made by Object.Instantiate shares them until it first writes.
        private Material mPropertyOwner;

        public Material()
        {
            SetColor(kColor, Color.white);
        }

        public Material(Shader shader)
        {
            SetColor(kColor, Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            mRenderQueue = source.mRenderQueue;
            mColorNames = new List<string>(source.mColorNames);
            mColorValues = new List<Color>(source.mColorValues);
            mPropertyOwner = this;
        }

        public int renderQueue
        {
            get { return mRenderQueue; }
            set { mRenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor(kColor); }
            set { SetColor(kColor, value); }
        }

        public bool HasProperty(string propertyName)
        {
            return mColorNames.Contains(propertyName);
        }

        public void SetColor(string propertyName, Color value)
        {
            OwnProperties();
            int index = mColorNames.IndexOf(propertyName);
            if (index < 0)
            {
                mColorNames.Add(propertyName);
                mColorValues.Add(value);
            }
            else
            {
                mColorValues[index] = value;
            }
        }

        public void SetColor(int nameID, Color value)
        {
            SetColor(Shader.IDToProperty(nameID), value);
        }

        public Color GetColor(string propertyName)
        {
            int index = mColorNames.IndexOf(propertyName);
            return (index >= 0) ? mColorValues[index] : Color.clear;
        }

        private void OwnProperties()
        {
            if (ReferenceEquals(mPropertyOwner, this))
            {
                return;
            }
            if (!ReferenceEquals(mPropertyOwner, null))
            {
                mColorNames = new List<string>(mColorNames);
                mColorValues = new List<Color>(mColorValues);
            }
            mPropertyOwner = this;
        }
    }
}
