// Stand-in for the Unity engine: AndroidJavaClass and AndroidJavaObject: there is no Java VM off Android, so, as in Unity there, making one throws.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("JNI: Unable to find class '" + className + "': Java is only available on Android");
        }

        protected AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            throw NotOnAndroid();
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            throw NotOnAndroid();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            throw NotOnAndroid();
        }

        internal static Exception NotOnAndroid()
        {
            return new Exception("JNI: Init'd AndroidJavaObject with null ptr!");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new Exception("JNI: Unable to find class '" + className + "': Java is only available on Android");
        }
    }
}
