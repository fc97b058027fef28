/*
 * Holds string-keyed metadata values and fills them from text in which each line is a key and a
 * value separated by "::", with "||" standing for a newline inside a value. addMetadata keeps the
 * first value given for a key, while setMetadata overwrites it. fromString, addFromString and Read
 * all add entries through addMetadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// A set of metadata
/// </summary>
public class RvMetadataSet
{
    public Dictionary<string, object> getMetadataManager()
    {
        return metadataManager;
    }

    protected Dictionary<string, object> metadataManager = new Dictionary<string, object>();
    private static string NULLMETA = "";

    public void addMetadata(string key, object val)
    {
        metadataManager.TryAdd(key, val);
    }

    public void setMetadata(string key, object val)
    {
        if (metadataManager.ContainsKey(key))
            metadataManager[key] = val;//put
        else
            metadataManager.Add(key, val);
    }

    public List<(string, string)> ParseAttributes(string metadata)
    {
        // Each line is split on "|=", and lines with an empty key are dropped. A line with exactly
        // two parts gives (key, value); any other line gets an empty value, so "a|=b|=c" gives
        // ("a", "").
        return metadata.Split("\n")
            .Select(s => s.Split("|="))
            .Where(parts => !parts[0].IsNullOrEmpty())
            .Select(parts => parts.Length == 2
                ? (parts[0], parts[1])
                : (parts[0], ""))
            .ToList();
    }

    public void removeMetadata(string key)
    {
        metadataManager.Remove(key);
    }

    public void removeAll()
    {
        metadataManager.Clear();
    }

    public object getMetadata(string key)
    {
        if (!metadataManager.ContainsKey(key))
            return null;
        return metadataManager[key];
    }


    /**
	* Define the RvMetadataSet from a string
	* 
	* @param str The (metadata) string
	*/
    public void fromString(string str)
    {
        // A new dictionary replaces the old one, so a reference obtained earlier from
        // getMetadataManager no longer sees later changes.
        metadataManager = new Dictionary<string, object>();
        addFromString(str);
    }

    public void addFromString(string str)
    {
        if (str == null || str.Equals(""))
            return;

        if (metadataManager == null)
            metadataManager = new Dictionary<string, object>();

        foreach (string elem in str.Split('\n'))
        {
            string item = elem.Trim();
            if (item.Contains("::"))
            {
                // Only the text between the first "::" and any second one is kept, so "a::b::c"
                // stores "b" under "a".
                String[] val = Regex.Split(item, "::");
                string key = val[0].Trim();
                string meta = "";
                if (val.Length > 1)
                {
                    if (val[1] != null)
                        meta = val[1];
                }

                meta = meta.Trim();
                addMetadata(key, meta.Replace("||", "\n"));
            }
        }
    }

    /**
	* Read metadata from a StreamReader into this RvMetadataSet
	* 
	* @param reader The StreamReader
	*/
    public void Read(StreamReader reader)
    {
        try
        {
            string str;
            while ((str = reader.ReadLine()) != null)
            {
                // Unlike addFromString, this rejoins all parts after the key, so "a::b::c" stores
                // "b::c". Lines without "::" are skipped, and a duplicate key keeps its first
                // value.
                string[] pair = Regex.Split(str, "::");
                if (pair.Length >= 2)
                    addMetadata(pair[0].Trim(), String.Join("::", pair, 1, pair.Length - 1).Trim().Replace("||", "\n"));
            }
        }
        catch (System.Exception)
        {
            throw;
        }
    }
}
