/*
 * Reads and writes one segmentation item's record in a binary stream and keeps the list of model
 * states it cut. readBinarySpecificData and writeBinarySpecificData walk the same field sequence:
 * version string, name, uuid, three type bytes, the six-value transform block through ReadOrWrite,
 * the app state, a counted list of SegmentationState, then the Segmented and visibility bytes.
 * Reading branches on the stored version and fills defaults for older files, while writing always
 * emits the current layout. The state list is changed through add and remove helpers.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.General;
using Script.General.Managers;
using Script.IHM;
using Script.Tools;
using Script.Util;
using ViSuSerializing;
using WebSocketSharp;
using UnityEngine;

namespace Script.Segmentation
{
    /// <summary>
    /// Saved data of one segmentation item: envelope transforms, type flags and the states of the
    /// models it cut.
    /// </summary>
    public class VsDeSegmentationItem : Script._3DModelDisplay.RvDEItem, IModelDataBaseSaveable
    {
        //Constants are written on Capital letters !
        private const        string CURRENT_VERSION      = "1.2";
        /// <summary>
        /// Returned by type(), while CLASS_ID is returned by getClassId().
        /// </summary>
        private const        string TYPE_IDENTIFIER = "SegmentationItem";
        public const         int    CLASS_ID       = 2002;

        /// <summary>
        /// These three values are the first half of the ReadOrWrite block, and the Segmented trio
        /// below is the second half; their order there is the stored layout.
        /// </summary>
        public Vector3               Position;
        public Quaternion            Rotation;
        public Vector3               Scale;

        public Vector3               SegmentedPosition;
        public Quaternion            SegmentedRotation;
        public Vector3               SegmentedScale;
        
        /// <summary>
        /// Each enum is stored as a single byte and cast back on read.
        /// </summary>
        public SegmentationItemBehaviour.SegmentationEnvelopeType EnvelopeType;
        public SegmentationItemBehaviour.SegmentationDisplayType DisplayType;
        public SegmentationItemBehaviour.SegmentationDataType DataType;

        /// <summary>
        /// Holds 0 or 1; for files older than 1.1 it is derived on read, e.g. a 1.0 file with 3
        /// saved states gives 1 and one with none gives 0.
        /// </summary>
        public byte Segmented;
        
        public byte EnvelopeVisible;
        public byte CloudVisible;
        private                          VsResourcesFile              m_resourcesFile;

        public List<SegmentationState> SegmentedItems => m_segmentedItems;
        /// <summary>
        /// Created with the object, so SegmentedItems is never null; readBinarySpecificData appends
        /// to it without clearing it first.
        /// </summary>
        private List<SegmentationState> m_segmentedItems = new List<SegmentationState>();  

        /// <summary>
        /// Null at construction, so the constructor's CreateUuid always generates one, and a later
        /// read overwrites it with the stored uuid.
        /// </summary>
        private string         m_uuid;
        private string         m_version;
        private byte           m_appState;
        private VsImportItem m_importItem;
        
        public byte AppState => m_appState;
        public string Version => m_version;

        /// <summary>
        /// New items get a fresh uuid, the current format version and the current application mode.
        /// </summary>
        public VsDeSegmentationItem()
        {
            CreateUuid();

            m_version  = CURRENT_VERSION;
            m_appState = (byte)Script.General.AppState.GetApplicationMode();
        }
        
        private void CreateUuid()
        {
            // A uuid is generated only when none is set, so an existing one is kept.
            if(m_uuid.IsNullOrEmpty())
                m_uuid = Guid.NewGuid().ToString();
        }

        public void SetImportItem(VsImportItem importItem)
        {
            // The import item is set once; later calls are ignored.
            if(m_importItem != null)
                return;

            m_importItem = importItem;
        }

        public void AddSegmentedItem(SegmentationState segmentationState)
        {
            // SegmentationState declares no Equals, so Contains compares references; two distinct
            // states with equal values can both be added.
            if(m_segmentedItems.Contains(segmentationState) == false)
                m_segmentedItems.Add(segmentationState);
        }
        public void RemoveFromSegmentedItems(SegmentationState segmentationState)
        {
            if (m_segmentedItems.Contains(segmentationState))
                m_segmentedItems.Remove(segmentationState);
        }

        public void RemoveFromSegmentedItemsByImportItem(string importItemId)
        {
            // E.g. for [A, B, C] where A and B match: index 0 removes A, steps back to -1, the
            // loop raises it to 0, B is now checked and removed, and then C is checked.
            for (var index = 0; index < m_segmentedItems.Count; index++)
            {
                var item = m_segmentedItems[index];
                if (item.ImportItemId == importItemId)
                {
                    m_segmentedItems.Remove(item);
                    // Steps back after Remove so the element shifted into this slot is still
                    // checked.
                    index--;
                }
            }
        }

        public void SetResFile(VsResourcesFile res)
        {
            m_resourcesFile = res;
        }
        public VsResourcesFile GetResFile()
        {
            return m_resourcesFile;
        }

        /// <summary>
        /// The item creates no scene object of its own: loading reports success, creation returns
        /// null and filling does nothing.
        /// </summary>
        public override bool LoadElement(VSDisplayContext.DisplayType displayType)
        {
            return true;
        }

        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            return null;
        }
        
        public sealed override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
        }
        
        public override int getClassId()
        {
            return CLASS_ID;
        }
        
        public override string type()
        {
            return TYPE_IDENTIFIER;
        }
    
        //===============================================
        // Saving and Loading
        //===============================================
        
        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            // The version is read first because it decides which fields follow below.
            m_version = dis.ReadString();
            
            Name        = dis.ReadString();
            m_uuid      = dis.ReadString();
            
            EnvelopeType = (SegmentationItemBehaviour.SegmentationEnvelopeType)dis.ReadByte();
            DisplayType = (SegmentationItemBehaviour.SegmentationDisplayType)dis.ReadByte();
            DataType = (SegmentationItemBehaviour.SegmentationDataType)dis.ReadByte();

            // The envelope transform block has the same layout in every version, so it is read
            // with the current version.
            ReadOrWrite(dis, false, CURRENT_VERSION);
            
            m_appState  = dis.ReadByte();
            
            // A count of zero or less runs no iterations, leaving the list unchanged.
            var cnt = dis.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                var ss = new SegmentationState();
                // The file's version is passed so each SegmentationState picks the matching
                // layout.
                ss.ReadOrWrite(dis, bSkip, m_version);
                m_segmentedItems.Add(ss);
            }

            // Files before 1.1 have no Segmented byte; an item counts as segmented if it has saved
            // states.
            if (FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "1.1"))
            {
                Segmented = dis.ReadByte();
            }
            else
            {
                Segmented = cnt > 0 ? (byte)1 : (byte)0;
            }

            // Files before 1.2 have no envelope or cloud visibility bytes; both default to
            // visible.
            EnvelopeVisible = FileVersionning.IsVersionSuperiorOrEqualTo(m_version, CURRENT_VERSION) ? dis.ReadByte() : (byte)1;

            CloudVisible = FileVersionning.IsVersionSuperiorOrEqualTo(m_version, CURRENT_VERSION) ? dis.ReadByte() : (byte)1;
        }

        /// <summary>
        /// Write order must match readBinarySpecificData field for field, and everything is always
        /// written in the current version.
        /// </summary>
        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            // Sums the byte counts of every write and returns the total to the caller.
            int wb = 0;
            
            wb += w.Write(CURRENT_VERSION);
            
            wb += w.Write(Name);
            wb += w.Write(m_uuid);
            
            wb += w.Write((byte)EnvelopeType);
            wb += w.Write((byte)DisplayType);
            wb += w.Write((byte)DataType);

            // The writer is handed to the shared ReadOrWrite, so the transform block sits between
            // the type bytes and the app state just as on read.
            wb += ReadOrWrite(w, false, CURRENT_VERSION);
            
            wb += w.Write(m_appState);
            
            // The count is written as an Int32 before the states, matching the ReadInt32 on load.
            wb += w.Write(m_segmentedItems.Count);
            foreach (var ss in m_segmentedItems)
            {
                // States are written in the current version, so each includes its visibility byte.
                wb += ss.ReadOrWrite(w, false, CURRENT_VERSION);
            }
            
            wb += w.Write(Segmented);
            wb += w.Write(EnvelopeVisible);
            wb += w.Write(CloudVisible);
            
            return wb;
        }

        /// <summary>
        /// The same code reads or writes, depending on the serializer, with Unity values converted
        /// to System.Numerics and back.
        /// </summary>
        private int ReadOrWrite(BinarySerializer.BinarySerializer serializer, bool bSkip = false, string version = "")
		{
			// Adds up the byte count returned by each serializer call.
			int readBytes = 0;

			// The serializer takes System.Numerics types, so the Unity fields are copied into
			// locals; when writing, the locals carry the current values out, and when reading, the
			// serializer overwrites them.
			System.Numerics.Vector3 position = ExtendingVector3.ToSystem(Position);
			System.Numerics.Quaternion rotation = ExtendingQuaternion.ToSystem(Rotation);
			System.Numerics.Vector3 scale = ExtendingVector3.ToSystem(Scale);
			System.Numerics.Vector3 segPosition = ExtendingVector3.ToSystem(SegmentedPosition);
			System.Numerics.Quaternion segRotation = ExtendingQuaternion.ToSystem(SegmentedRotation);
			System.Numerics.Vector3 segScale = ExtendingVector3.ToSystem(SegmentedScale);

			readBytes += serializer.ReadOrWrite( ref position, bSkip );
			readBytes += serializer.ReadOrWrite( ref rotation, bSkip );
			readBytes += serializer.ReadOrWrite( ref scale, bSkip );
			readBytes += serializer.ReadOrWrite( ref segPosition, bSkip );
			readBytes += serializer.ReadOrWrite( ref segRotation, bSkip );
			readBytes += serializer.ReadOrWrite( ref segScale, bSkip );

			// Copying back applies read values to the fields; after a write it reassigns the
			// values that were just converted from those same fields.
			Position = ExtendingVector3.ToUnity(position);
			Rotation = ExtendingQuaternion.ToUnity(rotation);
			Scale = ExtendingVector3.ToUnity(scale);
			SegmentedPosition = ExtendingVector3.ToUnity(segPosition);
			SegmentedRotation = ExtendingQuaternion.ToUnity(segRotation);
			SegmentedScale = ExtendingVector3.ToUnity(segScale);
			return readBytes;
		}
    }
}
