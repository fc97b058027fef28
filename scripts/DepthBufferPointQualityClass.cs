/*
 * Maps a raw per-point quality byte from a depth buffer to a DepthBufferPointQuality value, and
 * accepts only the FORMAT_V1 layout.
 */
using System;
using UnityEngine;

public class DepthBufferPointQualityClass
{

    public enum DepthBufferVersion : int
    {
        UNDEFINED = 0,
        FORMAT_V1 = 1,
        FORMAT_V2 = 2
    }

    public enum DepthBufferPointQuality : int
    {
        STANDARD = 255,
        NOPOINT = 254,
        SKIM = 253,
        UNDEFINED = 0,
        CLEANED = 100,
        FOREIGN = 99,
        PSEUDO = 98

    }



    public static DepthBufferPointQuality find(byte value, DepthBufferVersion version)
    {
        if(version != DepthBufferVersion.FORMAT_V1)
        {
            throw new NotImplementedException();
        }

        // A byte that matches a declared member, such as 254 for NOPOINT, is cast directly. Any
        // other byte, such as 5, is logged and reported as UNDEFINED. A byte of 0 is itself
        // declared, so it returns UNDEFINED without logging.
        if (!Enum.IsDefined(typeof(DepthBufferPointQuality), (int)value))
        {
            Debug.LogError("Unknown Quality : " + value);
            return DepthBufferPointQuality.UNDEFINED;
        }
        else
        {
            return (DepthBufferPointQuality) Enum.ToObject(typeof(DepthBufferPointQuality), (int)value);
        }
        
    }
}
