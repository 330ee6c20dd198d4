// Stand-in for the Unity engine: reads a prefab file, the plain text view of a prefab (shared/DESIGN.md): one
// object a line, two spaces a level, "Name : Component Component(field=value, ...)", a leading '-' for an inactive
// object and "<Path/Of/Other" for the lines of another prefab file placed at that level. A field that holds an
// object takes "." for the object itself or the path of another object below the root.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class PrefabFile
    {
        internal const string kExtension = ".prefab";

        static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        // Fields that hold objects, set once the whole prefab stands: the component, the field, the path.
        static List<KeyValuePair<Component, KeyValuePair<MemberInfo, string>>> sReferences =
            new List<KeyValuePair<Component, KeyValuePair<MemberInfo, string>>>();

        internal static GameObject Read(string file)
        {
            List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>>();
            ReadLines(file, 0, lines);
            GameObject root = null;
            List<GameObject> stack = new List<GameObject>();
            foreach (KeyValuePair<int, string> line in lines)
            {
                int level = line.Key;
                GameObject go = MakeObject(line.Value, file);
                go.mIsAsset = true;
                if (level == 0)
                {
                    if (root != null)
                    {
                        throw new FormatException(file + ": more than one root object");
                    }
                    root = go;
                }
                else
                {
                    if (level > stack.Count)
                    {
                        throw new FormatException(file + ": '" + line.Value + "' is indented past its parent");
                    }
                    go.mTransform.SetParentRaw(stack[level - 1].mTransform);
                }
                stack.RemoveRange(level, stack.Count - level);
                stack.Add(go);
            }
            if (root == null)
            {
                throw new FormatException(file + ": no root object");
            }
            foreach (KeyValuePair<Component, KeyValuePair<MemberInfo, string>> reference in sReferences)
            {
                SetReference(root, reference.Key, reference.Value.Key, reference.Value.Value, file);
            }
            sReferences.Clear();
            return root;
        }

        static void ReadLines(string file, int baseLevel, List<KeyValuePair<int, string>> lines)
        {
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
                lines.Add(new KeyValuePair<int, string>(level, trimmed));
            }
        }

        static GameObject MakeObject(string line, string file)
        {
            string name = line;
            string components = "";
            int split = line.IndexOf(" : ", StringComparison.Ordinal);
            if (split >= 0)
            {
                name = line.Substring(0, split);
                components = line.Substring(split + 3);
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
            foreach (string spec in SplitComponents(components))
            {
                string typeName = spec;
                string fields = null;
                int open = spec.IndexOf('(');
                if (open >= 0)
                {
                    typeName = spec.Substring(0, open);
                    fields = spec.Substring(open + 1, spec.LastIndexOf(')') - open - 1);
                }
                Type type = FindType(typeName);
                if (type == null)
                {
                    throw new FormatException(file + ": no component type " + typeName);
                }
                Component c = go.GetComponent(type);
                if (c == null || type != c.GetType())
                {
                    c = go.AddComponent(type);
                }
                if (fields != null)
                {
                    SetFields(c, fields, file);
                }
            }
            return go;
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

        static void SetFields(Component c, string fields, string file)
        {
            foreach (string assignment in fields.Split(','))
            {
                int eq = assignment.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string field = assignment.Substring(0, eq).Trim();
                string text = assignment.Substring(eq + 1).Trim().Trim('"');
                Type type = c.GetType();
                FieldInfo f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                PropertyInfo p = f == null ? type.GetProperty(field, BindingFlags.Instance | BindingFlags.Public) : null;
                if (f == null && p == null)
                {
                    throw new FormatException(file + ": " + type.Name + " has no field " + field);
                }
                Type valueType = f != null ? f.FieldType : p.PropertyType;
                if (typeof(Component).IsAssignableFrom(valueType) || valueType == typeof(GameObject))
                {
                    sReferences.Add(new KeyValuePair<Component, KeyValuePair<MemberInfo, string>>(c,
                        new KeyValuePair<MemberInfo, string>((MemberInfo)f ?? p, text)));
                    continue;
                }
                object value = Convert(text, valueType);
                if (f != null)
                {
                    f.SetValue(c, value);
                }
                else
                {
                    p.SetValue(c, value);
                }
            }
        }

        static void SetReference(GameObject root, Component c, MemberInfo member, string path, string file)
        {
            Transform target = path == "." ? c.transform : root.transform.Find(path);
            FieldInfo f = member as FieldInfo;
            Type valueType = f != null ? f.FieldType : ((PropertyInfo)member).PropertyType;
            object value = target == null ? null :
                valueType == typeof(GameObject) ? (object)target.gameObject : target.gameObject.GetComponent(valueType);
            if (value == null)
            {
                throw new FormatException(file + ": no " + valueType.Name + " at " + path);
            }
            if (f != null)
            {
                f.SetValue(c, value);
            }
            else
            {
                ((PropertyInfo)member).SetValue(c, value);
            }
        }

        static object Convert(string text, Type type)
        {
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
