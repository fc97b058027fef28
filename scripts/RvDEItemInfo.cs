/*
 * Bundles a created item with its factory delegate and numeric class id.
 */
using System;
using Script._3DModelDisplay;

public class RvDEItemInfo
{
    public RvDEItem item;
    public Func<RvDEItem> constructor;
    public int itemClassId;
}
