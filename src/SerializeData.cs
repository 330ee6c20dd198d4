using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

// ---------------------------------------------------------------------
// Used to store parameters for a given action. Handles Serialization and
// Deserialization to make sure it is done correctly
// ---------------------------------------------------------------------
public class SerializeData
{
    // ---------------------------------------------------------------------
    // Adds a bool, int, string, float, or byte to the list of values to
    // be serialized later
    // ---------------------------------------------------------------------
    public void AddBoolParam(bool b)
    {
        mBoolParams.Add(b);
    }

    public void AddIntParam(int p)
    {
        mIntParams.Add(p);
    }

    public void AddFloatParam(float p)
    {
        mFloatParams.Add(p);
    }

    public void AddStringParam(string s)
    {
        mStringParams.Add(s);
    }

    public void AddByteParam(byte b)
    {
        mByteParams.Add(b);
    }

    // ---------------------------------------------------------------------
    // Returns the next bool, int, string, float or byte value in
    // the list of params. Must add params in the same ordfer
    // that the reciever detserializes
    // ---------------------------------------------------------------------
    public bool GetBoolParam()
    {
        // Reading past the end of a list throws. Only Clear rewinds the read index.
        bool val = mBoolParams[mBoolReadIndex];
        mBoolReadIndex++;
        return val;
    }

    public int GetIntParam()
    {
        int val = mIntParams[mIntReadIndex];
        mIntReadIndex++;
        return val;
    }

    public float GetFloatParam()
    {
        float val = mFloatParams[mFloatReadIndex];
        mFloatReadIndex++;
        return val;
    }

    public string GetStringParam()
    {
        string val = mStringParams[mStringReadIndex];
        mStringReadIndex++;
        return val;
    }

    public byte GetByteParam()
    {
        byte val = mByteParams[mByteReadIndex];
        mByteReadIndex++;
        return val;
    }

    // ---------------------------------------------------------------------
    // Writes data types into byte stream
    // ---------------------------------------------------------------------
    void WriteBool(MemoryStream s, bool b)
    {
        // BitConverter uses the machine's byte order, so both ends must share endianness. A bool
        // is written as 1 byte.
        byte[] bytes = BitConverter.GetBytes(b);
        s.Write(bytes, 0, bytes.Length);
    }

    void WriteInt(MemoryStream s, int i)
    {
        byte[] bytes = BitConverter.GetBytes(i);
        s.Write(bytes, 0, bytes.Length);
    }

    void WriteFloat(MemoryStream s, float f)
    {
        byte[] bytes = BitConverter.GetBytes(f);
        s.Write(bytes, 0, bytes.Length);
    }

    void WriteString(MemoryStream s, string str)
    {
        // A null string would throw here, while an empty string writes only a zero length.
        byte[] bytes = Encoding.UTF8.GetBytes(str);

        // Write encoded byte length so we know how many bytes to read
        // for the name when deserializing
        WriteInt(s, bytes.Length);

        s.Write(bytes, 0, bytes.Length);
    }

    void WriteByte(MemoryStream s, byte b)
    {
        s.WriteByte(b);
    }

    // ---------------------------------------------------------------------
    // Serializes parameters to a byte stream and returns it
    // ---------------------------------------------------------------------
    public byte[] GetStream()
    {
        // Layout: for bools, ints, floats, strings and bytes in that order, a 4-byte count
        // followed by the values. A string value is a 4-byte length plus UTF-8 bytes. For example,
        // one int and nothing else gives 4+4+4+4+4+4 = 24 bytes.
        MemoryStream s = new MemoryStream();

        // write bool param count and values
        WriteInt(s, mBoolParams.Count);
        foreach (bool b in mBoolParams)
        {
            WriteBool(s, b);
        }

        // write int param count and values
        WriteInt(s, mIntParams.Count);
        foreach (int p in mIntParams)
        {
            WriteInt(s, p);
        }

        // write float param count and values
        WriteInt(s, mFloatParams.Count);
        foreach (float p in mFloatParams)
        {
            WriteFloat(s, p);
        }

        // write string param count and values
        WriteInt(s, mStringParams.Count);
        foreach (string str in mStringParams)
        {
            WriteString(s, str);
        }

        // write byte param count and values
        WriteInt(s, mByteParams.Count);
        foreach (byte b in mByteParams)
        {
            WriteByte(s, b);
        }

        return s.ToArray();
    }

    // ---------------------------------------------------------------------
    // Empties list of params
    // ---------------------------------------------------------------------
    public void Clear()
    {
        mBoolParams.Clear();
        mIntParams.Clear();
        mFloatParams.Clear();
        mStringParams.Clear();
        mByteParams.Clear();

        mBoolReadIndex = 0;
        mIntReadIndex = 0;
        mFloatReadIndex = 0;
        mStringReadIndex = 0;
        mByteReadIndex = 0;
    }

    // ---------------------------------------------------------------------
    // Takes a byte stream represented in array and deserializes it into
    // list of params
    // ---------------------------------------------------------------------
    public void AddParamsFromStream(byte[] stream)
    {
        // empty param list
        Clear();

        // store position as bytes are read in. For use in BitConverters
        int loc = 0;

        // Get bool param count
        int count = BitConverter.ToInt32(stream, loc);

        loc += 4;

        for (int i = 0; i < count; i++)
        {
            bool b = BitConverter.ToBoolean(stream, loc);
            loc += 1;
            mBoolParams.Add(b);
        }

        count = BitConverter.ToInt32(stream, loc);
        loc += 4;

        for (int i = 0; i < count; i++)
        {
            int p = BitConverter.ToInt32(stream, loc);
            loc += 4;
            mIntParams.Add(p);
        }

        count = BitConverter.ToInt32(stream, loc);
        loc += 4;

        for (int i = 0; i < count; i++)
        {
            float p = BitConverter.ToSingle(stream, loc);
            loc += 4;
            mFloatParams.Add(p);
        }

        count = BitConverter.ToInt32(stream, loc);
        loc += 4;

        for (int i = 0; i < count; i++)
        {
            int size = BitConverter.ToInt32(stream, loc);
            loc += 4;

            // Size is in bytes, not characters, so multibyte text still advances loc by the right
            // amount.
            string name = Encoding.UTF8.GetString(stream, loc, size);
            loc += size;
            mStringParams.Add(name);
        }

        count = BitConverter.ToInt32(stream, loc);
        loc += 4;

        for (int i = 0; i < count; i++)
        {
            byte b = stream[loc];

            loc += 1;
            mByteParams.Add(b);
        }

    }

    int mBoolReadIndex;
    int mIntReadIndex;
    int mFloatReadIndex;
    int mStringReadIndex;
    int mByteReadIndex;

    List<bool> mBoolParams = new List<bool>();
    List<int> mIntParams = new List<int>();
    List<float> mFloatParams = new List<float>();
    List<string> mStringParams = new List<string>();
    List<byte> mByteParams = new List<byte>();
}
