/*
 * Reads key-value text into dictionaries, either one flat dictionary per file or a list of
 * datasets separated by marker lines. The MSS parser splits each line on the whole delimiter
 * string, keeps the first value of a repeated key, and logs an error for the repeat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class MSParseUtil
{
    public static IDictionary<string, string> ParseAllFileLines(string filePath, string delimitersToSplitAround)
    {
        var myDict = new Dictionary<string, string>();
        var lines = File.ReadAllLines(filePath);
        foreach (var line in lines)
        {
            // Each character of the delimiter string splits on its own, so with "::" the line
            // "A::B" becomes ["A", "", "B"]. Only three-part lines are kept, and a repeated key
            // keeps its first value.
            var splitLine = line.Split(delimitersToSplitAround.ToCharArray());
            if (splitLine.Length == 3 && !myDict.TryAdd(splitLine[0], splitLine[2]))
            {
                Debug.LogError("Key: " + splitLine[0] + " has already been assigned.");
            }
        }

        return myDict;
    }

    public static List<Dictionary<string, string>> ParseAllMssLines(string filePath, string delimitersToSplitAround)
    {
        Stream stream = File.OpenRead(filePath);
        return ParseAllMssLines(stream, delimitersToSplitAround);
    }

    public static List<Dictionary<string, string>> ParseAllMssLines(Stream stream, string delimitersToSplitAround)
    {
        List<Dictionary<string, string>> returnList = new();

        var lines = ReadAllLines(stream);
        var currentDictionary = new Dictionary<string, string>();
        // A first dictionary exists before any line is read, so content before the first marker
        // lands in it, and the list is never empty.
        returnList.Add(currentDictionary);
        foreach (var line in lines)
        {
            var splitLine = line.Split(delimitersToSplitAround);
            // A line with no delimiter and no "end" in any letter case starts a new dataset, and
            // blank lines count as such lines. A marker at the top leaves an empty first
            // dictionary.
            if (splitLine.Length == 1 && !splitLine[0].ToLower().Contains("end"))
            {
                // New dataset - End add (last)dataset and add new
                currentDictionary = new Dictionary<string, string>();
                returnList.Add(currentDictionary);
            }
            else if ((splitLine.Length == 1) && splitLine[0].ToLower().Contains("end"))
            {
                // End of dictionary
            }
            else
            {
                // Extra parts are joined back without the delimiter, so "URL::a::b" stores "ab"
                // under URL.
                if (splitLine.Length > 2)
                {
                    for (int i = 2; i < splitLine.Length; i++)
                    {
                        splitLine[1] += splitLine[i];
                    }
                }

                if (!currentDictionary.TryAdd(splitLine[0], splitLine[1]))
                {
                    Debug.LogError("Key: " + splitLine[0] + " has already been assigned.");
                }
            }
        }

        return returnList;
    }

    /// <summary>
    /// .net core don't know "ReadAllLines(stream)"
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="encoding"></param>
    /// <returns></returns>
    static string[] ReadAllLines(Stream stream, System.Text.Encoding encoding = null)
    {
        List<string> lines = new List<string>();
        // Defaults to UTF-8; disposing the reader also closes the caller's stream.
        using (var reader = new StreamReader(stream, encoding ?? System.Text.Encoding.UTF8))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lines.Add(line);
            }
        }
        return lines.ToArray();
    }
}
