/*
 * Defines value structs for a transform, a vector, a quaternion and a color, each with a binary
 * form and a text form. For the binary form, Read and Write walk a byte array through
 * Message.ReadFloat and Message.WriteFloat in a fixed component order. They thread the offset
 * through a lambda that captures the offset parameter, and Serialize and Deserialize wrap them at
 * offset 0 behind object-typed signatures. For the text form, ToString produces "X = 1.00; Y =
 * 2.00; ..." with invariant culture, and the string constructors parse that back, logging an error
 * and zeroing every component when the input is malformed. Equality compares raw float components.
 */
using System;
using System.Globalization;
using Script.Learning.GH;
using Script.Network.RefactoNetwork;
using UnityEngine;

namespace Script.Serialization {
  public class StandardSerialization {
    [Serializable]
    public struct SerializableTransform {
      /// <summary>
      /// 28 is SerializableVector3.SIZE_OF (12) plus SerializableQuaternion.SIZE_OF (16). Serialize
      /// allocates exactly this many bytes.
      /// </summary>
      public const int SIZE_OF = 28;
      public SerializableVector3 Position;
      public SerializableQuaternion Rotation;

      public SerializableTransform(Transform transform, bool isLocal = false) {
        // isLocal chooses the local position and rotation over the world ones.
        Position = new SerializableVector3(isLocal ? transform.localPosition : transform.position);
        Rotation = new SerializableQuaternion(isLocal ? transform.localRotation : transform.rotation);
      }

      public SerializableTransform(LearningTransformStructure oldNetworkTr) {
        Position = oldNetworkTr.Position;
        Rotation = oldNetworkTr.Rotation;
      }

      public SerializableTransform(Vector3 pos, Quaternion rot) {
        Position = new SerializableVector3(pos);
        Rotation = new SerializableQuaternion(rot);
      }

      /// <summary>
      /// This is a sentinel value: the position has every component at negative infinity and the
      /// rotation is identity. float.Equals treats equal infinities as equal, so two Null() values
      /// compare equal.
      /// </summary>
      public static SerializableTransform Null() {
        return new SerializableTransform {
          Position = SerializableVector3.Null(),
          Rotation = new SerializableQuaternion(Quaternion.identity)
        };
      }

      public static SerializableTransform Read(byte[] data, int offset, out int out_offset) {
        // The lambda captures the offset parameter, and each call reads at the current offset and
        // advances it through out. Object initializers assign in written order, so the wire layout
        // is position X, Y, Z and then rotation X, Y, Z, W.
        Func<float> ReadFloat = () => Message.ReadFloat(data, offset, out offset);

        var pos = new SerializableVector3 {
          X = ReadFloat(),
          Y = ReadFloat(),
          Z = ReadFloat()
        };

        var rot = new SerializableQuaternion {
          X = ReadFloat(),
          Y = ReadFloat(),
          Z = ReadFloat(),
          W = ReadFloat()
        };

        var tr = new SerializableTransform {
          Position = pos,
          Rotation = rot
        };
        // After seven reads, offset points just past the transform, and the caller continues
        // reading from there.
        out_offset = offset;
        return tr;
      }

      public static int Write(SerializableTransform netPos, byte[] data, int offset) {
        // Same technique for writing: each call adds the byte count returned by Message.WriteFloat
        // to the captured offset. The lambda's own return value is unused.
        Func<float, int> WriteFloat = value => offset += Message.WriteFloat(value, data, offset);

        var pos = netPos.Position;
        var rot = netPos.Rotation;

        WriteFloat(pos.X);
        WriteFloat(pos.Y);
        WriteFloat(pos.Z);

        WriteFloat(rot.X);
        WriteFloat(rot.Y);
        WriteFloat(rot.Z);
        WriteFloat(rot.W);

        // Returns the constant size, not the advanced offset. The caller adds it to its own
        // position.
        return SIZE_OF;
      }

      public static object Deserialize(byte[] data) {
        var i = 0;
        // The end offset is discarded, and the struct is returned boxed as an object.
        return Read(data, 0, out i);
      }

      public static byte[] Serialize(object serializableTr) {
        // This is an unboxing cast. It throws when the argument is not a boxed
        // SerializableTransform.
        var tr = (SerializableTransform)serializableTr;
        var data = new byte[SIZE_OF];
        Write(tr, data, 0);
        return data;
      }

      public override bool Equals(object obj) {
        if (obj is SerializableTransform transform) {
          // float.Equals treats NaN as equal to NaN, unlike the == operator, so components holding
          // NaN still compare equal.
          return transform.Position.Equals(Position) && transform.Rotation.Equals(Rotation);
        }

        return false;
      }

      public bool Equals(SerializableTransform other) {
        return Position.Equals(other.Position) && Rotation.Equals(other.Rotation);
      }

      public override int GetHashCode() {
        // The hash combines the same two fields that Equals compares, so equal values hash alike.
        return HashCode.Combine(Position, Rotation);
      }
    }

    [Serializable]
    public struct SerializableVector3 {
      public float X;
      public float Y;
      public float Z;
      public static readonly int SIZE_OF = 12;

      public SerializableVector3(Vector3 vector3) {
        X = vector3.x;
        Y = vector3.y;
        Z = vector3.z;
      }

      /// <summary>
      /// Expects the ToString layout, such as "X = 1.00; Y = 2.50; Z = -3.00", which gives (1, 2.5,
      /// -3). Each ';' part must split on '=' into exactly two pieces, and only the piece after '='
      /// is parsed, so the labels themselves are never checked.
      /// </summary>
      public SerializableVector3(string stringVector3) : this() {
        var arraySplit = stringVector3.Split(';');

        // A wrong part count, for example two parts, yields the zero vector rather than Null().
        if (arraySplit.Length != 3) {
          Debug.LogError("[SerializableVector] Error while trying to create vector from string :: " + stringVector3);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          return;
        }

        var tX   = arraySplit[0];
        var tY   = arraySplit[1];
        var tZ   = arraySplit[2];
        var arrX = tX.Split('=');
        var arrY = tY.Split('=');
        var arrZ = tZ.Split('=');

        if (arrX.Length != 2 || arrY.Length != 2 || arrZ.Length != 2) {
          Debug.LogError("[SerializableVector] Error while trying to create vector from string :: " + stringVector3);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          return;
        }

        // Invariant culture fixes '.' as the decimal separator whatever the machine locale, which
        // matches ToString.
        const NumberStyles style      = NumberStyles.Float | NumberStyles.AllowLeadingSign;
        var                culturInfo = CultureInfo.InvariantCulture;

        // Parsing short-circuits at the first failure. Any failure then resets all three
        // components to zero, including ones already parsed.
        bool sizeSucceeded = float.TryParse(arrX[^1].Trim(), style, culturInfo, out X)
                             && float.TryParse(arrY[^1].Trim(), style, culturInfo, out Y)
                             && float.TryParse(arrZ[^1].Trim(), style, culturInfo, out Z);

        if (!sizeSucceeded) {
          Debug.LogError("[SerializableVector] Error while trying to create vector from string :: " + stringVector3);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          return;
        }
      }

      public Vector3 ToVector3() {
        return new Vector3(X, Y, Z);
      }

      public static SerializableVector3 Null() {
        // Every component is negative infinity, which marks an unset vector.
        return new SerializableVector3(Vector3.negativeInfinity);
      }

      public static SerializableVector3 One() {
        return new SerializableVector3(Vector3.one);
      }

      public override string ToString() {
        // Under invariant culture "F" keeps two decimals, so a round trip through text loses
        // precision: 1.2345 becomes "1.23" and parses back as 1.23.
        return ToString("F");
      }

      public string ToString(string format) {
        return $"X = {X.ToString(format, CultureInfo.InvariantCulture)}; Y = {Y.ToString(format, CultureInfo.InvariantCulture)}; Z = {Z.ToString(format, CultureInfo.InvariantCulture)}";
      }

      /// <summary>
      /// Reads X, Y, Z in that order from the current offset and reports the offset after the last
      /// float.
      /// </summary>
      public static SerializableVector3 Read(byte[] data, int offset, out int out_offset) {
        Func<float> ReadFloat = () => Message.ReadFloat(data, offset, out offset);

        var readVector = new SerializableVector3 {
          X = ReadFloat(),
          Y = ReadFloat(),
          Z = ReadFloat()
        };
        out_offset = offset;
        return readVector;
      }

      public static int Write(SerializableVector3 vect, byte[] data, int offset) {
        Func<float, int> WriteFloat = (value) => offset += Message.WriteFloat(value, data, offset);

        WriteFloat(vect.X);
        WriteFloat(vect.Y);
        WriteFloat(vect.Z);
        // Returns the constant 12 whatever the writes advanced.
        return SIZE_OF;
      }
    

      public static object Deserialize(byte[] data) {
        var i = 0;
        return Read(data, 0, out i);
      }

      public static byte[] Serialize(object serializableTr) {
        var tr = (SerializableVector3)serializableTr;
        var data = new byte[SIZE_OF];
        Write(tr, data, 0);
        return data;
      }

      public override bool Equals(object obj) {
        if (obj is SerializableVector3 vector3) {
          return vector3.X.Equals(X) && vector3.Y.Equals(Y) && vector3.Z.Equals(Z);
        }

        return false;
      }

      public bool Equals(SerializableVector3 other) {
        return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
      }

      public override int GetHashCode() {
        return HashCode.Combine(X, Y, Z);
      }
    }

    [Serializable]
    public struct SerializableQuaternion {
      /// <summary>
      /// Fields are declared W first, but the binary and text forms both use the order X, Y, Z, W.
      /// </summary>
      public float W;
      public float X;
      public float Y;
      public float Z;
      public static readonly int SIZE_OF = 16;

      public SerializableQuaternion(Quaternion quaternion) {
        X = quaternion.x;
        Y = quaternion.y;
        Z = quaternion.z;
        W = quaternion.w;
      }

      /// <summary>
      /// Same parsing scheme as the vector, but it needs four ';' parts, for X, Y, Z and W.
      /// </summary>
      public SerializableQuaternion(string stringQuaternion) : this() {
        var arraySplit = stringQuaternion.Split(';');

        // Malformed input yields (0, 0, 0, 0), not identity.
        if (arraySplit.Length != 4) {
          Debug.LogError("[SerializableVector] Error while trying to create quaternion from string :: " + stringQuaternion);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          W = 0.0f;
          return;
        }

          
        var tX   = arraySplit[0];
        var tY   = arraySplit[1];
        var tZ   = arraySplit[2];
        var tW   = arraySplit[3];
        var arrX = tX.Split('=');
        var arrY = tY.Split('=');
        var arrZ = tZ.Split('=');
        var arrW = tW.Split('=');

        if (arrX.Length != 2 || arrY.Length != 2 || arrZ.Length != 2 || arrW.Length != 2) {
          Debug.LogError("[SerializableVector] Error while trying to create quaternion from string :: " + stringQuaternion);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          W = 0.0f;
          return;
        }

        const NumberStyles style      = NumberStyles.Float | NumberStyles.AllowLeadingSign;
        var                culturInfo = CultureInfo.InvariantCulture;

        // As with the vector, the first failed parse stops the chain and zeroes every component.
        bool sizeSucceeded = float.TryParse(arrX[^1].Trim(), style, culturInfo, out X)
                             && float.TryParse(arrY[^1].Trim(), style, culturInfo, out Y)
                             && float.TryParse(arrZ[^1].Trim(), style, culturInfo, out Z)
                             && float.TryParse(arrW[^1].Trim(), style, culturInfo, out W);

        if (!sizeSucceeded) {
          Debug.LogError("[SerializableVector] Error while trying to create quaternion from string :: " + stringQuaternion);
          X = 0.0f;
          Y = 0.0f;
          Z = 0.0f;
          W = 0.0f;
          return;
        }
      }

      public Quaternion ToQuaternion() {
        return new Quaternion(X, Y, Z, W);
      }

      public static SerializableQuaternion Identity() {
        return new SerializableQuaternion(Quaternion.identity);
      }

      public static SerializableQuaternion Read(byte[] data, int offset, out int out_offset) {
        Func<float> ReadFloat = () => Message.ReadFloat(data, offset, out offset);

        // Binary order is X, Y, Z, W, which matches Write.
        var readQuaternion = new SerializableQuaternion {
          X = ReadFloat(),
          Y = ReadFloat(),
          Z = ReadFloat(),
          W = ReadFloat()
        };
        out_offset = offset;
        return readQuaternion;
      }

      public static int Write(SerializableQuaternion quat, byte[] data, int offset) {
        Func<float, int> WriteFloat = (value) => offset += Message.WriteFloat(value, data, offset);

        WriteFloat(quat.X);
        WriteFloat(quat.Y);
        WriteFloat(quat.Z);
        WriteFloat(quat.W);
        // Returns the constant 16, the byte count the caller adds to its offset.
        return SIZE_OF;
      }
    

      public static object Deserialize(byte[] data) {
        var i = 0;
        return Read(data, 0, out i);
      }

      public static byte[] Serialize(object serializableTr) {
        var tr = (SerializableQuaternion)serializableTr;
        var data = new byte[SIZE_OF];
        Write(tr, data, 0);
        return data;
      }

      public override bool Equals(object obj) {
        if (obj is SerializableQuaternion quaternion) {
          return quaternion.X.Equals(X) && quaternion.Y.Equals(Y) && quaternion.Z.Equals(Z) && quaternion.W.Equals(W);
        }

        return false;
      }

      public bool Equals(SerializableQuaternion other) {
        // Compares the same four components as the object overload, only in a different order.
        return W.Equals(other.W) && X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
      }

      public override int GetHashCode() {
        return HashCode.Combine(W, X, Y, Z);
      }

      public override string ToString() {
        return ToString("F");
      }

      public string ToString(string format) {
        // Writes W last, which matches the order the string constructor parses.
        return $"X = {X.ToString(format, CultureInfo.InvariantCulture)}; Y = {Y.ToString(format, CultureInfo.InvariantCulture)}; Z = {Z.ToString(format, CultureInfo.InvariantCulture)}; W = {W.ToString(format, CultureInfo.InvariantCulture)}";
      }
    }

    [Serializable]
    public struct SerializableColor {
      public float R;
      public float G;
      public float B;
      public float A;

      /// <summary>
      /// Size in bytes of four components, allocated by Serialize.
      /// </summary>
      public static readonly int SIZE_OF = 16;

      public SerializableColor(Color unityColor) {
        R = unityColor.r;
        G = unityColor.g;
        B = unityColor.b;
        A = unityColor.a;
      }

      /// <summary>
      /// Parses the same "label = value" layout with four parts in R, G, B, A order. The labels are
      /// not checked, so text produced by the quaternion's ToString would also parse.
      /// </summary>
      public SerializableColor(string stringColor) : this() {
        var arraySplit = stringColor.Split(';');

        // Any parse failure leaves all four channels at 0, which is transparent black.
        if (arraySplit.Length != 4) {
          Debug.LogError("[SerializableColor] Error while trying to create color from string :: " + stringColor);
          R = 0.0f;
          G = 0.0f;
          B = 0.0f;
          A = 0.0f;
          return;
        }

        var   tX     = arraySplit[0];
        var   tY     = arraySplit[1];
        var   tZ     = arraySplit[2];
        var   tW     = arraySplit[3];
        var   arrX   = tX.Split('=');
        var   arrY   = tY.Split('=');
        var   arrZ   = tZ.Split('=');
        var   arrW   = tW.Split('=');
        
        if (arrX.Length != 2 || arrY.Length != 2 || arrZ.Length != 2 || arrW.Length != 2) {
          Debug.LogError("[SerializableColor] Error while trying to create color from string :: " + stringColor);
          R = 0.0f;
          G = 0.0f;
          B = 0.0f;
          A = 0.0f;
          return;
        }

        const NumberStyles style      = NumberStyles.Float | NumberStyles.AllowLeadingSign;
        var                culturInfo = CultureInfo.InvariantCulture;

        bool sizeSucceeded = float.TryParse(arrX[^1].Trim(), style, culturInfo, out R)
                             && float.TryParse(arrY[^1].Trim(), style, culturInfo, out G)
                             && float.TryParse(arrZ[^1].Trim(), style, culturInfo, out B)
                             && float.TryParse(arrW[^1].Trim(), style, culturInfo, out A);

        if (!sizeSucceeded) {
          Debug.LogError("[SerializableColor] Error while trying to create color from string :: " + stringColor);
          R = 0.0f;
          G = 0.0f;
          B = 0.0f;
          A = 0.0f;
          return;
        }
      }

      /// <summary>
      /// Only a typed Equals exists here. object.Equals and GetHashCode are not overridden, so
      /// comparisons through object use the default ValueType behaviour.
      /// </summary>
      public bool Equals(SerializableColor other) {
        return R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);
      }

      public Color ToUnityColor() {
        return new Color(R, G, B, A);
      }

      public static object Deserialize(byte[] data) {
        var i = 0;
        return Read(data, 0, out i);
      }

      public static byte[] Serialize(object serializableTr) {
        var tr = (SerializableColor)serializableTr;
        var data = new byte[SIZE_OF];
        Write(tr, data, 0);
        return data;
      }

      public static SerializableColor Read(byte[] data, int offset, out int out_offset) {
        // Reads channels in R, G, B, A order, which matches Write.
        Func<float> ReadFloat = () => Message.ReadFloat(data, offset, out offset);

        var readColor = new SerializableColor {
          R = ReadFloat(),
          G = ReadFloat(),
          B = ReadFloat(),
          A = ReadFloat()
        };
        out_offset = offset;
        return readColor;
      }

      public static int Write(SerializableColor color, byte[] data, int offset) {
        Func<float, int> WriteFloat = (value) => offset += Message.WriteFloat(value, data, offset);

        WriteFloat(color.R);
        WriteFloat(color.G);
        WriteFloat(color.B);
        WriteFloat(color.A);
        return SIZE_OF;
      }

      public override string ToString() {
        return ToString("F");
      }

      /// <summary>
      /// Writes channels in the same R, G, B, A order that the string constructor expects.
      /// </summary>
      public string ToString(string format) {
        return $"R = {R.ToString(format, CultureInfo.InvariantCulture)}; G = {G.ToString(format, CultureInfo.InvariantCulture)}; B = {B.ToString(format, CultureInfo.InvariantCulture)}; A = {A.ToString(format, CultureInfo.InvariantCulture)}";
      }
    }

    /// <summary>
    /// Wraps an int array in a struct. ToIntArray returns a copy of the struct, but that copy
    /// shares the same array reference.
    /// </summary>
    public struct CustomIntArray {
      public int[] Array;

      public CustomIntArray ToIntArray() {
        return this;
      }
    }
  }
}
