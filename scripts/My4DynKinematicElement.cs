/*
 * Describes one timed step of a kinematic: a translation path stored as points whose w component
 * is a progress ratio, and a rotation angle about an axis chosen by a letter. Callers pass a ratio
 * to get the interpolated position and the scaled rotation matrix. A step is either built from
 * values or filled from a binary reader.
 */
using System.Collections.Generic;
using UnityEngine;
using ViSuSerializing;
using VS.Util;

public class My4DynKinematicElement
{
	private int m_id = -1;
	private string m_name = "";

	private Vector3 m_translation;

	private double m_angleValue;

	private Vector3 m_rotation;

	private long m_startTime;

	private long m_duration;

	/// <summary>
	/// Points are (x, y, z, ratio), with ratios expected to rise along the list.
	/// </summary>
	private List<Vector4> m_trajectory = new List<Vector4>();

	public string m_rotationAxisType_real = "";

	private string m_comment = "";

	private My4DynKinematic m_parent;

	public int getId()
	{
		return m_id;
	}

	public Vector3 getTranslation()
	{
		return m_translation;
	}

	public List<Vector4> getTrajectory()
	{
		return m_trajectory;
	}

	public Vector4 getTrajectoryLastPoint()
	{
		// Needs at least one point in the trajectory.
		return m_trajectory[m_trajectory.Count - 1];
	}

	public long getStartTime()
	{
		return m_startTime;
	}

	public void setStartTime(long startTime)
	{
		m_startTime = startTime;
	}

	public long getDuration()
	{
		return m_duration;
	}

	public void setDuration(long duration)
	{
		m_duration = duration;
	}

	public string getComment()
	{
		return m_comment;
	}

	public void setComment(string comment)
	{
		m_comment = comment;
	}

	public void setParent(My4DynKinematic parent)
	{
		m_parent = parent;
	}

	public My4DynKinematic getParent()
	{
		return m_parent;
	}

	public My4DynKinematicElement(My4DynKinematic parent)
	{
		m_parent = parent;
	}

	public My4DynKinematicElement(int id, My4DynKinematic parent, Vector3 translation, float angle, string angleAxisType, long startTime, long duration, string comment)
	{
		m_name = "Elt" + id;
		m_parent = parent;
		m_id = id;
		m_rotationAxisType_real = angleAxisType;
		m_angleValue = angle;
		m_translation = translation;
		m_startTime = startTime;
		m_duration = duration;
		m_comment = comment;
		// Seeds a path that runs from the origin at ratio 0 to the translation at ratio 1.
		m_trajectory.Add(default(Vector4));
		m_trajectory.Add(new Vector4(translation.x, translation.y, translation.z, 1f));
	}

	public Vector3 getRelativeLastPosition()
	{
		if (m_trajectory.Count == 0)
		{
			return default(Vector3);
		}
		Vector4 vector = m_trajectory[m_trajectory.Count - 1];
		return new Vector3(vector.x, vector.y, vector.z);
	}

	public Vector3 getRelativePosition(float ratio)
	{
		// A ratio of exactly 0 returns the origin whatever the first point is.
		if (m_trajectory.Count == 0 || ratio == 0f)
		{
			return default(Vector3);
		}
		Vector4 vector = default(Vector4);
		foreach (Vector4 point in m_trajectory)
		{
			float w = point.w;
			// Interpolates between the previous point and the first point whose ratio reaches the
			// given one; points (0,0,0,0) and (2,4,6,1) with ratio 0.5 give num3 = 0.5 and the
			// position (1,2,3). Before the first point, the previous point is the zero vector.
			if (ratio <= w)
			{
				float w2 = vector.w;
				float num = ratio - w2;
				float num2 = w - w2;
				float num3 = num / num2;
				float x = vector.x + num3 * (point.x - vector.x);
				float y = vector.y + num3 * (point.y - vector.y);
				float z = vector.z + num3 * (point.z - vector.z);
				return new Vector3(x, y, z);
			}
			vector = point;
		}
		// Ratios past the last point's w are clamped to that point.
		return getRelativeLastPosition();
	}

	public Matrix4x4 getRotationMatrix(float ratio)
	{
		// The angle scales linearly with the ratio: a ratio of 0.5 with an angle value of 90 gives
		// 45.
		float angle = (float)((double)ratio * m_angleValue);
		return MatrixUtil.Rotate(GetRotationAxis(m_rotationAxisType_real), angle);
	}

	private static Vector3 GetRotationAxis(string axeXYZ_real)
	{
		// Case is ignored; any value other than x or y falls through to the last axis.
		if (axeXYZ_real.ToLower().Equals("x"))
		{
			return new Vector3(-1f, 0f, 0f);
		}
		if (axeXYZ_real.ToLower().Equals("y"))
		{
			return new Vector3(0f, 0f, 1f);
		}
		return new Vector3(0f, 1f, 0f);
	}

	public void readBinaryVR(BinaryReaderFromJava dis, string versionId)
	{
		if (dis == null)
		{
			return;
		}
		try
		{
			m_id = dis.ReadInt32();
			m_name = dis.ReadString();
			m_rotationAxisType_real = dis.ReadString();
			m_angleValue = dis.ReadDouble();
			// The point count comes before the points, and the points are appended to whatever the
			// list already holds.
			int num = dis.ReadInt32();
			for (int i = 0; i < num; i++)
			{
				Vector4 item = default(Vector4);
				item.x = dis.ReadSingle();
				item.y = dis.ReadSingle();
				item.z = dis.ReadSingle();
				item.w = dis.ReadSingle();
				m_trajectory.Add(item);
			}
			m_comment = dis.ReadString();
			m_duration = dis.ReadInt64();
		}
		catch (System.Exception ex)
		{
			// On a read failure the error is logged, and fields read before it keep their new
			// values.
			Debug.LogError(ex.ToString());
		}
	}
}
