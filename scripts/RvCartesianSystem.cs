using UnityEngine;

/// <summary>
/// A frame of reference: an origin and three axes. It gives a point's local coordinates in the
/// frame and the transformation from the frame to the world (axes as columns, origin last).
/// </summary>
public class RvCartesianSystem
{
    private Vector3 m_origin;
    private Vector3 m_axisX = Vector3.right;
    private Vector3 m_axisY = Vector3.up;
    private Vector3 m_axisZ = Vector3.forward;

    public void setOrigin(Vector3 origin) => m_origin = origin;

    public void setOrigin(double[] origin) => m_origin = new Vector3((float)origin[0], (float)origin[1], (float)origin[2]);

    public Vector3 axisX() => m_axisX;
    public Vector3 axisY() => m_axisY;
    public Vector3 axisZ() => m_axisZ;

    /// <summary>
    /// Makes axis the Z axis (unit length when normalize) and completes the frame with two unit
    /// axes perpendicular to it, X being horizontal when it can.
    /// </summary>
    public void setVerticalAxis(Vector3 axis, bool normalize)
    {
        m_axisZ = normalize ? axis.normalized : axis;
        Vector3 reference = Mathf.Abs(axis.normalized.z) < 0.9f ? Vector3.forward : Vector3.right;
        m_axisX = Vector3.Cross(reference, axis).normalized;
        m_axisY = Vector3.Cross(axis, m_axisX).normalized;
    }

    /// <summary>
    /// X and Y axes as given (made unit with normalize, Y made perpendicular to X with
    /// orthogonalize); Z is X x Y.
    /// </summary>
    public void setAxis(Vector3 axisX, Vector3 axisY, bool normalize, bool orthogonalize)
    {
        if (normalize)
        {
            axisX = axisX.normalized;
            axisY = axisY.normalized;
        }
        if (orthogonalize)
            axisY = (axisY - Vector3.Dot(axisY, axisX.normalized) * axisX.normalized).normalized * axisY.magnitude;
        m_axisX = axisX;
        m_axisY = axisY;
        m_axisZ = Vector3.Cross(axisX, axisY);
    }

    public Matrix4x4 getTransformationMatrix()
    {
        Matrix4x4 matrix = Matrix4x4.identity;
        matrix.SetColumn(0, m_axisX);
        matrix.SetColumn(1, m_axisY);
        matrix.SetColumn(2, m_axisZ);
        matrix.SetColumn(3, new Vector4(m_origin.x, m_origin.y, m_origin.z, 1));
        return matrix;
    }

    public double getLocalX(double x, double y, double z) => Local(x, y, z, m_axisX);
    public double getLocalY(double x, double y, double z) => Local(x, y, z, m_axisY);
    public double getLocalX(double[] point) => getLocalX(point[0], point[1], point[2]);
    public double getLocalY(double[] point) => getLocalY(point[0], point[1], point[2]);

    private double Local(double x, double y, double z, Vector3 axis)
    {
        return (x - m_origin.x) * axis.x + (y - m_origin.y) * axis.y + (z - m_origin.z) * axis.z;
    }
}
