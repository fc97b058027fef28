using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Sirenix.Utilities;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Script.Geometry
{
    /// <summary>
    /// Builds a flattened 2D representation of a 3D polygon in its own plane. The float[] layout is
    /// [count, vertices u,v…, edges u,v…, lengths…, bbox 4, optional source indices], and
    /// startIndices records where each section begins.
    /// </summary>
    public class RvAlgoPolygon2D
    {
        #region Constantes polygone
        
        /// <summary>
        /// The integer polygon stores u,v multiplied by this factor, so only about four decimals of
        /// precision survive. Very large local coordinates can overflow int.
        /// </summary>
        private const float scaleFactor2D = 10000.0f;
    
        public const string key_cartesian = "cartesian";
        public const string key_bb = "bb";
        public const string key_startIndices = "startIndices";
        public const string key_bytes = "bytes";
        
        public const string key_innerFields = "innerFields";
        public const string key_polygonAWT = "polygonAWT";
        #endregion
        
        #region Constantes de parties
        private const short sectionVertex = 0;
        public const short sectionEdge = 1;
        public const short sectionLength = 2;
        public const short sectionBB = 3;
        public const short sectionValidVertices = 4;
        #endregion

        
        // Polygone non compressé
        /// <summary>
        /// Décompose le polygone en différentes parties. Si un polygone 2D correspondant est nécessaire, alors le polygone est aussi 'ajouté'.
        ///Les parties de la dictionnaire de retour sont :
        ///  * vertices : Liste des sommets du polygone 'P' sous la forme [xp_0,yp_0,xp_1,yp_1,...,xp_n,yp_n]
        ///  * edges : Liste des arêtes du polygone 'P' sous la forme [xe_0,ye_0,xe_1,ye_1,...,xe_n,ye_n]
        /// avec "xi = x(s(i+1)) - x(s(i)) ; yi = y(s(i+1)) - y(s(i))", et "n" le nombre de sommets. Exception 'xn = x(s(n)) - x(s(0)) ; yn = y(s(n)) - y(s(0))'
        ///  * lengths : Liste des longueur des arêtes du polygone 'P' sous la forme [L_0,L_1,...,L_n]
        ///  * bb : Boite englobante (RvBox)
        ///Attributes des composants de 'innerFields' :
        ///S'il n'y a pas de section vertex, c'est que le polygone est confondu avec un point donc L = nbVertices(innerFields)
        ///La section vertex est de la forme [nb rvVertex 0,index source de rvVertex 0,...,nb rvvertex n,index source de rvVertex n]
        ///Les autres sections sont de la forme [u_0,v_0,u_1,v_1,...,u_n,v_n]
        ///la section bb baseBoundingBox :[umin,vmin,umax,vmax]
        ///L'index est le décompte total à partir du numéro d'octet de la section (startIndices[index] vs byte[j])
        ///On fera attention si on utilise un polygone avec des sommets deux à deux confondus.
        ///</summary> 
        public static Dictionary<String, object> getInnerFields([NotNull] List<Vector3> polygon,bool bCompress,bool bWithAWT)
        {
            double[] coordsPolygon = RvAlgoPolygonParameters.getCoordinates(polygon);
            if (coordsPolygon == null)
                return null;

            // Indices refer to the input list after duplicate and collinear points are removed.
            // Their order is kept.
            List<int> validVertexIndices = RvAlgoPolygonParameters.GetValidVertexIndices(coordsPolygon);
            int size = validVertexIndices?.Count ?? 0;
            if (size < 3)
                return null;
        
            double[] coords = new double[3 * size];
            bool useSourceVertices = false;
        
            for (int i = 0; i < size; i++)
            {
                int sourceVertexIndex = validVertexIndices[i];

                // Any gap in the kept indices means local vertex i is not source vertex i, so the
                // mapping must be stored.
                if (sourceVertexIndex != i)
                {
                    useSourceVertices = true;
                }
            
                coords[3 * i] = coordsPolygon[3 * sourceVertexIndex];
                coords[3 * i + 1] = coordsPolygon[3 * sourceVertexIndex + 1];
                coords[3 * i + 2] = coordsPolygon[3 * sourceVertexIndex + 2];

            }

            // A removed trailing vertex leaves the indices contiguous but shorter, so the mapping
            // is needed in that case as well.
            if (size != polygon.Count)
            {
                useSourceVertices = true;
            }
            Vector3? normale = RvAlgoPolygon.NormaleAuPolygone(coords);
            if (!normale.HasValue)
                return null;

            double[] P0 = new double[3];
            double[] P1 = new double[3];
            double[] Q = new double[3];
            RvAlgoPolygonParameters.getPoint(coords, 0, P0);
            RvAlgoPolygonParameters.getPoint(coords, 1, P1);
            RvAlgoPolygonParameters.getPoint(coords, 2, Q);
        
            RvCartesianSystem cartesian = new RvCartesianSystem();
            // The local frame has origin P0 and U along P0→P1, and V = normal × U lies in the
            // plane. This assumes P0 and P1 differ, which the duplicate removal provides.
            cartesian.setOrigin(P0);
            Vector3? U = RvUtilGeom.VecteurUnitaire(P0, P1);
            Vector3? Vaxis = RvUtilGeom.ProduitVectoriel(normale, U);
            cartesian.setAxis(U.Value, Vaxis.Value, false, false);

            RvBox bb = new RvBox();
        
            // on trie les sommets, on les stocke aussi dans un polygon java.awt
            // (qui ne fonctionne pas si les coordonnées sont trop grandes => utiliser un facteur d'échelle)
        
            List<Vector2> polygon_vertices = new List<Vector2>();
            List<Vector2> polygon_edges = new List<Vector2>();
            List<double> polygon_lengths = new List<double>();
            RvBoundingBox2D boundingBox2D = new RvBoundingBox2D();
        
            // C'est là que nous prenons le premier point du polygone.
            double[] Pt = P0;
            bb.@add(Pt);
            double u0 = cartesian.getLocalX(Pt);
            double v0 = cartesian.getLocalY(Pt);
            polygon_vertices.Add(new Vector2((float)u0, (float)v0));
            boundingBox2D.@add(u0, v0);
            
            
            // Runs size times to produce size edges, ending with the edge that closes back to
            // vertex 0. The wrapped point is not re-added, so only size vertices are stored.
            for (int i = 0; i < size; i++)
            {
                RvAlgoPolygonParameters.getPoint(coords,(i + 1) % size, Pt);
                bb.@add(Pt);
                double u1 = cartesian.getLocalX(Pt);
                double v1 = cartesian.getLocalY(Pt);

                if (i != size-1)
                {
                    polygon_vertices.Add(new Vector2((float)u1, (float)v1));
                }
                boundingBox2D.@add(u1, v1);
                
                //Construction de l'arête final
                Vector2 edge = new Vector2((float)(u1 - u0), (float)(v1 - v0));
                double m_width_edge_i = edge.magnitude;
                if (m_width_edge_i != 0.0)
                    edge.Normalize();
                
                polygon_edges.Add(edge);
                polygon_lengths.Add(m_width_edge_i);

                
                //On change les valeurs de départ.
                u0 = u1;
                v0 = v1;
            }
            
            //Obtention des stockages finaux
            Dictionary<String, object> fields = new Dictionary<string, object>();
            int[] startIndices = new int[5];
            if (bCompress)
            {
                throw new NotImplementedException("[RvAlgoPolygon2D] Compress not implemented]");
            }
            //Nombre de total de valeurs pour les champs de valeurs qui vont suivre
            //Une pour le nb de sommets

            int baseIndex = 0;
            // Total slots = 1 (count) + 2·size vertices when not using the integer polygon +
            // 2·size edges + size lengths + 4 bbox. With size 4 and no integer polygon this is
            // 1+8+8+4+4 = 25 before the extras.
            int nbArrayTotal = 1 + (!bWithAWT?2*size:0) + 2*size + size + 4;
            // One extra slot is reserved beyond the data written when there is no source mapping.
            nbArrayTotal++;
            if(useSourceVertices)
                nbArrayTotal += (1 + size);
            
            float[] backingArray = new float[nbArrayTotal];
        
            //Remplissage du tableau backingArray
            backingArray[baseIndex++] = size;
            
            // Polygone
            if (bWithAWT)
            {
                //java.awt.Polygon
                startIndices[0] = -1;
                Polygon polygonAWT = new Polygon();
                foreach (var point in polygon_vertices)
                {
                    polygonAWT.addPoint((int)(scaleFactor2D * point.x),
                        (int)(scaleFactor2D * point.y));
                }

                fields.Add(key_polygonAWT,polygonAWT);
                
            }
            else
            {
                //Flattened array
                startIndices[0] = 1;
                foreach (var point in polygon_vertices)
                {
                    backingArray[baseIndex++] = point.x;
                    backingArray[baseIndex++] = point.y;
                }
            
            }
            
            // Edges.
            startIndices[1] = baseIndex;
            foreach (var point in polygon_edges)
            {
                backingArray[baseIndex++] = point.x;
                backingArray[baseIndex++] = point.y;
            }

            // Lengths.
            startIndices[2] = baseIndex;
            foreach (var lenght in polygon_lengths)
            {
                backingArray[baseIndex++] = (float)lenght;
            }

            // Boite
            startIndices[3] = baseIndex;

            Vector2? boxMin = boundingBox2D.min();
            Vector2? boxMax = boundingBox2D.max();
        
            backingArray[baseIndex++] = boxMin.Value.x;
            backingArray[baseIndex++] = boxMin.Value.y;
            backingArray[baseIndex++] = boxMax.Value.x;
            backingArray[baseIndex++] = boxMax.Value.y;
        
            fields.Add(key_innerFields,backingArray);
            
            // Index where valids vertices indices start if so
            startIndices[4] = (useSourceVertices?baseIndex:-1);
            if (useSourceVertices)
            {
                // The count slot is followed by one slot per index. Indices are stored as floats,
                // which are exact only up to 2^24.
                backingArray[baseIndex++] = validVertexIndices.Count;
                foreach (var vertexIndex in validVertexIndices)
                {
                    backingArray[baseIndex++] = vertexIndex;
                }
            }
        
            //Fields non stockés
            fields.Add(key_cartesian,cartesian);
            fields.Add(key_bb,bb);
            fields.Add(key_startIndices,startIndices);
            return fields;

        }
        
        public static int nbVertices([NotNull] object innerFields, bool bCompress)
        {
            if (!bCompress)
            {
                // The count is stored as a float in slot 0 of the same array.
                return (int)((float[])innerFields)[0];
            }

            return (int)(float)readFloat((byte[])innerFields, 0);
        }

        
        private static float readFloat(byte[] bytes, int startPos)
        {
            // Reads four bytes as a big-endian IEEE float. Byte offsets are used, so float k is at
            // startPos + 4k.
            return intBitsToFloat((bytes[startPos] << 24) | ((bytes[startPos + 1] & 0xFF) << 16) | ((bytes[startPos + 2] & 0xFF) << 8) | (bytes[startPos + 3] & 0xFF));
        }

        private static float intBitsToFloat(int intBits)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(intBits), 0);
        }

        
        public static float getVertexU(int i,[NotNull] object innerFields,[NotNull] int[] startIndices, bool bCompress,[CanBeNull] Polygon polygonAWT){

            if (polygonAWT != null) {
                // cas awt
                return polygonAWT.xpoints[i] / scaleFactor2D;

            }else if (!bCompress) {
                // cas sans awt non compressé
                return ((float[])innerFields)[startIndices[0] + i * 2];

            }

            // cas sans awt mais compressé :
            return readFloat((byte[])innerFields, startIndices[0] + i * 8);
        }

        public static float getVertexV(int i,[NotNull] object innerFields,[NotNull] int[] startIndices, bool bCompress,[CanBeNull] Polygon polygonAWT){

            if (polygonAWT != null) {
                // cas awt
                return polygonAWT.ypoints[i] / scaleFactor2D;

            }

            if (!bCompress) {
                // cas sans awt non compressé
                return ((float[]) innerFields)[startIndices[0] + i * 2 + 1];

            }

            // cas sans awt mais compressé :
            return readFloat(((byte[])innerFields), startIndices[0] + i * 8 + 4);
        }

        [CanBeNull]
        public static List<int> getSourceVertexIndices([NotNull] object innerFields, [NotNull] int[] startIndices, bool bCompress)

        {
            List<int> sourceVertexIndices = new List<int>();
            // Without a stored mapping, source indices are 0..n-1.
            if (startIndices[4] == -1)
            {
                int nbVertex = nbVertices(innerFields, bCompress);
                if(nbVertex <= 0)
                    return null;

                for (int i = 0; i < nbVertex; i++)
                {
                    sourceVertexIndices.Add(i);
                }

                return sourceVertexIndices;
            }

            int nb = bCompress ? (int)readFloat((byte[])innerFields, startIndices[4]) : (int)((float[])innerFields)[startIndices[4]];
            for (int i = 0; i < nb; i++)
            {
                int sourceVertexIndex = bCompress
                    ? (int)readFloat((byte[])innerFields,
                        startIndices[4] + sizeof(float) + sizeof(float) * i)
                    : (int)((float[])innerFields)[startIndices[4] + 1 + i];
                
                sourceVertexIndices.Add(sourceVertexIndex);
            }
            return sourceVertexIndices;

        }

        
        public static float getLength(int i,[NotNull] object innerFields, [NotNull] int[] startIndices, bool bCompress)
        {
            if (!bCompress)
            {
                return ((float[])innerFields)[startIndices[2] + i];
            }

            return readFloat(((byte[])innerFields), startIndices[2] + i * 4);
        }

        public static float getEdgeU(int i,[NotNull] object innerFields, [NotNull] int[] startIndices, bool bCompress)
        {
            if (!bCompress)
            {
                return ((float[])innerFields)[startIndices[1] + i * 2];
            }

            return readFloat(((byte[])innerFields), startIndices[1] + i * 8);
        }

        public static float getEdgeV(int i, [NotNull] object innerFields, [NotNull] int[] startIndices, bool bCompress)
        {
            if (!bCompress)
            {
                return ((float[])innerFields)[startIndices[1] + i * 2 + 1];
            }

            return readFloat(((byte[])innerFields), startIndices[1] + i * 8 + 4);
        }
    }
}
