/*
 * Holds one session drawing as a root GameObject, a list of stroke data read from a file, and the
 * Stroke components built from that data. Reading fills the data list; CreateGameObjectFor makes
 * the root and FillGameObjectFor instantiates one stroke prefab under it per data entry, recording
 * each in the instance list. Writing walks the instance list, not the data list, so data that was
 * read but never filled into objects is written back as zero strokes. A version string other than
 * "1.0" or the current one reads nothing further and leaves the previous data and visibility
 * unchanged.
 */
using System.Collections.Generic;
using BinarySerializer;
using Script.AnalyzingTools;
using Script._3DModelDisplay;
using Script.General;
using Script.General.Managers;
using Script.Interfaces;
using Script.Util;
using UnityEngine;
using ViSuSerializing;
using Color32 = BinarySerializer.Color;
using Vector3 = System.Numerics.Vector3;

namespace Script.Creation
{
    /// <summary>
    /// Stroke drawing saved to the session: loaded stroke data is turned into Stroke objects under
    /// RootDrawing, and the strokes instantiated there are what gets written.
    /// </summary>
    public class RvDEStrokeItem : RvDEItem, IItemVignettable
    {
        /// <summary>
        /// Stays null until CreateRoot or CreateGameObjectFor runs; DrawingMenu also treats a
        /// destroyed root, which Unity compares equal to null, as no drawing.
        /// </summary>
        public GameObject RootDrawing;

        /// <summary>
        /// Returned by getClassId, while TYPE_IDENTIFIER is returned by type().
        /// </summary>
        public const int CLASS_ID = 2003;
        /// <summary>
        /// The reader matches only "1.0" and this value, so changing it would stop files tagged
        /// "1.1" from loading their strokes.
        /// </summary>
        protected const string CURRENT_VERSION = "1.1";
        protected const string TYPE_IDENTIFIER = "StrokeItem";

        /// <summary>
        /// Used only as the source for FillGameObjectFor and never written back.
        /// </summary>
        private List<StrokeData> m_loadedStrokesData;
        public List<Stroke> StrokesInstance => m_strokesInstance;
        
        /// <summary>
        /// Saved after the strokes and restored by the reader before the root is filled.
        /// </summary>
        public bool m_isVisible = true;
        /// <summary>
        /// StrokesInstance hands out this same list, so changes made through it are what the writer
        /// sees.
        /// </summary>
        private List<Stroke> m_strokesInstance = new List<Stroke>();

        #region constructor
        /// <summary>
        /// An empty data list means FillGameObjectFor builds no strokes for a new drawing.
        /// </summary>
        public RvDEStrokeItem() : this(new List<StrokeData>())
        {
        }

        /// <summary>
        /// The given list is kept by reference, not copied.
        /// </summary>
        public RvDEStrokeItem(List<StrokeData> source)
        {
            m_loadedStrokesData = source;
        }
        #endregion

        #region RvDEItem
        public override int getClassId()
        {
            return CLASS_ID;
        }
        
        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        /// <summary>
        /// Without a root only Name changes; a root made later takes Name when it is created.
        /// </summary>
        public void SetName(string s)
        {
            Name = s;
            if (RootDrawing)
            {
                RootDrawing.name = Name;
            }
        }

        public void CreateRoot()
        {
            if (!RootDrawing)
            {
                // Makes the root only once, so later calls keep the existing strokes.
                RootDrawing = new GameObject(Name);
            }
        }

        /// <summary>
        /// The display context is not used; every call returns the same root once it exists.
        /// </summary>
        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            if (!RootDrawing)
            {
                RootDrawing = new GameObject(Name);
            }
            return RootDrawing;
        }

        /// <summary>
        /// RootDrawing must already exist, since strokes are parented to it; calling this twice
        /// builds and lists a second set of strokes from the same data.
        /// </summary>
        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
            GameObject strokePrefab = GlobalManager.Instance.GetResources().Stroke;

            // Builds strokes from data read at load; a new drawing starts with an empty list and
            // builds none.
            foreach (StrokeData strokeObject in m_loadedStrokesData)
            {
                // Each stroke is created as a child of the root, so hiding or destroying the root
                // affects all of them.
                Stroke newStroke = Object.Instantiate(strokePrefab, RootDrawing.transform)
                    .GetComponent<Stroke>();
                newStroke.InitializeItemAndCreate(theRepresentation, this, strokeObject);
                m_strokesInstance.Add(newStroke);
            }

            // Restores the saved visibility on both the root and the display context.
            RootDrawing.SetActive(m_isVisible);
            theRepresentation.Active = m_isVisible;
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
        {
            // Adds up the values each Write returns and returns the total to the caller.
            int r = 0;

            // Always written as the current version; the reader accepts this and 1.0.
            r += w.Write(CURRENT_VERSION);

            // Writes the stroke instances, not loaded data, so only strokes built or drawn in this
            // session are saved.
            r += w.Write(m_strokesInstance.Count);

            foreach (Stroke stroke in m_strokesInstance)
            {
                // Data is taken from the live stroke at write time, so edits made since loading
                // are saved.
                StrokeData data = stroke.Data;
                // Field order must match readBinarySpecificData exactly.
                r += w.Write((int)data.AppState);
                r += w.Write(data.Origin.ToSystem());
                r += w.Write(data.Rotation.ToSystem());
                r += w.Write(data.Scale.ToSystem());
                r += w.Write(data.StrokePoints.Count);
                foreach (UnityEngine.Vector3 point in data.StrokePoints)
                {
                    r += w.Write(point.ToSystem());
                }
                r += w.Write((int)data.DrawMaterial);
                r += w.Write(data.Width);
                r += w.Write(data.Color.ToSystem());
                r += w.Write((int)data.DrawType);
                r += w.Write(data.Is3D);
                r += w.Write(data.Tolerance);
                r += w.Write(data.CurveSteps);
            }
            
            // Visibility comes after all strokes; version 1.0 has no such field.
            r += w.Write(m_isVisible);
            
            return r;
        }

        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip,
            Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            // The version tag is read first, matching the first value the writer puts out.
            string version = dis.ReadString();

            // Version 1.0 has no 3D flag or visibility field, so every stroke counts as 3D and the
            // drawing as visible.
            if (version == "1.0")
            {
                // A count of -1 throws here instead of skipping the loop and reading the following
                // bytes as the wrong fields.
                int nbStrokes = ReadCount(dis);
                m_loadedStrokesData = new List<StrokeData>();
                for (int i = 0; i < nbStrokes; i++)
                {
                    StrokeData strokeObject = new StrokeData();
                    strokeObject.AppState = (AppState.PossibleStates)dis.ReadInt32();
                    // Vectors are stored as System.Numerics values and converted to Unity vectors,
                    // in the same order the writer uses: origin, rotation, then scale.
                    strokeObject.Origin = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    strokeObject.Rotation = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    strokeObject.Scale = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    int nbPoints = ReadCount(dis);
                    strokeObject.StrokePoints = new List<UnityEngine.Vector3>();
                    for (int j = 0; j < nbPoints; j++)
                    {
                        strokeObject.StrokePoints.Add(((Vector3)dis.Read(typeof(Vector3))).ToUnity());
                    }
                    strokeObject.DrawMaterial = (DrawMaterial)dis.ReadInt32();
                    strokeObject.Width = dis.ReadSingle();
                    // Colour is read through the BinarySerializer Color alias and then converted
                    // to a Unity colour.
                    strokeObject.Color = ((Color32)dis.Read(typeof(Color32))).ToUnity();
                    strokeObject.DrawType = (DrawType)dis.ReadInt32();
                    strokeObject.Is3D = true;
                    strokeObject.Tolerance = dis.ReadSingle();
                    strokeObject.CurveSteps = dis.ReadInt32();
                    
                    m_loadedStrokesData.Add(strokeObject);
                }
                m_isVisible = true;
            }
            else if (version == CURRENT_VERSION)
            {
                // This branch matches 1.0 field for field, except that the 3D flag is read per
                // stroke and visibility is read at the end.
                int nbStrokes = ReadCount(dis);
                m_loadedStrokesData = new List<StrokeData>();
                for (int i = 0; i < nbStrokes; i++)
                {
                    StrokeData strokeObject = new StrokeData();
                    strokeObject.AppState = (AppState.PossibleStates)dis.ReadInt32();
                    strokeObject.Origin = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    strokeObject.Rotation = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    strokeObject.Scale = ((Vector3)dis.Read(typeof(Vector3))).ToUnity();
                    int nbPoints = ReadCount(dis);
                    strokeObject.StrokePoints = new List<UnityEngine.Vector3>();
                    for (int j = 0; j < nbPoints; j++)
                    {
                        strokeObject.StrokePoints.Add(((Vector3)dis.Read(typeof(Vector3))).ToUnity());
                    }
                    strokeObject.DrawMaterial = (DrawMaterial)dis.ReadInt32();
                    strokeObject.Width = dis.ReadSingle();
                    strokeObject.Color = ((Color32)dis.Read(typeof(Color32))).ToUnity();
                    strokeObject.DrawType = (DrawType)dis.ReadInt32();
                    // Read in the same position the writer puts data.Is3D, between draw type and
                    // tolerance.
                    strokeObject.Is3D = dis.ReadBoolean();
                    strokeObject.Tolerance = dis.ReadSingle();
                    strokeObject.CurveSteps = dis.ReadInt32();
                    
                    m_loadedStrokesData.Add(strokeObject);
                }
                // Read only after every stroke, matching the writer's last field.
                m_isVisible = dis.ReadBoolean();
            }
        }

        /// <summary>
        /// Rejects negative counts before they are used as list loop bounds.
        /// </summary>
        private static int ReadCount(BinaryReaderFromJava dis)
        {
            int count = dis.ReadInt32();
            // Zero is allowed and gives an empty list; only negative values are rejected.
            if (count < 0)
                throw new System.IO.InvalidDataException("Negative element count in stroke data.");
            return count;
        }
        #endregion
    }
}
