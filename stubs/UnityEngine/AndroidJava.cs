// Stand-in for the Unity engine: AndroidJavaClass and AndroidJavaObject. There is no Java VM and no Android OS on
// this machine, so an object only keeps what is done to it: its class's static fields by name (each reads as an
// object, or a string, named after it) and the calls made on it. A call with no answer (an activity asked to start an
// intent) is written to the log with its arguments, an object among them with the calls made on it; nothing reaches
// any OS.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string mClassName;
        static readonly Dictionary<string, object> sStatics = new Dictionary<string, object>();
        readonly List<string> mCalls = new List<string>();

        public AndroidJavaObject(string className, params object[] args)
        {
            mClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            mCalls.Add(Describe(methodName, args));
            Debug.Log("AndroidJava: " + mClassName + "." + mCalls[mCalls.Count - 1]);
        }

        // A call that returns an object answers with this one, as the builder methods (Intent.setAction, putExtra) do.
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            mCalls.Add(Describe(methodName, args));
            return this is ReturnType ? (ReturnType)(object)this : default(ReturnType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            string name = mClassName + "." + fieldName;
            object value;
            if (!sStatics.TryGetValue(name, out value) || !(value is FieldType))
            {
                value = typeof(FieldType) == typeof(string) ? (object)fieldName : new AndroidJavaObject(name);
                sStatics[name] = value;
            }
            return (FieldType)value;
        }

        public override string ToString()
        {
            return mCalls.Count == 0 ? mClassName : mClassName + " { " + string.Join("; ", mCalls) + " }";
        }

        static string Describe(string methodName, object[] args)
        {
            return methodName + "(" + string.Join(", ", args.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a))) + ")";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
