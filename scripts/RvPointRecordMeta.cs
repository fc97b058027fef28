using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A depth of -1 makes a ranged meta, where one type may hold several non-overlapping depth ranges.
/// A depth &gt;= 0 makes a flat meta holding only the attributes valid at that depth, with their
/// byte sizes summed.
/// </summary>
public class RvPointRecordMeta
{
    private List<RvRangedPointRecordAttribute> m_attributes = null;
    private int m_iDepthLevel = -1;
    private int m_iByteSize = 0;//< Only used when flat

    /// <summary>
    /// If this was constructed with a depth, this meta serves to generate a flat version: it will 
    /// ignore attributes that don't intersect the projectNode depth, it will convert flags to BOOL type attributes, it will
    /// adjust widths to the projectNode depth, and it will report total number of bytes where relevant
    /// </summary>
    /// <returns></returns>
    public int getRecordByteSize()
    {
        // This stays 0 for a ranged meta, because only flat metas add to it.
        return m_iByteSize;
    }

    public bool isFlat()
    {
        return m_iDepthLevel >= 0;
    }

    public List<RvRangedPointRecordAttribute> getAttributes()
    {
        return m_attributes;
    }

    public RvPointRecordMeta(int depthLevel)
    {
        m_attributes = new List<RvRangedPointRecordAttribute>();
        m_iDepthLevel = depthLevel;
    }
    /// <summary>
    /// Only attributes whose range contains depthLevel are copied, and each one still passes
    /// canAdd.
    /// </summary>
    public RvPointRecordMeta(int depthLevel, RvPointRecordMeta rangedMeta)
        : this(depthLevel)
    {
        if (rangedMeta != null)
        {
            addAttributes(rangedMeta.getAttributes());
        }
    }
    /// <summary>
    /// The field initializer leaves the depth at -1, so read accepts this instance as ranged.
    /// </summary>
    public RvPointRecordMeta(ViSuSerializing.BinaryReaderFromJava dis)
    {
        try
        {
            read(dis);
        }
        catch (IOException)
        {
            throw;
        }
    } 

    public bool addAttribute(RvRangedPointRecordAttribute newAtt)
    {
        bool bAdded = canAdd(newAtt);
        if (bAdded)
        {
            m_attributes.Add(newAtt);
            if (isFlat())
            {
                m_iByteSize += newAtt.getByteSize();
            }
        }
        // Runs even when the attribute is rejected, so the last COORDS style offered wins.
        if (newAtt.getType() == RvRangedPointRecordAttribute.AttributeType.COORDS)
        {
            m_coordStyle = newAtt.getStyle(); //< Used in OctreeV1
        }
        return bAdded;
    }

    public List<RvRangedPointRecordAttribute> getOverlappingAttributes(RvRangedPointRecordAttribute newAtt)
    {
        List<RvRangedPointRecordAttribute> overlapList = new List<RvRangedPointRecordAttribute>();
        foreach (RvRangedPointRecordAttribute att in m_attributes)
        {
            Debug.Assert(att.getByteSize() > 0); //< We don't accept compact meta here. This breaks when converting from flat record depth into an uncompressed representation.

            if (att.getType() == newAtt.getType() && att.getRange().overlaps(newAtt.getRange()))
            {
                overlapList.Add(att);
            }
        }
        return overlapList;
    }
    public List<RvRangedPointRecordAttribute> getConflictingTypes(RvRangedPointRecordAttribute newAtt)
    {
        List<RvRangedPointRecordAttribute> conflictList = new List<RvRangedPointRecordAttribute>();
        foreach (RvRangedPointRecordAttribute att in m_attributes)
        {
            if (att.getType() == newAtt.getType())
            {
                conflictList.Add(att);
            }
        }
        return conflictList;
    }

    public bool canAdd(RvRangedPointRecordAttribute newAtt)
    {
        if (!isFlat())
        {//< general
            return canAddToRecord(newAtt);
        }
        else
        {//< With flattening, 
            return canAddToDepthLevel(newAtt);
        }
    }
    /// <summary>
    /// An attribute outside this depth is rejected without a log. Repeating a type is allowed only
    /// for FLAG with a distinct flag ID. A negative flag ID is logged but still accepted if it is
    /// unique.
    /// </summary>
    public bool canAddToDepthLevel(RvRangedPointRecordAttribute newAtt)
    {

        //< PointRecordMetaV1 is a special case in that it is evaluated against a depthLevel,
        //< where it becomes flat and we check if the addition would exceed the limits
        if (!newAtt.getRange().contains(m_iDepthLevel))
        {
            return false;
        }

        //< Check if any new conflicts with other attributes at this depth.
        List<RvRangedPointRecordAttribute> conflictList = getConflictingTypes(newAtt);
        if (conflictList.Count == 0)
        {
            return true;
        }


        if (newAtt.getType() == RvRangedPointRecordAttribute.AttributeType.FLAG)
        {
            if (newAtt.getFlagID() < 0)
            {
                UnityEngine.Debug.LogError(newAtt + ", has invalid FlagID");
            }
            //< Attributes can share the same attribute type, only if the flagID differs
            foreach (RvRangedPointRecordAttribute att in conflictList)
            {
                if (att.getFlagID() == newAtt.getFlagID())
                {
                    UnityEngine.Debug.LogError(newAtt.getType() + ", FLAGID already exists in the flat record at depth-level: " + m_iDepthLevel);
                    return false;
                }
            }
            return true;
        }
        UnityEngine.Debug.LogError(newAtt + ", conflicting TYPE already exists in the flat record at depth-level: " + m_iDepthLevel);
        return false;
    }
    public bool canAddToRecord(RvRangedPointRecordAttribute newAtt)
    {
        //< General case : any conflict is fatal.
        List<RvRangedPointRecordAttribute> overLapList = getOverlappingAttributes(newAtt);
        // Same-type attributes with disjoint depth ranges are accepted, which is what allows
        // COORDS to be split per depth.
        if (overLapList.Count == 0)
        {
            return true;
        }
        UnityEngine.Debug.LogError(newAtt + " overlaps with existing attribute depth-level range(s):");
        return false;
    }

    public void addAttributes(List<RvRangedPointRecordAttribute> attributes)
    {
        foreach (RvRangedPointRecordAttribute att in attributes)
        {
            if (att.getRange().contains(m_iDepthLevel))
            {//< only adds attributes that belong at this level
                addAttribute(att);
            }
        }
    }

    public RvRangedPointRecordAttribute findFirstAttribute(RvRangedPointRecordAttribute.AttributeType type)
    {
        foreach (RvRangedPointRecordAttribute att in m_attributes)
        {
            if (att.getType() == type)
            {
                return att; //< finds 1st one
            }
        }
        return null;
    }

    public int findNumFlags()
    {
        int count = 0;
        foreach (RvRangedPointRecordAttribute att in m_attributes)
        {
            if (att.getType() == RvRangedPointRecordAttribute.AttributeType.FLAG)
            {
                count++;
            }
        }
        return count;
    }

    public void read(ViSuSerializing.BinaryReaderFromJava dis)
    {
        try
        {
            if (isFlat())
            {
                throw new IOException("Read a flat metaRange!");
            }
            Int32 attCount = dis.ReadInt32();
            m_attributes = new List<RvRangedPointRecordAttribute>();
            // A zero or negative count leaves the list empty. Attributes read here bypass
            // addAttribute, so m_coordStyle and the byte size are not updated.
            for (int i = 0; i < attCount; i++)
            {
                RvRangedPointRecordAttribute att = new RvRangedPointRecordAttribute(dis);
                m_attributes.Add(att);
            }
        }
        catch (IOException)
        {
            throw;
        }
    }
    /// <summary>
    /// Holds the style of the last COORDS attribute offered to addAttribute, or the default value
    /// if none was.
    /// </summary>
    private RvRangedPointRecordAttribute.AttributeStyle m_coordStyle;
    public bool IsCoords(RvRangedPointRecordAttribute.AttributeStyle style)
    {
        return m_coordStyle == style;
    }
}
