/*
 * Saves and loads SerializeData by writing its byte stream to a file with BinaryFormatter and
 * reading it back into a new SerializeData. The path overloads place files under
 * Application.persistentDataPath. Load returns null when the file is absent, so callers must check
 * before use.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class FileManager {

    // save files only ever hold a byte array, which needs no type binding;
    // any other type found in a file is rejected
    private sealed class ByteArrayOnlyBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Throwing here makes Deserialize fail with a SerializationException on any content
            // that needs a type lookup.
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
    }

    public static void Save(string fullpath, SerializeData data)
    {
        FileInfo info = new FileInfo(fullpath);

        // Creates the folder chain if it is missing; an existing folder is left as is.
        info.Directory.Create();

        BinaryFormatter bf = new BinaryFormatter();
        // File.Create overwrites any existing file at this path.
        FileStream file = File.Create(fullpath);

        bf.Serialize(file, data.GetStream());
        file.Flush();
        file.Close();

        Debug.Log("Wrote to: " + fullpath+"\n");

    }

    public static void Save(string filepath, string filename, SerializeData data)
    {
        // The sub-folder gets exactly one leading and one trailing slash. For example, "saves" and
        // "game.dat" give persistentDataPath + "/saves/game.dat".
        if (!filepath.StartsWith("/"))
            filepath = "/" + filepath;

        if (!filepath.EndsWith("/"))
            filepath = filepath + "/";

        string path = Application.persistentDataPath + filepath + filename;

        Save(path, data);
    }

    public static SerializeData Load(string fullpath)
    {
        SerializeData data = new SerializeData();
        if (File.Exists(fullpath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ByteArrayOnlyBinder();
            FileStream file = File.Open(fullpath, FileMode.Open);

            byte[] bytes = (byte[])bf.Deserialize(file);
            data.AddParamsFromStream(bytes);
            file.Close();

            Debug.Log("Read from: " + fullpath + "\n");
        }
        else
        {
            // A missing file yields null rather than empty data.
            data = null;
        }

        return data;
    }

    public static SerializeData Load(string filepath, string filename)
    {
        if (!filepath.StartsWith("/"))
            filepath = "/" + filepath;

        if (!filepath.EndsWith("/"))
            filepath = filepath + "/";

        string path = Application.persistentDataPath + filepath + filename;

        return Load(path);
    }

    public static void Delete(string fullpath)
    {
        // Deleting a missing file does nothing and logs nothing.
        if (File.Exists(fullpath))
        {
            File.Delete(fullpath);
            Debug.Log("Deleted from: " + fullpath + "\n");
        }
    }

}
