/*
 * Returns the start index of each non-overlapping match of a substring, or an empty list when
 * either string is null or empty.
 */
using System;
using System.Collections.Generic;

namespace Script.Util {
public static class StringUtil {
    public static List<int> FindAllIndices(string source, string substring,
        StringComparison comparisonType = StringComparison.Ordinal) {
        List<int> indices = new List<int>();

        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(substring)) {
            return indices;
        }

        int index = 0;
        while ((index = source.IndexOf(substring, index, comparisonType)) != -1) {
            indices.Add(index);

            // For example, "aaaa" with "aa" yields 0 and 2.
            index += substring.Length;
        }

        return indices;
    }
}}
