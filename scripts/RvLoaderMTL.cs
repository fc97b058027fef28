/*
 * Applies one line of a material library to a set of Unity materials. parseMaterialLine splits the
 * line, picks a handler by its first token and returns the material that later lines should
 * modify, so a caller reads the library line by line and passes each returned material into the
 * next call. A "newmtl" line creates a new material, registers it by name in the shared dictionary
 * and makes it current. The Ka, Kd and Ks lines that follow then change that current material in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Script.General.Managers;
using UnityEngine;

/// <summary>
/// Holds no state of its own; the current material and the name dictionary travel through the
/// arguments.
/// </summary>
public class RvLoaderMTL
{
    public static Material parseMaterialLine(string lineToRead, Dictionary<string, MeshRenderer> appearances,
        Material currentMaterial, Dictionary<string, Material> materials)
    {
        // Split on runs of spaces or tabs, so an indented line or a doubled space leaves no empty
        // token.
        List<string> infoToRead = new List<string>(Regex.Split(lineToRead.Trim(), @"\s+"));
        string tag = infoToRead[0];

        // The tag is removed so each handler sees only its arguments from index 0, e.g. "Kd 0.8
        // 0.1 0.1" reaches parseKd as ["0.8", "0.1", "0.1"].
        infoToRead.RemoveAt(0);
        if ("newmtl".Equals(tag))
        {
            // Only this branch changes the material handed back; every other tag leaves the
            // reference as it was.
            currentMaterial = parseNewmtl(infoToRead, appearances, currentMaterial, materials);
        }
        else if ("Ka".Equals(tag))
        {
            parseKa(infoToRead, currentMaterial);
        }
        else if ("Kd".Equals(tag))
        {
            parseKd(infoToRead, currentMaterial);
        }
        else if ("Ks".Equals(tag))
        {
            parseKs(infoToRead, currentMaterial);
        }
        else if ("Ns".Equals(tag))
        {
            parseNs(infoToRead, currentMaterial);
        }
        else if ("Ni".Equals(tag))
        {
            parseNi(infoToRead, currentMaterial);
        }
        else if ("sharpness".Equals(tag))
        {
            parseSharpness(infoToRead, currentMaterial);
        }
        else if ("d".Equals(tag))
        {
            parseD(infoToRead, currentMaterial);
        }
        else if ("illum".Equals(tag))
        {
            parseIllum(infoToRead, currentMaterial);
        }
        else if ("map_Kd".Equals(tag))
        {
            parseMapKd(infoToRead, currentMaterial);
        }

        return currentMaterial;
    }

    public static Material parseNewmtl(List<string> infoToRead, Dictionary<string, MeshRenderer> appearances,
        Material currentMaterial, Dictionary<string, Material> materials)
    {
        try
        {
            GlobalManager globalManager = GlobalManager.Instance;
            // The new material is constructed from the animatedObjectPrefab held by the global
            // resources rather than from a plain shader, so its other settings come from that
            // asset.
            currentMaterial =
                new Material(globalManager.GetResources()
                    .animatedObjectPrefab);
            // Only the first name token is used, so "newmtl red metal" names the material "red".
            string matName = infoToRead[0];
            currentMaterial.name = matName;
            // Dictionary.Add throws on a duplicate name, so a library that repeats a name fails
            // here. So does one that defines "default" while the dictionary already holds the
            // "default" entry the OBJ loader adds.
            materials.Add(matName, currentMaterial);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseNewmtl");
        }

        return currentMaterial;
    }

    public static void parseKa(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            // Each colour handler needs three numbers, and a line with fewer throws from the list
            // index. The invariant culture means "0.5" parses with a dot whatever the machine's
            // locale.
            float ax = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            float ay = float.Parse(infoToRead[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            float az = float.Parse(infoToRead[2], NumberStyles.Any, CultureInfo.InvariantCulture);
            // The three values become red, green and blue with alpha 1. A colour line read before
            // any "newmtl" has no current material, so its colour is dropped.
            Color col = new Color(ax, ay, az);
            if (currentMaterial != null)
                currentMaterial.color = col;
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseKa");
        }
    }

    public static void parseKd(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float ax = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            float ay = float.Parse(infoToRead[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            float az = float.Parse(infoToRead[2], NumberStyles.Any, CultureInfo.InvariantCulture);
            var col = new Color(ax, ay, az);
            if (currentMaterial != null)
            {
                // The diffuse colour goes to the emission slot, and the _EMISSION keyword is
                // enabled too, since shaders such as Unity's Standard one ignore _EmissionColor
                // unless that keyword is on.
                currentMaterial.SetColor("_EmissionColor", col);
                currentMaterial.EnableKeyword("_EMISSION");
            }
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseKd");
        }
    }

    public static void parseKs(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float ax = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            float ay = float.Parse(infoToRead[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            float az = float.Parse(infoToRead[2], NumberStyles.Any, CultureInfo.InvariantCulture);
            var col = new Color(ax, ay, az);
            if (currentMaterial != null)
                currentMaterial.SetColor("_SpecColor", col);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseKs");
        }
    }

    public static void parseNs(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float of = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseNs");
        }
    }

    public static void parseNi(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float of = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseNi");
        }
    }

    public static void parseSharpness(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float of = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseSharpness");
        }
    }

    public static void parseD(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            float of = float.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseD");
        }
    }

    public static void parseIllum(List<string> infoToRead, Material currentMaterial)
    {
        try
        {
            int of = int.Parse(infoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseIllum");
        }
    }

    public static void parseMapKd(List<string> infoToRead, Material currentMaterial)
    {
    }
}
