/*
 * Builds a Unity Material from a textual appearance description. The caller's regex cuts the
 * description into segments, each shaped "header: key=value; key=value". The header decides what
 * the pairs do: "name" gives the material name, "ta" sets transparency state, "m" sets colours and
 * "t" loads a texture from a file. The material is created with the default shader by the first
 * segment that needs it, and later segments keep editing that same instance, so segment order
 * decides which write to _Color or _SpecColor wins. Both overloads parse the same way: one reports
 * success through a bool and an out parameter, the obsolete one returns the material or null.
 */
using Script.General.Managers;
using UnityEngine;
using System.Text.RegularExpressions;
using Paroxe.PdfRenderer;
using UnityEngine.Experimental.Rendering;
using System;
using Script.Util;
using Script.Serialization;

/// <summary>
/// Stateless helper; both members are static and depend only on their arguments and the global
/// resources.
/// </summary>
public class RvDisplay3DManager
{
    /// <summary>
    /// Create an Appearance Instance From Raw String
    /// </summary>
    /// <param name="description"></param>
    /// <param name="regex"></param>
    /// <param name="material"></param>
    /// <returns>material != null</returns>
    public static bool CreateAppearanceInstanceFromRawString(string description, string regex, out Material material)
    {
        // Example with regex "\|" and description "[x] name: n=Glass|ta: t=0.5": the segments are
        // "[x] name: n=Glass" and "ta: t=0.5". The first yields the name Glass, the second creates
        // the material and sets its alpha to 0.5.
        string[] texts = Regex.Split(description, regex);

        string text;
        var name = "";
        material = null;
        // Tracks whether any segment has created the material; it alone decides the return value
        // and whether the name is applied.
        var bMaterialNull = true;

        // attributs non contenus dans le Material
        string sFilePath = null;
        // int.MinValue marks "not given" and is passed straight to the image reader when no bds or
        // bdt key appears.
        var startAngle = int.MinValue;
        var spin = int.MinValue;
        // Fetched once up front, even if no segment ends up needing a material.
        var resources = GlobalManager.Instance.GetResources();

        for (var j = 0; j < texts.Length; j++)
        {
            text = texts[j];
            var s = "";
            // The first segment must contain ']': only the text between the first and any second
            // ']' is parsed, and a segment with no ']' makes the index throw.
            if (j == 0) s = text.Split(']')[1];
            else s = text;

            // Segments without a colon are skipped silently.
            var ss1 = s.Split(':');
            if (ss1 != null && ss1.Length > 1)
            {
                var header = ss1[0].Trim();
                var content = ss1[1].Trim();
                // Re-joins the pieces after the first colon so values keep their colons; "t:
                // f=C:\a.png" gives header "t" and content "f=C:\a.png". Each piece is trimmed
                // before joining, so spaces around inner colons are lost.
                if (ss1.Length > 2)
                {
                    for (var i = 2; i < ss1.Length; i++)
                    {
                        content = content + ":" + ss1[i].Trim();
                    }
                }
                // Split always returns at least one element, so this test always passes; an empty
                // content gives one empty entry, which the '=' check below ignores.
                var ss = content.Split(';');
                if (ss is { Length: > 0 })
                {
                    string[] _s2;
                    string key;
                    string value;
                    // Headers are matched exactly and case-sensitively; unknown headers and "txa"
                    // change nothing.
                    switch (header)
                    {
                        case "txa":
                            break;
                        case "name":
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                // Only entries with exactly one '=' are used; an entry whose value
                                // contains '=' is dropped.
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    if (key == "n")
                                    {
                                        // If several "n" keys appear, the last one wins.
                                        name = value;
                                    }
                                }
                            }
                            break;
                        // Creates the material if needed, then switches it to premultiplied-alpha
                        // rendering with depth writes off before any key is read. This happens
                        // even when the segment has no valid pairs.
                        case "ta":
                            if (bMaterialNull)
                            {
                                material = new Material(resources.DefaultShader);
                                bMaterialNull = false;
                            }
                            material.SetInt("_ZWrite", 0);
                            material.DisableKeyword("_ALPHATEST_ON");
                            material.DisableKeyword("_ALPHABLEND_ON");
                            material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        // The value of sbf and dbf is ignored; their presence
                                        // alone sets the fixed blend factor.
                                        case "sbf":
                                            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                            break;
                                        case "dbf":
                                            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                            break;
                                        // Changes only the alpha of the current main colour, so
                                        // RGB values set earlier survive; "t=0.5" gives alpha 0.5
                                        // with invariant culture, so a comma decimal would fail.
                                        case "t":
                                            var tmpColor = material.color;
                                            tmpColor.a = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                                            material.color = tmpColor;
                                            break;
                                    }

                                }
                            }
                            break;
                        // Colour values are three space-separated floats; exactly single spaces
                        // are expected, because a double space creates an empty part that
                        // float.Parse rejects, fewer than three parts throws, and extra parts are
                        // ignored.
                        case "m":
                            if (bMaterialNull)
                            {
                                material = new Material(resources.DefaultShader);
                                bMaterialNull = false;
                            }
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        case "ct":
                                        case "le":
                                        case "sh":
                                            break;
                                        // The three-argument Color constructor sets alpha to 1, so
                                        // this overwrites any alpha an earlier "ta" segment wrote
                                        // into _Color.
                                        case "a":
                                            var _t = value.Split(' ');
                                            var ambientColor = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_Color", ambientColor);
                                            break;
                                        // Besides setting the colour, enables the _EMISSION
                                        // keyword, which the shader needs for the emission value
                                        // to take effect.
                                        case "d":
                                            _t = value.Split(' ');
                                            var emission = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_EmissionColor", emission);
                                            material.EnableKeyword("_EMISSION");
                                            break;
                                        case "e":
                                            _t = value.Split(' ');
                                            break;
                                        case "s":
                                            _t = value.Split(' ');
                                            var specularColor = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_SpecColor", specularColor);
                                            break;
                                    }

                                }
                            }

                            break;
                        // Texture segment: key values are gathered first, then the material is
                        // forced to white diffuse and black specular, so earlier "a" or "s"
                        // colours are replaced and the texture shows unmodulated.
                        case "t":
                            if (bMaterialNull)
                            {
                                material = new Material(resources.DefaultShader);
                                bMaterialNull = false;
                            }

                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        case "f":
                                            sFilePath = value;
                                            break;
                                        case "ad":
                                            float.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "am":
                                            int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "bl":
                                            int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "bdc":
                                            var _t = value.Split(' ');
                                            new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[3].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            break;
                                        // bds and bdt use Int32.Parse with the current culture,
                                        // unlike the invariant-culture parsing used elsewhere.
                                        case "bds":
                                            startAngle = Int32.Parse(value);
                                            break;
                                        case "bdt":
                                            spin = Int32.Parse(value);
                                            break;
                                    }

                                }
                            }

                            material.SetColor("_Color", Color.white);
                            material.SetColor("_SpecColor", Color.black);
                            // Reads whatever path is set so far, possibly from an earlier segment,
                            // and converts it to an sRGB RGBA8 texture using the start angle and
                            // spin gathered above.
                            var textureMain = VSImageReader.ReadImageToTexture2D(sFilePath, startAngle, spin, GraphicsFormat.R8G8B8A8_SRGB);
                            material.SetTexture("_MainTex", textureMain);
                            material.EnableKeyword("_SMOOTHNESS_TEXTURE_ALBEDO");

                            // Repeat wrapping lets UVs outside 0..1 tile the image instead of
                            // stretching its edge pixels.
                            textureMain.wrapMode = TextureWrapMode.Repeat;
                            break;
                    }
                }
            }
        }

        // The name applies only when a material exists; a description with only "name" or "txa"
        // segments returns false and leaves material null.
        if (!bMaterialNull)
        {
            material.name = name;
        }
        return !bMaterialNull;
    }




    /// <summary>
    /// Same parsing and material settings as the bool overload, but success is signalled by a
    /// non-null return instead of a flag.
    /// </summary>
    [Obsolete]
    public static Material CreateAppearanceInstanceFromRawString(string description, string regex)
    {
        // The caller's regex decides segment boundaries; the first segment still needs a ']'
        // before its content.
        string[] texts = Regex.Split(description, regex);

        string text;
        var name = "";
        // Doubles as the creation flag: null until a "ta", "m" or "t" segment builds it.
        Material material = null;

        // attributs non contenus dans le Material
        string sFilePath = null;
        var startAngle = int.MinValue;
        var spin = int.MinValue;
        var resources = GlobalManager.Instance.GetResources();


        for (var j = 0; j < texts.Length; j++)
        {
            text = texts[j];
            var s = "";
            // Only the part after the first ']' of the first segment is parsed, so a leading
            // bracketed tag is discarded.
            if (j == 0) s = text.Split(']')[1];
            else s = text;

            var ss1 = s.Split(':');
            if (ss1 != null && ss1.Length > 1)
            {
                var header = ss1[0].Trim();
                var content = ss1[1].Trim();
                // Rejoins trailing pieces with ':' so values such as drive-letter paths survive
                // the header split.
                if (ss1.Length > 2)
                {
                    for (var i = 2; i < ss1.Length; i++)
                    {
                        content = content + ":" + ss1[i].Trim();
                    }
                }
                var ss = content.Split(';');
                if (ss is { Length: > 0 })
                {
                    string[] _s2;
                    string key;
                    string value;
                    switch (header)
                    {
                        case "txa":
                            break;
                        case "name":
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                // Pairs with more or fewer than one '=' are ignored; the last "n"
                                // value becomes the name.
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    if (key == "n")
                                    {
                                        name = value;
                                    } 
                                }
                            }
                            break;
                        case "ta":
                            // Lazy creation means whichever of "ta", "m" or "t" comes first builds
                            // the material, and later segments edit the same instance.
                            if (material == null)
                            {
                                material = new Material(resources.DefaultShader);
                            }
                            material.SetInt("_ZWrite", 0);
                            material.DisableKeyword("_ALPHATEST_ON");
                            material.DisableKeyword("_ALPHABLEND_ON");
                            material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        case "sbf":
                                            material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
                                            break;
                                        case "dbf":
                                            material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                            break;
                                        case "t":
                                            // Edits only the alpha of the current main colour, so
                                            // a later "m" "a" key or any "t" segment resets it by
                                            // writing _Color with alpha 1.
                                            var tmpColor = material.color;
                                            tmpColor.a = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                                            material.color = tmpColor;
                                            break;
                                    }

                                }
                            }
                            break;
                        case "m":
                            // Colour keys need three single-space-separated floats; shorter values
                            // throw and extra parts are ignored.
                            if (material == null)
                            {
                                material = new Material(resources.DefaultShader);
                            }
                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        case "ct":
                                        case "le":
                                        case "sh":
                                            break;
                                        case "a":
                                            var _t = value.Split(' ');
                                            var ambientColor = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_Color", ambientColor);
                                            break;
                                        case "d":
                                            _t = value.Split(' ');
                                            var emission = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_EmissionColor", emission);
                                            material.EnableKeyword("_EMISSION");
                                            break;
                                        case "e":
                                            _t = value.Split(' ');
                                            break;
                                        case "s":
                                            _t = value.Split(' ');
                                            var specularColor = new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            material.SetColor("_SpecColor", specularColor);
                                            break;
                                    }

                                }
                            }

                            break;
                        case "t":
                            // Texture keys are collected across the whole segment before the image
                            // is loaded, so the order of f, bds and bdt within it does not matter.
                            if (material == null)
                            {
                                material = new Material(resources.DefaultShader);
                            }

                            foreach (var s2 in ss)
                            {
                                _s2 = s2.Split('=');
                                if (_s2 is { Length: 2 })
                                {
                                    key = _s2[0].Trim();
                                    value = _s2[1].Trim();
                                    switch (key)
                                    {
                                        case "f":
                                            sFilePath = value;
                                            break;
                                        case "ad":
                                            float.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "am":
                                            int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "bl":
                                            int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                            break;
                                        case "bdc":
                                            var _t = value.Split(' ');
                                            new Color(
                                                float.Parse(_t[0].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(_t[3].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                                            break;
                                        case "bds":
                                            startAngle = Int32.Parse(value);
                                            break;
                                        case "bdt":
                                            spin = Int32.Parse(value);
                                            break;
                                    }

                                }
                            }

                            // White and black here replace any ambient or specular colour set by
                            // earlier segments.
                            material.SetColor("_Color", Color.white);
                            material.SetColor("_SpecColor", Color.black);
                            // Uses the latest path, start angle and spin seen in any segment;
                            // int.MinValue stays for angles never given.
                            var textureMain = VSImageReader.ReadImageToTexture2D(sFilePath, startAngle, spin, GraphicsFormat.R8G8B8A8_SRGB);
                            material.SetTexture("_MainTex", textureMain);
                            material.EnableKeyword("_SMOOTHNESS_TEXTURE_ALBEDO");

                            textureMain.wrapMode = TextureWrapMode.Repeat;
                            break;
                    }
                }
            }
        }

        // Naming happens once, after all segments, so a "name" segment may appear before or after
        // the material segments.
        if (material != null)
        {
            material.name = name;
        }
        // Null when no segment created a material, for example when the description holds only
        // "name" or "txa" segments.
        return material;
    }

}
