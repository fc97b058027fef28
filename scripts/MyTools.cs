/*
 * Joins byte arrays end to end, either in one allocation or by repeated LINQ concatenation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class MyTools : MonoBehaviour {

    public static byte[] Concatenate(params byte[][] list)
    {
        int size = 0;
        foreach (var ba in list)
        {
            size += ba.Length;
        }
        byte[] array = new byte[size];
        // Running write offset: for inputs of 2 and 3 bytes the second copy starts at index 2.
        int baseTarget = 0;
        foreach (byte[] newArray in list)
        {
            int arrayLength = newArray.Length;
            Array.Copy(newArray, 0, array, baseTarget, arrayLength);
            baseTarget += arrayLength;
        }
        return array;

    }

    public static byte[] Concatenate_(List<byte[]> list)
    {
        // Overwrites the caller's first element with the result; an empty list throws at list[0].
        for (int i = 1; i < list.Count; ++i)
            list[0] = list[0].Concat(list[i]).ToArray();
        return list[0];
    }

}
