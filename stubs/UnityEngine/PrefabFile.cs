// Stand-in for the Unity engine: reads a prefab file, the plain text view of a prefab (shared/DESIGN.md): one
// object a line, two spaces a level, "Name : Component Component(field=value, ...)", a leading '-' for an inactive
// object and "<Path/Of/Other" for the lines of another prefab file placed at that level; "GameObject(layer=NAME,
// tag=NAME)" among the components sets the object's own layer (by its name) and tag. A field's value is one of:
//   text, a number, true/false, an enum value's name   a plain value ("quotes" around it are dropped)
//   .  or  Path/Below/Root                            for a GameObject or Component field: the object itself or
//                                                     an object below the root of the file the line is written in
//                                                     (its component of the field's type)
//   <Path/Of/Asset                                    another resource itself, not an instance: the prefab (or its
//                                                     component of the field's type), or for another asset type
//                                                     (AudioClip, Texture...) that resource or its placeholder
//   1 0 2.5                                           a Vector3 (x y z)
//   [a; b; c]                                         an array or a List, each element in one of the forms above
//                                                     ([] is empty); for a LayerMask, the names of its layers
// A line ".field(f=v, ...)" below an object line is a nested [Serializable] object, not an object: the first
// component having that field gets a new instance of the field's type (for an array or List field, one more
// element) with those values; "." lines below it set the nested fields of that instance the same way.
// Values are set once all the objects stand and the root is in Resources' cache, so a prefab may refer to itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class PrefabFile
    {
        internal const string kExtension = ".prefab";

        const BindingFlags kFieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        // A line of the file: its level and text and, for an object line, the object and each component's values.
        sealed class Line
        {
            internal int mLevel;
            internal string mText;
            internal GameObject mObject;
            // The lines of one file share one holder of that file's root object, which its paths start from.
            internal GameObject[] mFileRoot;
            internal List<KeyValuePair<Component, string>> mValues = new List<KeyValuePair<Component, string>>();
        }

        readonly string mFile;
        GameObject mRoot;

        PrefabFile(string file)
        {
            mFile = file;
        }

        // Reads a prefab file; the root goes into Resources' cache under cacheKey before the values are set.
        internal static GameObject Read(string file, string cacheKey)
        {
            PrefabFile reader = new PrefabFile(file);
            List<Line> lines = new List<Line>();
            reader.ReadLines(file, 0, lines);
            reader.MakeObjects(lines);
            Resources.sCache[cacheKey] = reader.mRoot;
            reader.SetValues(lines);
            return reader.mRoot;
        }

        void ReadLines(string file, int baseLevel, List<Line> lines)
        {
            GameObject[] fileRoot = new GameObject[1];
            foreach (string raw in File.ReadAllLines(file))
            {
                string text = raw.TrimEnd();
                string trimmed = text.TrimStart(' ');
                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                {
                    continue;
                }
                int level = baseLevel + (text.Length - trimmed.Length) / 2;
                if (trimmed.StartsWith("<"))
                {
                    string included = Resources.FindFile(trimmed.Substring(1).Trim(), new string[] { kExtension });
                    if (included == null)
                    {
                        throw new FileNotFoundException(file + ": no prefab file " + trimmed.Substring(1));
                    }
                    ReadLines(included, level, lines);
                    continue;
                }
                Line line = new Line();
                line.mLevel = level;
                line.mText = trimmed;
                line.mFileRoot = fileRoot;
                lines.Add(line);
            }
        }

        // The objects and their components, without values (nested object lines are left for SetValues).
        void MakeObjects(List<Line> lines)
        {
            List<GameObject> stack = new List<GameObject>();
            foreach (Line line in lines)
            {
                if (line.mText.StartsWith("."))
                {
                    continue;
                }
                int level = line.mLevel;
                GameObject go = MakeObject(line);
                if (line.mFileRoot[0] == null)
                {
                    line.mFileRoot[0] = go;
                }
                if (level == 0)
                {
                    if (mRoot != null)
                    {
                        throw new FormatException(mFile + ": more than one root object");
                    }
                    mRoot = go;
                }
                else
                {
                    if (level > stack.Count)
                    {
                        throw new FormatException(mFile + ": '" + line.mText + "' is indented past its parent");
                    }
                    go.mTransform.SetParentRaw(stack[level - 1].mTransform);
                }
                stack.RemoveRange(level, stack.Count - level);
                stack.Add(go);
            }
            if (mRoot == null)
            {
                throw new FormatException(mFile + ": no root object");
            }
        }

        GameObject MakeObject(Line line)
        {
            string name = line.mText;
            string components = "";
            int split = name.IndexOf(" : ", StringComparison.Ordinal);
            if (split >= 0)
            {
                components = name.Substring(split + 3);
                name = name.Substring(0, split);
            }
            bool active = true;
            if (name.StartsWith("-"))
            {
                active = false;
                name = name.Substring(1);
            }
            GameObject go = GameObject.CreateBare(name.Trim());
            go.mIsAsset = true;
            go.mActiveSelf = active;
            line.mObject = go;
            foreach (string spec in SplitComponents(components))
            {
                string typeName = spec;
                int open = spec.IndexOf('(');
                if (open >= 0)
                {
                    typeName = spec.Substring(0, open);
                }
                if (typeName == "GameObject")
                {
                    SetLayerAndTag(go, Inside(spec, open));
                    continue;
                }
                Type type = FindType(typeName);
                if (type == null)
                {
                    throw new FormatException(mFile + ": no component type " + typeName);
                }
                Component c = go.GetComponent(type);
                if (c == null || type != c.GetType())
                {
                    c = go.AddComponent(type);
                }
                if (open >= 0)
                {
                    line.mValues.Add(new KeyValuePair<Component, string>(c, Inside(spec, open)));
                }
            }
            return go;
        }

        // "GameObject(layer=NAME, tag=NAME)": the object's own layer, by its name, and tag.
        void SetLayerAndTag(GameObject go, string fields)
        {
            foreach (string assignment in fields.Split(','))
            {
                string[] pair = assignment.Split('=');
                string value = pair[1].Trim();
                if (pair[0].Trim() == "layer")
                {
                    go.layer = LayerMask.NameToLayer(value);
                }
                else if (pair[0].Trim() == "tag")
                {
                    go.tag = value;
                }
                else
                {
                    throw new FormatException(mFile + ": a GameObject has no field " + pair[0].Trim());
                }
            }
        }

        static List<string> SplitComponents(string text)
        {
            List<string> specs = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : ' ';
                if (ch == '(')
                {
                    depth++;
                }
                else if (ch == ')')
                {
                    depth--;
                }
                else if (ch == ' ' && depth == 0)
                {
                    string spec = text.Substring(start, i - start).Trim();
                    if (spec.Length > 0)
                    {
                        specs.Add(spec);
                    }
                    start = i + 1;
                }
            }
            return specs;
        }

        // The text between the parenthesis at open and the last one.
        static string Inside(string text, int open)
        {
            return text.Substring(open + 1, text.LastIndexOf(')') - open - 1);
        }

        // Sets the components' values and makes the nested objects, in the order of the file.
        void SetValues(List<Line> lines)
        {
            List<object> targets = new List<object>();
            foreach (Line line in lines)
            {
                object target = line.mObject;
                if (target != null)
                {
                    foreach (KeyValuePair<Component, string> values in line.mValues)
                    {
                        SetFields(values.Key, values.Value, line.mObject, line.mFileRoot[0]);
                    }
                }
                else
                {
                    int owner = line.mLevel - 1;
                    while (!(targets[owner] is GameObject))
                    {
                        owner--;
                    }
                    target = AddNested(targets[line.mLevel - 1], line.mText, (GameObject)targets[owner], line.mFileRoot[0]);
                }
                targets.RemoveRange(line.mLevel, targets.Count - line.mLevel);
                targets.Add(target);
            }
        }

        // A nested object line ".field(f=v, ...)" under parent (an object, or a nested object above it).
        object AddNested(object parent, string text, GameObject owner, GameObject fileRoot)
        {
            int open = text.IndexOf('(');
            string name = (open < 0 ? text : text.Substring(0, open)).Substring(1).Trim();
            object holder = parent;
            if (parent is GameObject)
            {
                holder = ((GameObject)parent).mComponents.Find(c => c.GetType().GetField(name, kFieldFlags) != null);
            }
            FieldInfo f = holder == null ? null : holder.GetType().GetField(name, kFieldFlags);
            if (f == null)
            {
                throw new FormatException(mFile + ": nothing has a field " + name + " for " + text);
            }
            Type type = ElementType(f.FieldType) ?? f.FieldType;
            object instance = Activator.CreateInstance(type, true);
            GameObject.SetSerializedDefaults(instance, GameObject.kSerializedDepth);
            if (open >= 0)
            {
                SetFields(instance, Inside(text, open), owner, fileRoot);
            }
            object current = f.GetValue(holder);
            if (f.FieldType.IsArray)
            {
                Array grown = Array.CreateInstance(type, ((Array)current).Length + 1);
                ((Array)current).CopyTo(grown, 0);
                grown.SetValue(instance, grown.Length - 1);
                f.SetValue(holder, grown);
            }
            else if (type != f.FieldType)
            {
                ((IList)current).Add(instance);
            }
            else
            {
                f.SetValue(holder, instance);
            }
            return instance;
        }

        void SetFields(object target, string fields, GameObject owner, GameObject fileRoot)
        {
            foreach (string assignment in fields.Split(','))
            {
                int eq = assignment.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string field = assignment.Substring(0, eq).Trim();
                Type type = target.GetType();
                FieldInfo f = type.GetField(field, kFieldFlags);
                PropertyInfo p = f == null ? type.GetProperty(field, BindingFlags.Instance | BindingFlags.Public) : null;
                if (f == null && p == null)
                {
                    throw new FormatException(mFile + ": " + type.Name + " has no field " + field);
                }
                object value = Parse(assignment.Substring(eq + 1), f != null ? f.FieldType : p.PropertyType, owner, fileRoot);
                if (f != null)
                {
                    f.SetValue(target, value);
                }
                else
                {
                    p.SetValue(target, value);
                }
            }
        }

        // A value of the given type from its text (the forms in the header); owner is the object that "." names and
        // fileRoot the root of the file the value is written in.
        object Parse(string text, Type type, GameObject owner, GameObject fileRoot)
        {
            text = text.Trim().Trim('"');
            Type element = ElementType(type);
            if (element != null || type == typeof(LayerMask))
            {
                List<string> items = new List<string>();
                foreach (string item in text.Trim('[', ']').Split(';'))
                {
                    if (item.Trim().Length > 0)
                    {
                        items.Add(item.Trim());
                    }
                }
                if (element == null)
                {
                    return (LayerMask)LayerMask.GetMask(items.ToArray());
                }
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (string item in items)
                {
                    list.Add(Parse(item, element, owner, fileRoot));
                }
                return type.IsArray ? Object.TypedArray(element, list) : list;
            }
            if (type == typeof(Vector3))
            {
                string[] xyz = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return new Vector3(ParseFloat(xyz[0]), ParseFloat(xyz[1]), ParseFloat(xyz[2]));
            }
            bool asset = text.StartsWith("<");
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                Transform target = owner.transform;
                if (asset)
                {
                    target = ((GameObject)Resources.Load(text.Substring(1), typeof(GameObject))).transform;
                }
                else if (text != ".")
                {
                    target = fileRoot.transform.Find(text);
                }
                object value = target == null ? null :
                    type == typeof(GameObject) ? (object)target.gameObject : target.gameObject.GetComponent(type);
                if (value == null)
                {
                    throw new FormatException(mFile + ": no " + type.Name + " at " + text);
                }
                return value;
            }
            if (asset)
            {
                return Resources.Load(text.Substring(1), type);
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        // The element type of an array or List type; null for any other type.
        static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            return list ? type.GetGenericArguments()[0] : null;
        }

        internal static Type FindType(string name)
        {
            Type type;
            if (sTypes.TryGetValue(name, out type))
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name);
                if (t == null && name.IndexOf('.') < 0)
                {
                    t = assembly.GetType("UnityEngine." + name);
                }
                if (t != null && typeof(Component).IsAssignableFrom(t))
                {
                    type = t;
                    break;
                }
            }
            sTypes[name] = type;
            return type;
        }
    }
}
