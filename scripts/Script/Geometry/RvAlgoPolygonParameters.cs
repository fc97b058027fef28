/*
 * Flattens a 3D polygon into a 2D local frame and triangulates it. The constructor hands the
 * polygon to RvAlgoPolygon2D.getInnerFields, which filters vertices with GetValidVertexIndices,
 * and keeps the frame, bounding box, section offsets, packed array and scaled polygon it returns.
 * Each accessor checks isValid, then forwards those stored values to the matching RvAlgoPolygon2D
 * reader, and otherwise returns 0, false or null. triangulate reads the stored 2D vertices, fans
 * them when isConvex holds or else calls the general triangulator, and maps the result back to the
 * caller's vertex indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using System.Numerics;
using Sirenix.Utilities;

namespace Script.Geometry
{
    public class RvAlgoPolygonParameters
    {
        /// <summary>
        /// Default for bWithAWT in the two-argument constructor; being static and mutable, a change
        /// affects every instance built that way afterwards.
        /// </summary>
        public static bool SETTING_USE_AWT = true;

        private bool bCompress;

        private RvCartesianSystem cartesianPerfect;
        private RvBox boundingBox;

        /// <summary>
        /// Replaced in the constructor by the five-entry array from getInnerFields: offsets of
        /// vertices (-1 when the scaled polygon holds them), edges, lengths, box, and source
        /// indices (-1 when no vertex was dropped or moved).
        /// </summary>
        private int[] startIndices = new int[4];
        /// <summary>
        /// When non-null, getVertexU and getVertexV read from it instead of innerFields; its
        /// coordinates were multiplied by 10000 and cast to int, so they come back truncated to
        /// steps of 1/10000.
        /// </summary>
        private Polygon polygonPerfectInCartesian;

        /// <summary>
        /// float[] when uncompressed, byte[] when compressed; starts with the vertex count,
        /// followed by the sections that startIndices locate.
        /// </summary>
        private object innerFields;

        public RvAlgoPolygonParameters(List<Vector3> polygon, bool compress): this(polygon, compress, SETTING_USE_AWT)
        {
            
        }
        
        /// <summary>
        /// Cette méthode retire les doubles points du polygon
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="compress"></param>
        public RvAlgoPolygonParameters(List<Vector3> polygon, bool compress, bool bWithAWT)
        {
            // Each early return leaves later fields unset, so isValid stays false and every
            // accessor returns its default.
            if (polygon.IsNullOrEmpty())
                return;
            
            bCompress = compress;
            var prefield = RvAlgoPolygon2D.getInnerFields(polygon, bCompress, bWithAWT);
            // getInnerFields returns null when fewer than three valid vertices remain; the
            // null-conditional index then yields null and construction stops.
            cartesianPerfect = (RvCartesianSystem)prefield?[RvAlgoPolygon2D.key_cartesian];
            if (cartesianPerfect == null)
                return;
            
            boundingBox = (RvBox)prefield[RvAlgoPolygon2D.key_bb];
            if(!boundingBox.isValid())
                return;

            startIndices = (int[])prefield[RvAlgoPolygon2D.key_startIndices];
            if (bCompress)
            {
                innerFields = (byte[])prefield[RvAlgoPolygon2D.key_bytes];
            }
            else
            {
                innerFields = (float[])prefield[RvAlgoPolygon2D.key_innerFields];
            }

            polygonPerfectInCartesian = (Polygon)prefield[RvAlgoPolygon2D.key_polygonAWT];
        }
        

        


        /// <summary>
        /// Converts list of Vector3 of a polygon into an array of double of the form x_0,y_0,z_0,x_1,...,x_{n},x_{n},z_{n_};
        /// </summary>
        /// <param name="vertices">Polygone to convert</param>
        /// <returns></returns>
        public static double[] getCoordinates(List<Vector3> vertices)
        {
            int size = vertices.Count;
            double[] coords = new double[3 * size];
            for (int i = 0; i < size; i++)
            {
                setPoint(coords, i, getPointParser(vertices[i]));
            }
            return coords;
        }
        
        /// <summary>
        /// Convert UnityVector3 to double[]
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static double[] getPointParser(Vector3 point)
        {
            return new double[] { point.x, point.y, point.z };
        }
        
        
        
        /// <summary>
        /// Met les coordonnées de P dans le point d'index i de la liste des sommets
        /// </summary>
        /// <param name="i"></param>
        /// <param name="P"></param>
        /// <param name="coords"></param>
        public static void setPoint(double[] coords, int i, double[] P)
        {
            coords[3 * i] = P[0];
            coords[3 * i + 1] = P[1];
            coords[3 * i + 2] = P[2];
        }

        /// <summary>
        /// Returns, in order, the caller's indices of the vertices that shape the polygon, or null
        /// for fewer than three points or when no vertex yields a frame. It drops points equal
        /// within epsilon to their predecessor, builds a 2D frame, then removes collinear vertices.
        /// </summary>
        public static List<int> GetValidVertexIndices(double[] coords)
        {
            int size = coords?.Length / 3 ?? 0;
            if (size < 3)
                return null;


            double[] P0 = new double[3];
            double[] P1 = new double[3];
            double[] Q = new double[3];

            List<int> indices = new List<int>();
            //Suppression du double dernier sommets.
            indices.Add(0);
            // P1 carries the previous point and Q the current one. For A,B,C,A, indices 1, 2 and 3
            // each differ from their predecessor and are added; at i == size Q wraps to point 0,
            // which equals the last point, so 3 is removed, giving [0,1,2].
            getPoint(coords, 0, P1);
            for (int i = 1; i <= size; i++)
            {
                getPoint(coords, i % size, Q);
                if (i == size)
                {
                    if (RvUtilGeom.EpsilonEquals(P1, Q))
                    {
                        indices.RemoveAt(indices.Count-1);
                    }
                }
                else if (!RvUtilGeom.EpsilonEquals(P1, Q))
                {
                    indices.Add(i);
                }

                setPoint(P1, 0, Q);
            }

            int s = indices.Count;
            // The first vertex whose incoming and outgoing directions and their cross product are
            // all non-null supplies the frame, with its origin at that vertex and W as vertical
            // axis; vertices where a helper returns null are skipped.
            RvCartesianSystem cartesian = null;

            //Génèration du repère, on prend P0 comme origine
            for (int i = 0; i < s; i++)
            {
                int currentIndex = indices[i];
                int leftIndex = indices[(i - 1 + s) % s];
                int rightIndex = indices[(i + 1) % s];

                getPoint(coords, currentIndex, P0);
                getPoint(coords, leftIndex, P1);
                getPoint(coords, rightIndex, Q);

                Vector3? U = RvUtilGeom.VecteurUnitaire(P1, P0);
                if (U == null)
                    continue;

                Vector3? V = RvUtilGeom.VecteurUnitaire(P0, Q);
                if (V == null)
                    continue;

                Vector3? W = RvUtilGeom.ProduitVectoriel(U, V);
                if (W == null)
                    continue;
                
                cartesian = new RvCartesianSystem();
                cartesian.setOrigin(P0);
                cartesian.setVerticalAxis(W.Value, false);
                break;
            }

            if (cartesian == null)
                return null;
            
            // Indexed by original vertex number, not by position in indices, so indices can
            // address it directly; entries of dropped vertices are filled but unused.
            double[] newCoords = new double[2 * size];
            for (int i = 0; i < size; i++)
            {
                newCoords[2 * i] = cartesian.getLocalX(coords[3 * i], coords[3 * i + 1], coords[3 * i + 2]);
                newCoords[2 * i + 1] = cartesian.getLocalY(coords[3 * i], coords[3 * i + 1], coords[3 * i + 2]);
            }
            s = indices.Count;
            bool ok = false;
            // Each pass flags every vertex whose incoming and outgoing 2D edges have a determinant
            // below EPSILON, removes all flagged ones at once, and repeats, since a removal can
            // create a new collinear triple. For (0,0),(1,0),(2,0),(2,2),(0,2), at (1,0) dx1=1,
            // dy1=0, dx2=1, dy2=0 gives 0, so it goes.
            while (!ok)
            {
                bool[] validities = new bool[s];
                for (int i = 0; i < s; i++)
                {
                    validities[i] = true;
                }

                bool bcolinearity = false;

                // on détruit les points inutiles :
                for (int i = 0; i < s; i++)
                {
                    int currentIndex = indices[i];
                    int leftIndex = indices[(i - 1 + s) % s];
                    int rightIndex = indices[(i + 1) % s];
                    getPoint2D(newCoords, currentIndex, P0);
                    getPoint2D(newCoords, leftIndex, P1);
                    getPoint2D(newCoords, rightIndex, Q);

                    //le determinant de PA et AQ est null.
                    double dx1 = P0[0] - P1[0];
                    double dy1 = P0[1] - P1[1];
                    double dx2 = Q[0] - P0[0];
                    double dy2 = Q[1] - P0[1];
                    if (Math.Abs(dx1 * dy2 - dy1 * dx2) < RvUtilGeom.EPSILON)
                    {
                        validities[i] = false;
                        bcolinearity = true;
                    }
                }

                List<int> result = new List<int>();
                for (int i = 0; i < s; i++)
                {
                    if (validities[i])
                    {
                        result.Add(indices[i]);
                    }
                }

                indices = result;
                s = indices.Count;

                // One pass can remove several vertices, so the count can fall below three;
                // getInnerFields rejects that case.
                if (!bcolinearity || indices.Count <= 3)
                {
                    ok = true; 
                    break;
                }
            }

            return indices;
        }
        
        
        /// <summary>
        /// Reads vertex i of a flat x,y,z array into P, which needs at least three slots;
        /// getPoint2D does the same for u,v pairs.
        /// </summary>
        public static void getPoint(double[] coords, int i, double[] P)
        {
            P[0] = coords[3 * i];
            P[1] = coords[3 * i + 1];
            P[2] = coords[3 * i + 2];
        }
        private static void getPoint2D(double[] coords, int i, double[] P)
        {
            P[0] = coords[2 * i];
            P[1] = coords[2 * i + 1];
        }
        /// <summary>
        /// This method takes care of a polygon and returns the triangles which make it up.
        /// </summary>
        /// <returns></returns>
        public List<int> triangulate()
        {
            // Result lists three caller vertex indices per triangle, or null when construction
            // failed, fewer than three vertices are stored, or the general triangulator returns
            // nothing.
            if (!isValid())
                return null;
                
            
                
            int size = nbVertices();
                
            if (size < 3)
                return null;

            
            //Conversion of [size] vertices into Vector2
            List<System.Numerics.Vector2> point_set = new List<System.Numerics.Vector2>();
            for (int i = 0; i < size; i++)
            {
                point_set.Add(new System.Numerics.Vector2(getVertexU(i), getVertexV(i)));
            }

            // cas d'un polygone convexe
            List<int> indexList = getSourceVertexIndices();
            // indexList maps stored vertex order back to the caller's list: identity when nothing
            // was dropped, otherwise the saved valid indices.
            if (indexList == null)
                return null;

            if (isConvex())
            {
                // A fan from stored vertex 0 gives size - 2 triangles; with indexList [0,2,3,4]
                // they are (0,2,3) and (0,3,4).
                List<int> liste_triangles = new List<int>();
                for (int i = 0; i < size - 2; i++)
                {
                    liste_triangles.Add(indexList[0]);
                    liste_triangles.Add(indexList[i + 1]);
                    liste_triangles.Add(indexList[i + 2]);
                }

                return liste_triangles;
            }

            // cas général

            double[] points2DCoordsArray = new double[2 * size];
            for (int i = 0; i < size; i++)
            {
                points2DCoordsArray[2*i] = point_set[i].X;
                points2DCoordsArray[2*i+1] = point_set[i].Y;
            }

            // Triangulates the packed u,v coordinates with no holes; its indices refer to stored
            // positions and are translated through indexList below.
            var triangleIndices =  RvAlgoPolygonTriangulation.triangulatePolygonWithTriangleHoles(points2DCoordsArray, null, 2);
            if (triangleIndices.IsNullOrEmpty())
                return null;

            List<int> indices = new List<int>();
            for (int i = 0; i < triangleIndices.Count; i++)
            {
                var currentIndex = triangleIndices[i];
                indices.Add(indexList[currentIndex]);
            }

            return indices;
        }

        public bool isValid()
        {
            // Every accessor needs all four; each constructor early return leaves at least one of
            // them null.
            return boundingBox!=null && boundingBox.isValid() && cartesianPerfect != null && innerFields != null;
        }
        public int nbVertices()
        {
            if (!isValid())
                return 0;

            return RvAlgoPolygon2D.nbVertices(innerFields, bCompress);
        }
        
        public float getLength(int i)
        {

            if (!isValid())
                return 0.0f;

            return RvAlgoPolygon2D.getLength(i, innerFields, startIndices, bCompress);
        }
        public float getVertexU(int i){
            
            if (!isValid())
                return 0.0f;

            return RvAlgoPolygon2D.getVertexU(i, innerFields, startIndices, bCompress, polygonPerfectInCartesian);
        }
        
        public float getVertexV(int i){
            
            if (!isValid())
                return 0.0f;

            return RvAlgoPolygon2D.getVertexV(i, innerFields, startIndices, bCompress, polygonPerfectInCartesian);
        }

        public List<int> getSourceVertexIndices()
        {
            if (!isValid())
                return null;
            
            return RvAlgoPolygon2D.getSourceVertexIndices(innerFields, startIndices, bCompress);

        }
        
        public bool isConvex()
        {
            return isConvex_Generic();
        }
           
        /// <summary>
        /// Three vertices count as convex outright. Otherwise the sign of the z value
        /// ProduitVectoriel returns for each pair of consecutive stored edge directions, wrapping
        /// around, must never change, and zero values from collinear or zero-length edges are
        /// ignored. For edges (1,0),(0,1),(-1,0),(0,-1) every turn is to the same side, so no sign
        /// flips. False when all edges have zero length.
        /// </summary>
        private bool isConvex_Generic()
        {
            if (!isValid())
                return false;

            int size = nbVertices();
            if (size < 3)
                return false;
            
            if (size == 3) // triangle => convexe
            {
                return true;
            }
            
            int index0 = -1;
            for (int i = 0; i < size; i++)
            {
                if (getLength(i) > 0)
                {
                    index0 = i;
                    break;
                }
            }
            
            
            if (index0 == -1)
                return false;

            int sens = 0;
            float ui = getEdgeU(0);
            float vi = getEdgeV(0);
            for (int i = 0; i < size; i++)
            {
                float uj = this.getEdgeU((i + 1) % size);
                float vj = this.getEdgeV((i + 1) % size);
                double prod_vect = RvUtilGeom.ProduitVectoriel(ui, vi, 0, uj, vj, 0).z;

                if (prod_vect != 0)
                {
                    if (sens == 0)
                    {
                        // The first non-zero value fixes the expected orientation; a later value
                        // of opposite sign marks a reflex vertex.
                        sens = prod_vect > 0 ? 1 : -1;
                    }
                    else
                    {
                        if (prod_vect * sens < 0)
                            return false;
                    }
                }

                ui = uj;
                vi = vj;
            }

            return true;
        }

     

        /// <summary>
        /// Unit direction of edge i from vertex i to i+1, wrapping; (0,0) for a zero-length edge
        /// because normalisation is skipped there.
        /// </summary>
        public float getEdgeU(int i)
        {
            
            if (!isValid())
                return 0.0f;

            return RvAlgoPolygon2D.getEdgeU(i, innerFields, startIndices, bCompress);
            
        }

        public float getEdgeV(int i)
        {
            if (!isValid())
                return 0.0f;

            return RvAlgoPolygon2D.getEdgeV(i, innerFields, startIndices, bCompress);
        }


        

            
        



    }
}
