/*
 * Saved state of one segmented model, written and read by the same ReadOrWrite call against a
 * binary serializer. The Unity vector, rotation and color fields are converted to the serializer's
 * types and back.
 */
using Script.Util;
using UnityEngine;

namespace Script.Segmentation
{
public class SegmentationState
{
    public string  ImportItemId;
    public int     ModelId;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3    Scale;
    public UnityEngine.Color MeshColor;
    /// <summary>
    /// Visibility flag. Format versions 1.0 and 1.1 don't store it, so reading those versions sets
    /// it to 1.
    /// </summary>
    public byte      Visible;
  
    //Functions____________________________________________
    public int ReadOrWrite(BinarySerializer.BinarySerializer serializer, bool bSkip = false, string version = "")
    {
			int readBytes = 0;
			readBytes += serializer.ReadOrWrite(ref ImportItemId, bSkip);
			readBytes += serializer.ReadOrWrite(ref ModelId, bSkip);

			// Converted first so the same locals serve both directions: on write they carry the
			// current values, and on read the serializer fills them and the fields below take them
			// back.
			System.Numerics.Vector3 position = ExtendingVector3.ToSystem(Position);
			System.Numerics.Quaternion rotation = ExtendingQuaternion.ToSystem(Rotation);
			System.Numerics.Vector3 scale = ExtendingVector3.ToSystem(Scale);
			BinarySerializer.Color meshColor = ExtendingColor.ToSystem(MeshColor);
			if (version == "1.0" || version == "1.1")
			{
				readBytes += serializer.ReadOrWrite(ref position, bSkip);
				readBytes += serializer.ReadOrWrite(ref rotation, bSkip);
				readBytes += serializer.ReadOrWrite(ref scale, bSkip);
				readBytes += serializer.ReadOrWrite(ref meshColor, bSkip);

				Position = ExtendingVector3.ToUnity(position);
				Rotation = ExtendingQuaternion.ToUnity(rotation);
				Scale = ExtendingVector3.ToUnity(scale);
				MeshColor = ExtendingColor.ToUnity(meshColor);
				Visible = 1;
			}
			else
			{
				readBytes += serializer.ReadOrWrite(ref position, bSkip);
				readBytes += serializer.ReadOrWrite(ref rotation, bSkip);
				readBytes += serializer.ReadOrWrite(ref scale, bSkip);
				readBytes += serializer.ReadOrWrite(ref meshColor, bSkip);
				readBytes += serializer.ReadOrWrite(ref Visible, bSkip);

				Position = ExtendingVector3.ToUnity(position);
				Rotation = ExtendingQuaternion.ToUnity(rotation);
				Scale = ExtendingVector3.ToUnity(scale);
				MeshColor = ExtendingColor.ToUnity(meshColor);
			}

			// Sum of the byte counts reported by each ReadOrWrite call, including the Visible byte
			// for newer versions.
			return readBytes;
    }
}
}
