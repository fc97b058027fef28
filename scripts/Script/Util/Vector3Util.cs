/*
 * Converts, formats and parses vectors and numbers with culture-invariant rules. WriteVector3 and
 * ParseVector3 share the comma default separator, and the invariant culture writes decimals with a
 * dot, so a written vector parses back to the same components. Empty input or a wrong component
 * count is logged and yields zero, while malformed numbers still throw from the underlying Parse
 * calls.
 */
using System.Globalization;
using UnityEngine;

namespace Script.Util
{
    public class Vector3Util
    {
        /// <summary>
        /// Swaps y and z, e.g. (1, 2, 3) becomes (1, 3, 2); applying it twice restores the input.
        /// </summary>
        public static Vector3 ConvertUnityToWorldCoordinates(Vector3 point) {
            return new Vector3 {
                x = point.x,
                y = point.z,
                z = point.y
            };
        }

        public static string WriteVector3(Vector3 v, string sep = ",") {
            return $"{v.x.ToString(CultureInfo.InvariantCulture)}{sep}{v.y.ToString(CultureInfo.InvariantCulture)}{sep}{v.z.ToString(CultureInfo.InvariantCulture)}";
        }

        public static Vector3 ParseVector3(string str, string separator = ",") {
            var value = Vector3.zero;

            if (string.IsNullOrEmpty(str)) {
                Debug.Log("Input is null or empty");
                return (Vector3.zero);
            }

            // Each character of separator splits on its own, so ";," splits on either character.
            var tmpValues = str.Split(separator.ToCharArray());

            // Two values give z = 0, e.g. "1,2" becomes (1, 2, 0); an empty component such as in
            // "1,,3" becomes 0 through SafeParse.
            if ((tmpValues.Length != 2) && (tmpValues.Length != 3)) {
                Debug.Log($"Input is {tmpValues.Length} values. Expecting 2 or 3 for a vector3");
                return (Vector3.zero);
            }

            value.x = SafeParse<float>(tmpValues[0], 0);
            value.y = SafeParse<float>(tmpValues[1], 0);

            if (tmpValues.Length == 3)
                value.z = SafeParse<float>(tmpValues[2], 0);
            else
                value.z = 0;

            return (value);
        }

        public static T SafeParse<T>(string str, T defaultValue) {
            if (string.IsNullOrEmpty(str)) return defaultValue;

            // The runtime type of defaultValue picks the parser, so any type not listed returns
            // defaultValue without parsing.
            switch (defaultValue) {
                case ushort _:
                    return (T) (object) ushort.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case uint _:
                    return (T) (object) uint.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case ulong _:
                    return (T) (object) ulong.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case short _:
                    return (T) (object) short.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case int _:
                    return (T) (object) int.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case long _:
                    return (T) (object) long.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case float _:
                    // Commas become dots first, so "1,5" reads as 1.5; the integer cases get no
                    // such replacement.
                    return (T) (object) float.Parse(str.Replace(',', '.'), NumberStyles.Float,
                        CultureInfo.InvariantCulture);
                case double _:
                    return (T) (object) double.Parse(str.Replace(',', '.'), NumberStyles.Float,
                        CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike the generic overload, this uses NumberStyles.Any with no comma replacement, so a
        /// comma counts as the invariant thousands separator and "1,5" parses as 15; empty input
        /// and unsupported types return null.
        /// </summary>
        public static object SafeParse(string str, System.Type type) {
            if (string.IsNullOrEmpty(str)) return null;

            if (type == typeof(int)) {
                return int.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);
            } else if (type == typeof(float)) {
                return float.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);
            } else if (type == typeof(long)) {
                return long.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);
            } else if (type == typeof(double)) {
                return double.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);
            } else {
                Debug.Log("wrong type, should be int,float,double or long");
                return (null);
            }
        }
    }
}
