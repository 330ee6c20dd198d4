// Stand-in for the Unity engine: Material and Shader: named shader properties really stored and read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static List<string> sPropertyNames = new List<string>();
        private int mRenderQueue = 2000;

        public Shader()
        {
        }

        public int renderQueue
        {
            get { return mRenderQueue; }
        }

        // Shaders are art; a named shader is a blank one with that name.
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        // One id per property name, handed out in the order names are first asked for.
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
                return index;
            }
        }

        internal static string IDToProperty(int id)
        {
            lock (sPropertyNames)
            {
                return (id >= 0 && id < sPropertyNames.Count) ? sPropertyNames[id] : string.Empty;
            }
        }
    }

    public class Material : Object
    {
        private const string kColor = "_Color";
        private const string kMainTex = "_MainTex";

        private Shader mShader;
        private int mRenderQueue = -1;
        private List<string> mColorNames = new List<string>();
        private List<Color> mColorValues = new List<Color>();
        private List<string> mFloatNames = new List<string>();
        private List<float> mFloatValues = new List<float>();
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

        public Material(Shader shader)
        {
            mShader = shader;
            SetColor(kColor, Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            mShader = source.mShader;
            mRenderQueue = source.mRenderQueue;
            mColorNames = new List<string>(source.mColorNames);
            mColorValues = new List<Color>(source.mColorValues);
            mFloatNames = new List<string>(source.mFloatNames);
            mFloatValues = new List<float>(source.mFloatValues);
            mTextureNames = new List<string>(source.mTextureNames);
            mTextureValues = new List<Texture>(source.mTextureValues);
            mOffsetNames = new List<string>(source.mOffsetNames);
            mOffsetValues = new List<Vector2>(source.mOffsetValues);
        }

        public Shader shader
        {
            get { return mShader; }
            set { mShader = value; }
        }

        public int renderQueue
        {
            get { return (mRenderQueue >= 0) ? mRenderQueue : ((mShader != null) ? mShader.renderQueue : 2000); }
            set { mRenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor(kColor); }
            set { SetColor(kColor, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(kMainTex); }
            set { SetTexture(kMainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(kMainTex); }
            set { SetTextureOffset(kMainTex, value); }
        }

        public bool HasProperty(string propertyName)
        {
            return mColorNames.Contains(propertyName) || mFloatNames.Contains(propertyName)
                || mTextureNames.Contains(propertyName) || mOffsetNames.Contains(propertyName);
        }

        public bool HasProperty(int nameID)
        {
            return HasProperty(Shader.IDToProperty(nameID));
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
            return Get(mColorNames, mColorValues, propertyName, Color.clear);
        }

        public Color GetColor(int nameID)
        {
            return GetColor(Shader.IDToProperty(nameID));
        }

        public void SetFloat(string propertyName, float value)
        {
            OwnProperties();
            Set(mFloatNames, mFloatValues, propertyName, value);
        }

        public void SetFloat(int nameID, float value)
        {
            SetFloat(Shader.IDToProperty(nameID), value);
        }

        public float GetFloat(string propertyName)
        {
            return Get(mFloatNames, mFloatValues, propertyName, 0.0f);
        }

        public float GetFloat(int nameID)
        {
            return GetFloat(Shader.IDToProperty(nameID));
        }

        public void SetTexture(string propertyName, Texture value)
        {
            OwnProperties();
            Set(mTextureNames, mTextureValues, propertyName, value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            SetTexture(Shader.IDToProperty(nameID), value);
        }

        public Texture GetTexture(string propertyName)
        {
            return Get(mTextureNames, mTextureValues, propertyName, null);
        }

        public Texture GetTexture(int nameID)
        {
            return GetTexture(Shader.IDToProperty(nameID));
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            OwnProperties();
            Set(mOffsetNames, mOffsetValues, propertyName, offset);
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return Get(mOffsetNames, mOffsetValues, propertyName, Vector2.zero);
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
                mFloatNames = new List<string>(mFloatNames);
                mFloatValues = new List<float>(mFloatValues);
                mTextureNames = new List<string>(mTextureNames);
                mTextureValues = new List<Texture>(mTextureValues);
                mOffsetNames = new List<string>(mOffsetNames);
                mOffsetValues = new List<Vector2>(mOffsetValues);
            }
            mPropertyOwner = this;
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

        private static T Get<T>(List<string> names, List<T> values, string propertyName, T fallback)
        {
            int index = names.IndexOf(propertyName);
            return (index >= 0) ? values[index] : fallback;
        }
    }
}
