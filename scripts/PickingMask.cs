/*
 * Keeps a set of picking modes as bits and turns them into a Unity layer mask, looked up by layer
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickingMask
{
    private int m_mask;

    public int Mask
    {
        get => m_mask;
        private set => m_mask = value;
    }

    public enum PickingMode  //DO NOT MODIFY THIS ENUMERATOR, OR UPDATE THE GETMASK METHOD CORRECTLY
    {
        All = 0,
        PointCloud = 1,
        Model3D = 2
    }
    public PickingMask(params PickingMode[] modes)
    {
        SetMasks(modes);
    }

    /// <summary>
    /// Each mode sets bit 1 &lt;&lt; value; for example, PointCloud plus Model3D gives 2 | 4 = 6.
    /// All sets int.MaxValue, which makes both tests in GetMasks pass, and overwrites any bits set
    /// before it. An empty array leaves the mask at 0, so no layer is selected.
    /// </summary>
    public void SetMasks(PickingMode[] modes)
    {
        Mask = 0;

        foreach (var mode in modes)
        {
            if (mode == PickingMode.All)
            {
                Mask = int.MaxValue;
            }
            else
            {
                Mask |= 1 << (int)mode;
            }
        }
    }

    /// <summary>
    /// PointCloud adds one layer name and Model3D adds seven.
    /// </summary>
    public LayerMask GetMasks()
    {
        List<string> masks = new List<string>();
        if ((Mask & 1 << (int) PickingMode.PointCloud) == 1 << (int)PickingMode.PointCloud)
        {
            masks.Add("Octree Displayed");
        }
        
        if ((Mask & 1 << (int) PickingMode.Model3D) == 1 << (int)PickingMode.Model3D)
        {
            masks.Add("3D_Models_World");
            masks.Add("3D_Models_Keyplan");
            masks.Add("WhiteRoom");
            masks.Add("Measures");
            masks.Add("Behavior_hovered");
            masks.Add("Annotations");
            masks.Add("3D_Models_Api");
        }

        // Convert your List to an array and then use LayerMask.GetMask
        return LayerMask.GetMask(masks.ToArray());
    }
}
