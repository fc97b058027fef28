/*
 * Holds a chain of kinematic elements and turns a gameplay time into the transform matrix of the
 * element active at that time. The time-based GetCurrentKinematicElementMatrix finds the active
 * element from a list of boundary offsets and works out how far through it the time lies. It
 * passes that ratio to the index-based overload, which combines the caller's cumulative rotation
 * and translation for earlier elements with this element's rotation about a pivot. readBinaryVR
 * fills the id, name, duration and element list from a stream.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ViSuSerializing;
using VS.Util;

public class My4DynKinematic
{
    public static Vector3 unitScale = new Vector3(1, 1, 1);

    private int m_id = -1;
    private string m_name = "";
    private long m_startTime;
    private long m_duration;
    private string m_comment = "";
    private float m_currentKinematicEltRatio;

    /// <summary>
    /// Filled by readBinaryVR in stream order; its indices must match those of the caller's
    /// cumulative rotation, translation and time lists.
    /// </summary>
    public List<My4DynKinematicElement> m_kinematicElementList = new List<My4DynKinematicElement>();
    private int m_indexLastKinematicElt = -1;

    public void setId(int id)
    {
        m_id = id;
        m_name = "Elt" + id;
    }

    /// <summary>
    ///     Constructeur
    /// </summary>
    public My4DynKinematic()
    {
    }

    public int getId()
    {
        return m_id;
    }

    /// <summary>
    ///     Constructeur
    /// </summary>
    public My4DynKinematic(int id, string name)
    {
        m_id = id;
        m_name = name;
    }

    /// <summary>
    ///     Formule: Ti = (I-Ri) * (Lambdai-1 * PivT + Hi-1) + Lambdai-1 * CELT
    /// </summary>
    /// <param name="ratio">Ratio between 0 and 1</param>
    public static Vector3 getT_i(Matrix4x4 lambdaiMinus1, Vector3 hiMinus1, Matrix4x4 relativePivot,
        My4DynKinematicElement currentElt, float ratio)
    {
        // The pivot position is taken from the translation column of relativePivot; its rotation
        // part is not used here.
        Vector3 pivT = new Vector3(relativePivot.m03, relativePivot.m13, relativePivot.m23);

        Matrix4x4 matR = currentElt.getRotationMatrix(ratio);
        Vector3 pivE = currentElt.getRelativePosition(ratio);

        //I - Ri
        Matrix4x4 iMinus_matR = MatrixUtil.Add(1f, Matrix4x4.identity, -1f, matR);

        //LambdaiMinus1 * PivT
        Vector3 lambdaiMinsusPivT = lambdaiMinus1.MultiplyPoint(pivT);

        // LambdaiMinus1 * PivT + Hi-1
        Vector3 loperation1 = lambdaiMinsusPivT + hiMinus1;

        // (I - Ri) * (LambdaiMinus1 * PivT + Hi-1) -> M
        Vector3 p1 = iMinus_matR.MultiplyPoint(loperation1);

        //LambdaiMinus1 * C_elt
        Vector3 lambdaiMinus1Celt = lambdaiMinus1.MultiplyPoint(pivE);

        // P1 ( M ) + LambdaiMinus1 * C_elt
        return p1 + lambdaiMinus1Celt;
    }

    /// <summary>
    ///     ======= IMPORT BINARY (VR) ==============
    /// </summary>
    public void readBinaryVR(BinaryReaderFromJava dis, string versionId)
    {
        if (dis == null)
            return;

        try
        {
            //My4DDynElement
            m_id = dis.ReadInt32();
            // One 32-bit value sits between the id and the name and is read only to advance the
            // stream.
            dis.ReadInt32();
            m_name = dis.ReadString();

            //My4DynKinematic
            m_duration = dis.ReadInt64();

            // Elements are appended, so reading twice into one instance doubles the list. A
            // failure partway through keeps the elements read so far.
            int nbkinElts = dis.ReadInt32();
            for (int i = 0; i < nbkinElts; i++)
            {
                My4DynKinematicElement kinematicElement = new My4DynKinematicElement(this);
                kinematicElement.readBinaryVR(dis, versionId);
                m_kinematicElementList.Add(kinematicElement);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    ///     Renvoi la matrice résultante
    /// </summary>
    public Matrix4x4 GetCurrentKinematicElementMatrix(
        int indexCurrentKinematicElt,
        List<Matrix4x4> m_rotCumulMatrixList,
        List<Vector3> translationCumulList,
        Matrix4x4 relativePivot,
        float ratio)
    {
        // Entry i of the cumulative lists is passed to getT_i as Lambda i-1 and H i-1.
        Matrix4x4 currentRotCumMatrix = m_rotCumulMatrixList[indexCurrentKinematicElt];
        Vector3 currentTranslationCumul = translationCumulList[indexCurrentKinematicElt];
        My4DynKinematicElement currentElt = m_kinematicElementList[indexCurrentKinematicElt];

        // Calcul Ti
        Vector3 ti = getT_i(currentRotCumMatrix, currentTranslationCumul, relativePivot, currentElt, ratio);

        // Calcul Ri
        Matrix4x4 ri = currentElt.getRotationMatrix(ratio);

        // On réalise la plus grande transfo (A =Lambdai-1 * Hi-1)
        Matrix4x4 A = Matrix4x4.TRS(currentTranslationCumul, currentRotCumMatrix.GetRotation(), unitScale);
        // Only the rotation of each matrix is kept, with unit scale. With column vectors, B times
        // A applies the accumulated transform A first and this element's pivot rotation B after
        // it.
        Matrix4x4 B = Matrix4x4.TRS(ti, ri.GetRotation(), unitScale);

        return MatrixUtil.SpawnIdentity() * B * A;
    }

    #region attributs

    /// <summary>
    ///     Searching kinematic element from local time.
    /// </summary>
    public Matrix4x4 GetCurrentKinematicElementMatrix(
        long startScenarioElt,
        long currentGamePlayDate,
        List<long> timeList,
        List<Matrix4x4> m_rotCumulMatrixList,
        List<Vector3> translationCumulList,
        Matrix4x4 relativePivot,
        bool[] currentlyInsideKineFlag)
    {
        int indexKinematicElt = 0;

        long gameLocalTime = currentGamePlayDate;

        if (gameLocalTime < startScenarioElt)
        {
            return MatrixUtil.SpawnIdentity();
        }

        // currentlyInsideKineFlag is a one-slot array the caller keeps between calls. Once the
        // time is past the end, the first call clamps to the final pose and clears the flag, and
        // later calls return identity until the time falls inside again.
        if ((gameLocalTime > (startScenarioElt + m_duration)))
        {
            if (!currentlyInsideKineFlag[0])
            {
                return MatrixUtil.SpawnIdentity();
            }

            gameLocalTime = startScenarioElt + m_duration;
            currentlyInsideKineFlag[0] = false;
        }
        else
        {
            currentlyInsideKineFlag[0] = true;
        }

        int ki;
        // Picks the first segment whose end offset is at or after the local time. timeList holds
        // offsets from startScenarioElt and needs at least two entries; index 0 is kept when no
        // boundary qualifies.
        for (ki = 0; ki < timeList.Count - 1; ki++)
        {
            if (gameLocalTime <= (startScenarioElt + timeList[ki + 1]))
            {
                indexKinematicElt = ki;
                break;
            }
        }

        if (m_indexLastKinematicElt != indexKinematicElt)
        {
            m_indexLastKinematicElt = indexKinematicElt;
        }

        // On recupere les temps de début et de fin dans le truc complet. 

        long beginTime = startScenarioElt + timeList[indexKinematicElt];
        long endTime = startScenarioElt + timeList[indexKinematicElt + 1];
        long denominator = endTime - beginTime;

        // On fait le rapport entre le temps adapté et le total du morceau courant
        float ratio = ((float)(gameLocalTime - beginTime) / denominator);
        m_currentKinematicEltRatio = ratio;


        return GetCurrentKinematicElementMatrix(indexKinematicElt, m_rotCumulMatrixList, translationCumulList, relativePivot, ratio);
    }

    public string GetName()
    {
        return m_name;
    }

    public void SetName(string name)
    {
        m_name = name;
    }

    public long GetStartTime()
    {
        return m_startTime;
    }

    public void SetStartTime(long startTime)
    {
        m_startTime = startTime;
    }

    public long GetDuration()
    {
        return m_duration;
    }

    public void SetDuration(long duration)
    {
        m_duration = duration;
    }

    public string GetComment()
    {
        return m_comment;
    }

    public void SetComment(string comment)
    {
        m_comment = comment;
    }

    public List<My4DynKinematicElement> GetKinematicElementList()
    {
        return m_kinematicElementList;
    }

    /// <summary>
    /// Returns the ratio from the last time-based call that reached a segment, or 0 before any such
    /// call.
    /// </summary>
    public float GetCurrentKinematicEltRatio()
    {
        return m_currentKinematicEltRatio;
    }

    #endregion
}
