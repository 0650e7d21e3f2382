/*
 * Static helpers that turn objects into UTF-8 XML and back with XmlSerializer, working on strings,
 * files or byte arrays, plus a filter for characters XML does not allow. Only DeserializeObject
 * catches errors, logging a warning and returning null. The others let serializer and IO
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

public class XmlParser
{
    public static object DeserializeObject(string _source, Type _type)
    {
        try
        {
            // Throws for types without an accessible parameterless constructor, and that exception
            // lands in the catch below.
            Activator.CreateInstance(_type);

            XmlSerializer serializer = new XmlSerializer(_type);

            MemoryStream stream = new MemoryStream(
                                    Encoding.UTF8.GetBytes(_source));

            object result = serializer.Deserialize(stream);

            stream.Close();

            return result;
        }
        catch (Exception e)
        {
            // The warning includes the whole source text, so large inputs produce long log
            // entries.
            Debug.LogWarning(
                string.Format("Error deserialize XML typeof({0}).\n{1}\n{2}",
                    _type.ToString(), _source, e.Message
                    ));
        }

        return null;
    }

    public static object DeserializeObjectFromFile(string filename, Type _type)
    {
        // A missing file is logged as an error and yields null rather than an exception.
        if (!File.Exists(filename))
        {
            Debug.LogError("File not exist: " + filename);
            return null;
        }
        FileStream stream = new FileStream(filename, FileMode.Open);

        Activator.CreateInstance(_type);

        XmlSerializer serializer = new XmlSerializer(_type);

        object result = serializer.Deserialize(stream);

        stream.Close();

        return result;
    }
    public static object DeserializeObjectFromBytes(byte[] buff, Type _type)
    {
        MemoryStream stream = new MemoryStream(buff);

        Activator.CreateInstance(_type);

        XmlSerializer serializer = new XmlSerializer(_type);

        object result = serializer.Deserialize(stream);

        stream.Close();

        return result;
    }

    public static string SerializeObject(object obj)
    {
        XmlSerializer serializer = new XmlSerializer(obj.GetType());

        MemoryStream stream = new MemoryStream();

        StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);

        serializer.Serialize(writer, obj);

        byte[] utf8 = stream.ToArray();

        string resultStr = Encoding.UTF8.GetString(utf8);

        writer.Close();
        stream.Close();

        return resultStr;
    }

    public static void SerializeObjectToFile(string filename, object obj)
    {
        XmlSerializer serializer = new XmlSerializer(obj.GetType());

        // FileMode.Create replaces any existing file of that name.
        Stream stream = new FileStream(filename, FileMode.Create);

        // new UTF8Encoding() writes no byte-order mark, unlike the Encoding.UTF8 used in
        // SerializeObject.
        TextWriter writer = new StreamWriter(stream, new UTF8Encoding());

        serializer.Serialize(writer, obj);

        writer.Close();
        stream.Close();
    }

    public static byte[] SerializeObjectToBytes(object obj)
    {
        XmlSerializer serializer = new XmlSerializer(obj.GetType());

        MemoryStream stream = new MemoryStream();

        TextWriter writer = new StreamWriter(stream, new UTF8Encoding());

        serializer.Serialize(writer, obj);

        // The result is the encoded XML bytes, in the form DeserializeObjectFromBytes reads.
        byte[] utf8 = stream.ToArray();

        writer.Close();
        stream.Close();

        return utf8;
    }

    public static string CleanInvalidXmlChars(string text)
    {
        // From xml spec valid chars: 
        // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
        // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF. 
        string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\u10000-\u10FFFF]";
        return System.Text.RegularExpressions.Regex.Replace(text, re, "");
    }
}
