using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Classe fournissant des méthodes utilitaires pour la géométrie
/// </summary>
public class RvUtilGeom
{
    /// <summary>
    /// Indices for the x, y and z components, as used by Vector3 indexing.
    /// </summary>
    public const int indexAxisX = 0;
    public const int indexAxisY = 1;
    public const int indexAxisZ = 2;

    /// <summary>
    /// Methode permettant de calculer la distance au carré entre 2 vertices
    /// </summary>
    /// <param name="v1"> Vertice 1 </param>
    /// <param name="v2"> Vertice 2 </param>
    /// <returns> Distance Au carré entre v1 & v2 </returns>
    public static float SquareDistance(Vector3 v1, Vector3 v2)
    {
        return (v1 - v2).sqrMagnitude;
    }

    /// <summary>
    /// Calcul la distance au carré entre P1 et P2
    /// </summary>
    /// <param name="P1"> point P1</param>
    /// <param name="P2"> point 2 </param>
    /// <returns> Distance au carré en double </returns>
    public static double DistanceCarree(Vector3 P1, Vector3 P2)
    {
        // The float components widen to double, so the squared sum is computed in double
        // precision.
        return DistanceCarree(P1.x, P1.y, P1.z, P2.x, P2.y, P2.z);
    }

    /// <summary>
    /// Calcul la distance au carré entre 2 points
    /// </summary>
    /// <param name="x1"> x du point P1</param>
    /// <param name="y1"> y du point P1 </param>
    /// <param name="z1"> z du point P1 </param>
    /// <param name="x2"> x du point P2 </param>
    /// <param name="y2"> y du point P2 </param>
    /// <param name="z2"> z du point P2 </param>
    /// <returns> la distance au carré en Double </returns>
    public static double DistanceCarree(double x1, double y1, double z1, double x2, double y2, double z2)
    {
        return (
                    (x2 - x1) * (x2 - x1)
                    +
                    (y2 - y1) * (y2 - y1)
                    +
                    (z2 - z1) * (z2 - z1)
                );
    }

    /// <summary>
    /// Methode pour calculer la distance entre 2 points 
    /// </summary>
    /// <param name="x1"> x du point P1</param>
    /// <param name="y1"> y du point P1 </param>
    /// <param name="z1"> z du point P1 </param>
    /// <param name="x2"> x du point P2 </param>
    /// <param name="y2"> y du point P2 </param>
    /// <param name="z2"> z du point P2 </param>
    /// <returns> la distance en double </returns>
    public static double Distance(double x1, double y1, double z1, double x2, double y2, double z2)
    {
        // Returns the plain distance; when only comparing distances, DistanceCarree avoids the
        // square root.
        return Math.Sqrt(DistanceCarree(x1, y1, z1, x2, y2, z2));
    }

    public static Vector3 VecteurUnitaire(Vector3 P1, Vector3 P2)
    {
        Vector3 vecteur = new Vector3(
                                        P2.x - P1.x,
                                        P2.y - P1.y,
                                        P2.z - P1.z
                                     );
        // If P1 equals P2 the difference is zero, and Normalize leaves it as the zero vector
        // rather than a unit vector.
        vecteur.Normalize();
        return vecteur;
    }
    /// <summary> The unit vector from P1 to P2 (x, y, z arrays), or null when the points coincide. </summary>
    public static Vector3? VecteurUnitaire(double[] P1, double[] P2)
    {
        double dx = P2[0] - P1[0], dy = P2[1] - P1[1], dz = P2[2] - P1[2];
        double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        if (length < EPSILON) return null;
        return new Vector3((float)(dx / length), (float)(dy / length), (float)(dz / length));
    }

    #region Outils DATA ASAC

    /// <summary>
    /// Methode qui convertit des coordonnées en mm provenant du viseur en coordonnées dans le système de Unity
    /// </summary>
    /// <param name="xReal"> x du viseur en mm</param>
    /// <param name="yReal"> y du viseur en mm</param>
    /// <param name="zReal"> z du viseur en mm</param>
    /// <param name="xOriginMotor"> origine x du viseur ( En Unity project ) </param>
    /// <param name="yOriginMotor"> origine y du viseur ( En unity project ) </param>
    /// <param name="zOriginMotor"> origine z du viseur ( En Unity project ) </param>
    /// <returns> Un vector3 en Unity des coordonnées transformées</returns>
    public static Vector3 MySurveyCoordinates2UnityCoordinates(
                                                                  double xReal,
                                                                  double yReal,
                                                                  double zReal,
                                                                  double xOriginMotor, // --> en mm dans le Viewer
                                                                  double yOriginMotor, // --> en mm dans le Viewer
                                                                  double zOriginMotor  // --> en mm dans le Viewer
                                                               )
    {
        // Only x is negated, which flips handedness between the survey frame and Unity. The origin
        // is then subtracted in that flipped frame, e.g. xReal=100 with xOriginMotor=-40 gives
        // -60.
        double x = -xReal;
        double y = yReal;
        double z = zReal;

        double new_x = x - xOriginMotor;
        double new_y = y - yOriginMotor;
        double new_z = z - zOriginMotor;

        // No scaling is applied, so one Unity unit equals one millimetre, and the cast to float
        // loses precision on large coordinates.
        return new Vector3((float)new_x, (float)new_y, (float)new_z);
    }
    #endregion

    internal static readonly double SQRT3 = Math.Sqrt(3d);

    public static readonly float geometryEpsilon = 0.001f;

    /// <summary> Tolerance of the polygon tests, the same as geometryEpsilon. </summary>
    public static readonly double EPSILON = geometryEpsilon;

    /// <summary> True when the two points are within EPSILON of each other on every axis. </summary>
    public static bool EpsilonEquals(double[] P, double[] Q)
    {
        for (int i = 0; i < P.Length; i++)
            if (Math.Abs(P[i] - Q[i]) >= EPSILON) return false;
        return true;
    }

    /// <summary>
    /// Methode pour decaler tous les vertices
    /// </summary>
    /// <param name="centerOfBoudingBox"> le centre de la boundingBox de l'obect </param>
    /// <param name="vertices"> Une liste de positions des vertices de l'object </param>
    /// <returns> une liste de position de vertices déplacée  </returns>
    public static List<Vector3> TranslateVertices(Vector3 centerOfBoudingBox, List<Vector3> vertices, float scale = 1.0f)
    {
        // Returns a new list and leaves the input list unchanged.
        List<Vector3> newVertices = new List<Vector3>();
        foreach (Vector3 vertex in vertices)
        {
            // Every vertex is shifted by the same offset, scale times the centre; the multiply by
            // 1.0f changes nothing.
            newVertices.Add(
                                vertex +
                                scale * (centerOfBoudingBox * 1.0f)
                           ); // translate les vertices avec le nouveau centre de la boundingBox pour bien couvrir la fleche
        }
        return newVertices;
    }

    /// <summary>
    /// Methode qui renvoie un vector3 : la somme de P1 et (scal * V)
    /// </summary>
    /// <param name="P1"> Point Origine</param>
    /// <param name="scal"> Scalaire</param>
    /// <param name="V"> Vecteur ctp </param>
    /// <returns> Un Vecteur PCt de P1 : le point Origine et V le vecteur Director </returns>
    public static Vector3 Add(Vector3 P1, Vector3 V, float scal)
    {
        // Computes P1 + scal*V, e.g. P1=(1,0,0), V=(0,2,0) and scal=0.5 give (1,1,0).
        return new Vector3(
                                P1.x + scal * V.x,
                                P1.y + scal * V.y,
                                P1.z + scal * V.z
                          );
    }

    /// <summary>
    /// Methode permettant de calculer le produit vectoriel entre u et v
    /// </summary>
    /// <param name="u1"> x du vector u</param>
    /// <param name="u2"> y du vector u</param>
    /// <param name="u3"> z du vector u</param>
    /// <param name="v1"> x du vector v</param>
    /// <param name="v2"> y du vector v</param>
    /// <param name="v3"> z du vector v</param>
    /// <returns> un vector3 :  le produit vectoriel entre u et v</returns>
    public static Vector3 ProduitVectoriel(
                                                double u1, double u2, double u3,
                                                double v1, double v2, double v3
                                          )
    {
        // Computed in double and cast to float only at the end. Example: u=(1,0,0) and v=(0,1,0)
        // give (0,0,1).
        return new Vector3(
                            (float)(u2 * v3 - u3 * v2),
                            (float)(u3 * v1 - u1 * v3),
                            (float)(u1 * v2 - u2 * v1)
                           );
    }

    /// <summary> U x V, or null when a vector is missing or they are parallel (no plane). </summary>
    public static Vector3? ProduitVectoriel(Vector3? U, Vector3? V)
    {
        if (U == null || V == null) return null;
        Vector3 W = ProduitVectoriel(U.Value.x, U.Value.y, U.Value.z, V.Value.x, V.Value.y, V.Value.z);
        return W.magnitude < EPSILON ? null : W;
    }

    public static Vector3 Centre(Vector3 P1, Vector3 P2)
    {
        // Midpoint of P1 and P2, e.g. (0,0,0) and (2,4,6) give (1,2,3).
        return new Vector3(
                                0.5f * (P1.x + P2.x),
                                0.5f * (P1.y + P2.y),
                                0.5f * (P1.z + P2.z)
                          );
    }
}
