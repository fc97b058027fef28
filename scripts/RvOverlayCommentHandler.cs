/*
 * Reads a block of text display records from a binary stream, leaving the reader positioned after
 * it. The block is a 32-bit count followed by that many records. Each record is a string key,
 * three floats, two ints, a boolean flag with three more floats when it is set, and five ints.
 * Both branches consume this same layout record by record. Any exception, for instance a stream
 * that ends mid-record, is logged and ends reading without being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using ViSuSerializing;

public class RvOverlayCommentHandler
{
    /// <summary>
    /// Emptied by each readBinary call that receives a reader.
    /// </summary>
    private Dictionary<string, RvTextDisplayParam> m_textDisplayManager = new();

    static readonly string KEY_WITH_TARGET_OFFSET = "WITH TARGET OFFSET";

    private class RvTextDisplayParam
    {
    }

    public void readBinary(BinaryReaderFromJava dis, string versionId, bool bSkip)
    {
        if (dis == null)
        {
            // A null reader returns before the map is cleared, so earlier contents survive.
            return;
        }

        versionId = (versionId != null ? versionId : "V1.0");

        versionId.Trim();
        versionId = versionId.ToLower();
        m_textDisplayManager.Clear();
        try
        {
            if (!bSkip)
            {
                int n = dis.ReadInt32();
                // The count comes from the stream; a negative value reads no records.
                for (int i = 0; i < n; i++)
                {
                    RvTextDisplayParam rvTDP = new RvTextDisplayParam();
                    String key = dis.ReadString();
                    bool bOffset = false;
                    Vector3 relativeToObjetOffset;
                    if (key.EndsWith(KEY_WITH_TARGET_OFFSET))
                    {
                        String[] keys = Regex.Split(key, "KEY_WITH_TARGET_OFFSET");
                        key = keys[0];
                        bOffset = true;
                    }


                    float fontSize = dis.ReadSingle();
                    float taillex = dis.ReadSingle();
                    float tailley = dis.ReadSingle();
                    int size_x = dis.ReadInt32();
                    int size_y = dis.ReadInt32();

                    bool bHasRelative3DPos = dis.ReadBoolean();
                    if (bHasRelative3DPos)
                    {
                        // The three floats arrive in x, z, y order, the same axis swap the OBJ
                        // loader applies to points, and in this branch x is negated.
                        relativeToObjetOffset = new Vector3();
                        relativeToObjetOffset.x = -dis.ReadSingle();
                        relativeToObjetOffset.z = dis.ReadSingle();
                        relativeToObjetOffset.y = dis.ReadSingle();
                    }

                    // The angle is stored as a 32-bit int, read as one and then widened to float.
                    float angle_courant = dis.ReadInt32();
                    int fond_r = dis.ReadInt32();
                    int fond_g = dis.ReadInt32();
                    int fond_b = dis.ReadInt32();
                    int fond_a = dis.ReadInt32();
                }
            }
            else
            {
                int n = dis.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    String key = dis.ReadString();
                    float fontSize = dis.ReadSingle();
                    float taillex = dis.ReadSingle();
                    float tailley = dis.ReadSingle();
                    int size_x = dis.ReadInt32();
                    int size_y = dis.ReadInt32();
                    bool bHasRelative3DPos = dis.ReadBoolean();
                    Vector3 relativeToObjetOffset;
                    if (bHasRelative3DPos)
                    {
                        relativeToObjetOffset = new Vector3();
                        relativeToObjetOffset.x = dis.ReadSingle();
                        relativeToObjetOffset.z = dis.ReadSingle();
                        relativeToObjetOffset.y = dis.ReadSingle();
                    }

                    float angle_courant = dis.ReadInt32();
                    int fond_r = dis.ReadInt32();
                    int fond_g = dis.ReadInt32();
                    int fond_b = dis.ReadInt32();
                    int fond_a = dis.ReadInt32();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
}
