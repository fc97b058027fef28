using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// The static class to handle xml elements
/// </summary>
public static class XML
{
    /// <summary>
    /// Parse and XML file
    /// </summary>
    /// <param name="filePath"> the path of the file to parse</param>
    /// <param name="root"> the result file containing the data </param>
    public static bool Parse(string filePath, out XElement root)
    {
        // A path that names no existing file yields false with a null root, without opening
        // anything.
        if (VS.Util.FileUtil.IsFile(filePath))
        {
            return Parse(new FileInfo(filePath), out root);
        }
        root = null;
        return false;
    }

    /// <summary>
    /// Extract the data from an xml file
    /// </summary>
    /// <param name="fileInfo">the file to read</param>
    /// <param name="root">the destination data</param>
    /// <returns> Return true if the file is correctly read</returns>
    public static bool Parse(FileInfo fileInfo, out XElement root)
    {
        // The out parameter is set first so every early return leaves it null.
        root = null;
        if (!fileInfo.Exists) return false;
        // The file stream is disposed when parsing ends, whether it succeeds or throws.
        using (Stream stream = fileInfo.OpenRead())
        {
            return Parse(stream, out root);
        }
    }

    /// <summary>
    /// Load and XML from a stream
    /// </summary>
    /// <param name="stream"> the stream to read</param>
    /// <param name="root">  the destination data</param>
    public static bool Parse(Stream stream, out XElement root)
    {
        // Disposing the StreamReader also disposes the stream passed in, so callers cannot reuse
        // it after this call.
        using (StreamReader reader = new StreamReader(stream))
        {
            try
            {
                // Every read goes through the same settings, which ignore the DTD and have no
                // resolver, so external entities are never fetched.
                using (XmlReader xmlReader = XmlReader.Create(reader, SafeReaderSettings()))
                {
                    XDocument doc = XDocument.Load(xmlReader);
                    root = doc.Root;
                    return true;
                }
            }
            catch (XmlException exception)
            {
                // Only malformed XML is caught and logged; I/O errors or other exceptions still
                // reach the caller.
                UnityEngine.Debug.LogError(exception);
            }
            root = null;
            return false;
        }
    }

    /// <summary>
    /// Transform a string to an XML element
    /// </summary>
    /// <param name="xml">the XML informations in format string</param>
    public static XElement ParseLitteral(string xml)
    {
        // Unlike Parse, malformed text is not caught here, so an XmlException reaches the caller.
        using (XmlReader xmlReader = XmlReader.Create(new StringReader(xml), SafeReaderSettings()))
        {
            return XDocument.Load(xmlReader).Root;
        }
    }

    /// <summary>
    /// Settings of the reader that do not resolve external entities
    /// </summary>
    private static XmlReaderSettings SafeReaderSettings()
    {
        // A new settings object is built on each call, so one caller's changes cannot affect
        // another reader.
        return new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null,
            IgnoreWhitespace = true
        };
    }

    /// <summary>
    /// Method to get an string value of the Xml
    /// </summary>
    /// <param name="el">the root XML element of the element to read</param>
    /// <param name="tagName">The name of the child having the desired property</param>
    /// <param name="defaultValue">The default value returned in case nothing is found</param>
    public static string StringValue(this XElement el, string tagName, string defaultValue = "")
    {
        // A missing child yields the default; a present but empty child yields an empty string,
        // not the default.
        return el.Element(tagName)?.Value ?? defaultValue;
    }

    /// <summary>
    /// Method to read a Xml element
    /// </summary>
    /// <typeparam name="T">Generic type</typeparam>
    /// <param name="el">the root XML element of the element to read</param>
    /// <param name="tagName">The name of the child having the desired property</param>
    public static T Value<T>(this XElement el, string tagName)
    {
        // A null or empty tag name gives default(T) without touching the element.
        if (string.IsNullOrEmpty(tagName))
        {
            return default(T);
        }
        TypeCode typeCode = Type.GetTypeCode(typeof(T));
        // A missing child and an empty child both become "", so both return default(T) below.
        var value = el.Element(tagName)?.Value ?? "";

        if (string.IsNullOrEmpty(value))
        {
            return default;
        }

        // Numbers go through Parse with the current culture, so a decimal point may be rejected
        // under a comma locale; a malformed or out-of-range value throws.
        switch (typeCode)
        {
            case TypeCode.UInt16:
                return (T)(object)(ushort.Parse(value));
            case TypeCode.UInt32:
                return (T)(object)(uint.Parse(value));
            case TypeCode.UInt64:
                return (T)(object)(ulong.Parse(value));
            case TypeCode.Int16:
                return (T)(object)(short.Parse(value));
            case TypeCode.Int32:
                return (T)(object)(int.Parse(value));
            case TypeCode.Int64:
                return (T)(object)(long.Parse(value));
            case TypeCode.Single:
                return (T)(object)(float.Parse(value));
            case TypeCode.Double:
                return (T)(object)(double.Parse(value));
            case TypeCode.String:
                return (T)(object)value;
            default:

                // Runs of whitespace are collapsed to one space so the vector parser always sees
                // single-space separators, for example "1  2\n3" becomes "1 2 3".
                if (typeof(T) == typeof(UnityEngine.Vector3) || typeof(T) == typeof(UnityEngine.Vector3?))
                {
                    string pattern = @"\s+";
                    string replacement = " ";
                    return (T)(object)Script.Util.Vector3Util.ParseVector3(System.Text.RegularExpressions.Regex.Replace(value.Trim(), pattern, replacement), replacement);
                }
                // Any type not listed above, including bool and enums, throws instead of returning
                // a default.
                throw new NotImplementedException(string.Format("cannot read a {0} in XML", typeof(T)));
        }
    }


    /// <summary>
    /// Method to read a Xml element in a specific Type
    /// </summary>
    /// <param name="el">the root XML element of the element to read</param>
    /// <param name="tagName">The name of the child having the desired property</param>
    /// <param name="defaultValue">The default value returned in case nothing is found</param>
    /// <param name="separatorForMultiVal"> The separator for multi value data</param>
    public static T Value<T>(this XElement el, string tagName, T defaultValue = default, string separatorForMultiVal = " ")
    {
        // Which branch runs depends on the runtime type of defaultValue, not on T.
        var value = el.Element(tagName)?.Value ?? "";

        try
        {
            // A null defaultValue matches no case, so reference types other than a non-null string
            // throw and fall back to the default.
            switch (defaultValue)
            {
                case ushort _:
                    return (T)(object)(ushort.Parse(value));
                case uint _:
                    return (T)(object)(uint.Parse(value));
                case ulong _:
                    return (T)(object)(ulong.Parse(value));
                case short _:
                    return (T)(object)(short.Parse(value));
                case int _:
                    return (T)(object)(int.Parse(value));
                case long _:
                    return (T)(object)(long.Parse(value));
                case float _:
                    return (T)(object)(float.Parse(value));
                case double _:
                    return (T)(object)(double.Parse(value));
                case UnityEngine.Vector3 _:
                    string pattern = @"\s+";
                    string replacement = " ";
                    // Whitespace is collapsed to single spaces, but the vector is then split on
                    // separatorForMultiVal, so a separator other than a space must still appear in
                    // the text.
                    return (T)(object)Script.Util.Vector3Util.ParseVector3(System.Text.RegularExpressions.Regex.Replace(value, pattern, replacement), separatorForMultiVal);
                case string _:
                    return (T)(object)value;
            }
            // This is raised inside the try, so an unsupported type is logged and the default is
            // returned rather than thrown.
            throw new NotImplementedException(string.Format("cannot read a {0} in XML", typeof(T)));
        }
        catch (Exception e)
        {
            // Any parse failure, including a missing child that reads as "", is logged and
            // replaced by defaultValue.
            UnityEngine.Debug.LogError(e);
        }

        return defaultValue;
    }


    /// <summary>
    /// Method to read the attributes of a Xml element
    /// </summary>
    /// <param name="el">the root XML element of the element to read</param>
    /// <param name="attributeName">the name of the attribute</param>
    /// <param name="defaultValue">the default value of the attribute</param>
    public static string AttributeValue(this XElement el, string attributeName, string defaultValue = "")
    {
        var TopAttribute = el.Attribute(attributeName);
        // A missing attribute returns the default; a present but empty attribute returns an empty
        // string.
        return TopAttribute != null ? TopAttribute.Value : defaultValue;
    }

}
