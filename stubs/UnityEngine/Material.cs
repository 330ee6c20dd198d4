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
        private const string kMainTex = "_MainTex";
        private const int kGeometryQueue = 2000;

        private int mRenderQueue = kGeometryQueue;
        private List<string> mColorNames = new List<string>();
        private List<Color> mColorValues = new List<Color>();
        private List<string> mTextureNames = new List<string>();
        private List<Texture> mTextureValues = new List<Texture>();
        private List<string> mOffsetNames = new List<string>();
        private List<Vector2> mOffsetValues = new List<Vector2>();
        // The material whose property lists these are; a copy made by Object.Instantiate shares them until it first writes.
        private Material mPropertyOwner;

        public Material()
        {
            SetColor(kColor, Color.white);
        }

        /// <summary>
        /// This stub ignores the shader, unlike Unity, where the shader decides the material's
        /// properties and how it renders. As with the parameterless constructor, the only property
        /// this sets is _Color, to white.
        /// </summary>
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
            mTextureNames = new List<string>(source.mTextureNames);
            mTextureValues = new List<Texture>(source.mTextureValues);
            mOffsetNames = new List<string>(source.mOffsetNames);
            mOffsetValues = new List<Vector2>(source.mOffsetValues);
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

        public Texture mainTexture
        {
            get
            {
                int index = mTextureNames.IndexOf(kMainTex);
                return (index >= 0) ? mTextureValues[index] : null;
            }
            set
            {
                OwnProperties();
                Set(mTextureNames, mTextureValues, kMainTex, value);
            }
        }

        /// <summary>
        /// Unlike Unity, which asks the material's shader, this stub returns true only for names
        /// already set on this material or copied from its source. For example, _MainTex gives
        /// false until mainTexture has been assigned.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return mColorNames.Contains(propertyName) || mTextureNames.Contains(propertyName) || mOffsetNames.Contains(propertyName);
        }

        public void SetColor(string propertyName, Color value)
        {
            OwnProperties();
            Set(mColorNames, mColorValues, propertyName, value);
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

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            OwnProperties();
            Set(mOffsetNames, mOffsetValues, propertyName, offset);
        }

        private static void Set<T>(List<string> names, List<T> values, string propertyName, T value)
        {
            int index = names.IndexOf(propertyName);
            if (index < 0)
            {
                names.Add(propertyName);
                values.Add(value);
            }
            else
            {
                values[index] = value;
            }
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
                mTextureNames = new List<string>(mTextureNames);
                mTextureValues = new List<Texture>(mTextureValues);
                mOffsetNames = new List<string>(mOffsetNames);
                mOffsetValues = new List<Vector2>(mOffsetValues);
            }
            mPropertyOwner = this;
        }
    }
}
