/*
 * Extends a timed object with a link to a parent hook, identified by a string id read from the
 * binary stream. After reading, searchAndLinkToParentHook resolves that id against a kinematic's
 * scenario elements. The pivots and the reverse flag are exposed through getters.
 */
using System;
using Script.My4D;
using UnityEngine;
using ViSuSerializing;
using VS.Util;

public class KinematicHookObjectTimed : ObjectTimed
{
    /// <summary>
    /// Empty until readBinaryVR runs; it is the lookup key used by searchAndLinkToParentHook.
    /// </summary>
    private string parentId = "";
    public My4DDynObject parentHook;
    private Matrix4x4 catchyPivot = MatrixUtil.SpawnIdentity();
    private Matrix4x4 hookedPivot = MatrixUtil.SpawnIdentity();
    private bool isHoockedPivot;
    private bool bReverse;

    /// <summary>
    ///     GETTER
    /// </summary>
    public My4DDynObject getParentHook()
    {
        return parentHook;
    }

    /// <summary>
    ///     GETTER
    /// </summary>
    public string getParentId()
    {
        return parentId;
    }

    public bool GetHoockedPivotStatus()
    {
        return isHoockedPivot;
    }

    public Matrix4x4 GetCatchyPivot()
    {
        return catchyPivot;
    }

    public Matrix4x4 GetHookedPivot()
    {
        return hookedPivot;
    }

    public bool GetReverseFlag()
    {
        return bReverse;
    }

    public void SetReverseFlag(bool val)
    {
        bReverse = val;
    }

    public override bool isInside(double currentGameTime)
    {
        return base.isInside(currentGameTime);
    }

    /// <summary>
    ///     @link1 est une reference vers un element cinématique antérieur
    /// </summary>
    public bool searchAndLinkToParentHook(My4DDynKinematic kinematic)
    {
        My4DDynObject eltCherchee = kinematic.GetScenarioElementById(parentId);
        // When no element matches, parentHook keeps its previous value and the caller learns of
        // the miss only from the false result.
        if (eltCherchee != null)
        {
            parentHook = eltCherchee;
            return true;
        }

        return false;
    }

    public void readBinaryVR(BinaryReaderFromJava dis, string versionId)
    {
        if (dis == null)
            return;

        try
        {
            // The base fields come first in the stream and the parent id follows them. On an
            // exception the id keeps its previous value and the error is logged.
            base.readBinaryVR(dis, versionId);

            parentId = dis.ReadString();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
    }
}
