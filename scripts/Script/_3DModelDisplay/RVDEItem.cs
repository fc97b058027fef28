/*
 * Base for items loaded from RVDE binary data. It holds the fields every item shares (ids, group
 * link, creator and dates, name, override colour, comments, metadata, transform, tags, room and
 * floor links) and leaves the type-specific payload to subclasses. Reading goes through
 * readBinary, which consumes the generic header with readBinaryGeneric and then calls the abstract
 * readBinarySpecificData on the same sequential reader, so each part must consume exactly the
 * bytes its layout defines. Writing mirrors this: writeBinary emits the class id, the generic
 * header and the subclass payload, and sums their byte counts. For display, the colour from
 * getColor decides the material in GetMaterial and fills a per-renderer property block in
 * UpdateMaterial and UpdateDuplicatedObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.General.Project;
using Script.Interaction.UI;
using Script.IHM.Premises;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using ViSuSerializing;
using VS.Util;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;

namespace Script._3DModelDisplay
{
    /// <summary>
    /// RVDE item is an RVDE entity that can be loaded from an RVDE file (either complete or light) and can be
    /// displayed to the user. They all need to implement the 2 main methods for reading and going to display
    /// their specific binary data. The generic part is handled by this class.
    /// </summary>
    public abstract class RvDEItem : VsBaseItem, IExportToDEItem
    {
        /// <summary>
        /// static variable to keep track of unique instances of this class
        /// </summary>
        private static int s_lastID = 0;
        
        /// <summary>
        /// Unique per instance within the process: Interlocked.Increment keeps the shared counter
        /// correct when items are built on several threads, and the first item gets 1. Equality,
        /// hashing and the fallback of id() all rest on this value.
        /// </summary>
        private readonly int m_innerId = Interlocked.Increment(ref s_lastID);
        /// <summary>
        /// Set from the cancellation callback registered in readBinary; subclasses can test it
        /// while reading their specific data.
        /// </summary>
        protected bool m_cancelledImport = false;
        private string m_srcLocatorName;
        /// <summary>
        /// -1 means no id was read from a file; id() then falls back to m_innerId.
        /// </summary>
        private int m_id = -1;
        /// <summary>
        /// int.MinValue marks "not yet assigned" for the write-once InnerFileId property.
        /// </summary>
        private int m_innerFileId = int.MinValue;
        private int m_creatorId;
        private string m_creatorName;
        private DateTime m_dateCreation;
        private DateTime m_dateLastModified;
        /// <summary>
        /// -1 means the item is not inside an RvDEItemGroup; kept in step with Parent by its setter
        /// and overwritten by the binary reader.
        /// </summary>
        private int m_itemGroupId = -1;
        protected List<ProjectReader.ProjectFileTags> m_fileTags;
        protected RvBox m_innerBB;
        /// <summary>
        /// Kept together with m_transformationScale and m_calculatedTransformationMatrixInverse;
        /// change it through setTransformationMatrix_DUM or SetPosition so the derived values are
        /// recomputed.
        /// </summary>
        public Matrix4x4 m_transformationMatrix { get; protected set; } = Matrix4x4.identity;
        protected float m_transformationScale = 1;
        protected Matrix4x4 m_calculatedTransformationMatrixInverse = Matrix4x4.identity;
        /// <summary>
        /// Key/value pairs parsed from the RULES_BUBBLES metadata entry when a complete-format item
        /// is read; m_infoAdvanced is filled the same way from RULES_OUT_PM.
        /// </summary>
        private List<(string, string)> m_infoStandard = new();
        private List<(string, string)> m_infoAdvanced = new();
        protected RvMetadataSet m_metadataSet = new();
        private string m_hyperlink;
        private string m_attachedFileName;
        private string m_siteStructureNodePath;
        private string m_srcLocatorAcquisitionKey;
        protected Color? m_overrideColor;
        protected bool m_isDisplayable = true;
        /// <summary>
        /// -1 until setTransiantBufferStartIndex is called.
        /// </summary>
        protected long m_transiantBufferStartIndex = -1;
        /// <summary>
        /// Filled only when a complete-format header is read without skipping: each station name
        /// maps to a boolean read from the file.
        /// </summary>
        private Dictionary<string, object> m_stationDrawOrders;
        private bool m_bIsFullyCreated = false;
        private Color m_col;
        private static Color m_color;

        public static readonly string METADATA_KEY_PRIMITIVE = "PRIMITIVE";
        private List<PremiseBehaviour> m_roomList = new();
        private List<FloorBehaviour> m_floorList = new();

        public abstract int getClassId();
        public abstract string type();
        public abstract void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null);
        
        /// <summary>
        /// Write-once: the first assignment sticks and later ones are ignored. Assigning
        /// int.MinValue leaves it unassigned, so a later value can still be stored.
        /// </summary>
        public int InnerFileId
        {
            get => m_innerFileId;
            set
            {
                if (m_innerFileId != int.MinValue)
                {
                    return;
                }
                m_innerFileId = value;
            }
        }

        /// <summary>
        /// Setting the parent also refreshes m_itemGroupId: an RvDEItemGroup parent gives its
        /// getId(), and any other parent or null gives -1.
        /// </summary>
        public IVSBrowsingGroup Parent
        {
            get => base.Parent;
            set
            {
                base.Parent = value;
                switch (value)
                {
                    case RvDEItemGroup rvPcGroup:
                        m_itemGroupId = rvPcGroup.getId();
                        break;
                    default:
                        m_itemGroupId = -1;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Null when the parent is not an RvDEItemGroup; getColor then skips the group colour.
        /// </summary>
        public RvDEItemGroup ParentGroup => Parent as RvDEItemGroup;

        public bool IsFromCurrentDE { get; set; } = true;

        public List<ProjectReader.ProjectFileTags> GetTags()
        {
            return m_fileTags;
        }

        public bool Locked { get; set; } = false;

        /// <summary>
        /// Prefers the id read from the file. For example, an item read with id 42 returns 42,
        /// while an item never read (m_id still -1) with inner id 7 returns 7.
        /// </summary>
        public int id()
        {
            return m_id != -1 ? m_id : m_innerId;
        }

        public int InnerId => m_innerId;

        /// <summary>
        /// Two items are equal only if they share the same inner id and runtime type; since each
        /// instance draws a fresh inner id, distinct instances compare unequal even if their file
        /// data match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as RvDEItem;
            return item != null
                   && m_innerId == item.m_innerId
                   && GetType() == item.GetType();
        }

        /// <summary>
        /// Consistent with Equals: it hashes the same two inputs, the runtime type and the inner
        /// id.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ m_innerId;
        }

        /// <summary>
        /// Parameter list of writeBinarySpecificData, used by IsWritableInMSZ to find that method
        /// through reflection.
        /// </summary>
        private static readonly Type[] writeParamArgTypes = {typeof(RvBinaryWriterToJava), typeof(string), typeof(string), };

        /// <summary>
        /// Shader property id of _Color, computed once and used for the per-renderer colour in
        /// property blocks.
        /// </summary>
        static readonly int Color1 = Shader.PropertyToID("_Color");
        public string Comments { get; private set; }

        public List<(string, string)> AdvancedMetadata()
        {
            return m_infoAdvanced;
        }

        public List<(string, string)> StandardMetadata()
        {
            return m_infoStandard;
        }

        public string GetHyperLink()
        {
            return m_hyperlink;
        }

        protected virtual void AttachComment(String comment)
        {
            this.Comments = comment;
        }

        public virtual void AttachFile(FileInfo file)
        {
            // Stores the full path; a null file throws when FullName is accessed.
            m_attachedFileName = file.FullName;
        }

        public bool IsDisplayable()
        {
            return m_isDisplayable;
        }

        public void addMetadata(string key, object val)
        {
            m_metadataSet.addMetadata(key, val);
        }

        public void setMetadata(string key, object val)
        {
            m_metadataSet.setMetadata(key, val);
        }

        public RvMetadataSet getMetadataSet()
        {
            return m_metadataSet;
        }

        public object getMetadata(string key)
        {
            return m_metadataSet.getMetadata(key);
        }

        public void setOverrideColor(Color color)
        {
            m_overrideColor = color;
        }

        public bool isFullyCreated()
        {
            return m_bIsFullyCreated;
        }

        public void setFullyCreated(bool val)
        {
            m_bIsFullyCreated = val;
        }

        public bool isValid()
        {
            return true;
        }

        /**
         * This function is useful for the 3D rendering in order for the LMB to be able to connect
         * a clickable component on the model to it's corresponding RVPc or RVMesh
         */
        public void setTransiantBufferStartIndex(long ind)
        {
            m_transiantBufferStartIndex = ind;
        }

        /**
         * This method should only be used by the RvItemGroup "container classes" while display read is being performed
         */
        public int getItemGroupId_DUM()
        {
            return m_itemGroupId;
        }

        public long getTransiantBufferStartIndex()
        {
            return m_transiantBufferStartIndex;
        }

        public void SetPosition(Vector3 pos)
        {
            // Replaces only the translation column (column 3) and keeps rotation and scale;
            // routing through setTransformationMatrix_DUM recomputes the cached scale and inverse.
            var matrix = m_transformationMatrix;
            matrix.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1.0f));
            setTransformationMatrix_DUM(matrix);
        }

        public Vector3 GetPosition()
        {
            // Column 3 holds the translation; the implicit Vector4 to Vector3 conversion drops w.
            return m_transformationMatrix.GetColumn(3);
        }

        public float getTransformationScale()
        {
            return m_transformationScale;
        }

        public Matrix4x4 getTransformationMatrixInverse()
        {
            return m_calculatedTransformationMatrixInverse;
        }

        public void setTransformationMatrix_DUM(Matrix4x4 mtx)
        {
            m_transformationMatrix = mtx;
            
            // The stored scale is the largest of the three axis scales, so a matrix with axis
            // scales (2, 3, 1) gives 3.
            var axisAligned = SteamVR_Utils.GetScale(mtx);
            float biggestAxisAligned = Math.Max(Math.Max(axisAligned.x,axisAligned.y),axisAligned.z);
            m_transformationScale = biggestAxisAligned;
            // Cached so getTransformationMatrixInverse does not invert on each call; it matches
            // the matrix only when every change goes through this method.
            m_calculatedTransformationMatrixInverse = m_transformationMatrix.inverse;
        }

        public List<PremiseBehaviour> RoomList => m_roomList;

        public List<FloorBehaviour> FloorList => m_floorList;

        public virtual Vector3 InnerScale => Vector3.one;

        public void addRoom(PremiseBehaviour room)
        {
            // Keeps each room at most once; AddFloor follows the same no-duplicate rule, and the
            // remove methods do nothing for an absent entry.
            if (!m_roomList.Contains(room))
            {
                m_roomList.Add(room);
            }
        }

        public void removeRoom(PremiseBehaviour room)
        {
            if (m_roomList.Contains(room))
            {
                m_roomList.Remove(room);
            }
        }

        public void SetTags(List<ProjectReader.ProjectFileTags> newTags)
        {
            // A null or empty tag list is replaced with a new list holding only the Default tag,
            // so after this call GetTags never returns an empty list.
            if (newTags.IsNullOrEmpty())
            {
                m_fileTags =  new List<ProjectReader.ProjectFileTags>();
                m_fileTags.Add(ProjectReader.ProjectFileTags.Default);
            }
            else
            {
                m_fileTags = newTags;
            }
        }

        public void AddFloor(FloorBehaviour floor)
        {
            if (!m_floorList.Contains(floor))
            {
                m_floorList.Add(floor);
            }
        }

        public void RemoveFloor(FloorBehaviour floor)
        {
            if (m_floorList.Contains(floor))
            {
                m_floorList.Remove(floor);
            }
        }

        public virtual void doneCreating_DUM()
        {
            
        }
        
        public virtual void calculateInnerFields()
        {
            
        }

        public void readBinary(BinaryReaderFromJava dis, string versionId, string format, bool bSkipGeneric, bool bSkipSpecificData)
        {
            // Shorthand without display, geometry tag, cancellation or timing.
            readBinary(dis, versionId, format, bSkipGeneric, bSkipSpecificData, false, "", default);
        }

        public void readBinary(BinaryReaderFromJava dis, string versionId, string format, bool bSkipGeneric, bool bSkipSpecificData,  bool bDisplay, string geometryTag, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
        {
            // Registers only when a real token is given; comparing with default excludes
            // CancellationToken.None. On cancellation the flag is set and the reader closed, so
            // any pending or later read on it fails and the import stops.
            if (cancellationToken != default)
            {
                cancellationToken.Register(() =>
                {
                    m_cancelledImport = true;
                    dis.Close();
                });
            }
            if (loaderAnalyzer != null)
            {
                // Generic and specific read times are measured separately under their own keys.
                loaderAnalyzer.StartCounting(Analyzable.ReadingGenericBinaryTime);
            }
            // The generic header must be consumed first: the reader is sequential, and the
            // specific data starts right after it.
            readBinaryGeneric(dis, versionId, format, bSkipGeneric);
            if (loaderAnalyzer != null)
            {
                loaderAnalyzer.EndCounting(Analyzable.ReadingGenericBinaryTime);
            
                loaderAnalyzer.StartCounting(Analyzable.ReadingSpecificBinaryTime);
            }
            // Exceptions from the subclass are not caught here, unlike those from
            // readBinaryGeneric.
            readBinarySpecificData(dis, versionId, format, bSkipSpecificData,  loaderAnalyzer);
            if (loaderAnalyzer != null)
            {
                loaderAnalyzer.EndCounting(Analyzable.ReadingSpecificBinaryTime);
            }
        }

        /**
         * This function remains here for retro-compatibility
         */
        [Obsolete]
        private void readGenericDataV1(BinaryReaderFromJava dis, bool bSkipGeneric)
        {
            // Layout of the oldest version: id, group id, source locator, creator id and name,
            // creation and modification dates, name, an unused flag, comments, hyperlink, attached
            // file name and a metadata string.
            if (!bSkipGeneric)
            {
                m_id = dis.ReadInt32();
                m_itemGroupId = dis.ReadInt32();
                m_srcLocatorName = dis.ReadString();
                m_creatorId = dis.ReadInt32();
                m_creatorName = dis.ReadString();
                m_dateCreation = dis.ReadDate();
                m_dateLastModified = dis.ReadDate();

                Name = dis.ReadString();

                dis.ReadBoolean(); // m_displayIssue

                Comments = dis.ReadString();
                m_hyperlink = dis.ReadString();
                m_attachedFileName = dis.ReadString();

                string metadataStr = dis.ReadString();
                // A null or empty metadata string keeps the existing metadata set.
                if (metadataStr != null && !metadataStr.Equals(""))
                {
                    m_metadataSet = new RvMetadataSet();
                    m_metadataSet.fromString(metadataStr);
                }
            }
            else
            {
                // The skip branch reads values and discards them only to move the reader forward.
                dis.ReadInt32();
                dis.ReadInt32();
                dis.ReadString();
                dis.ReadInt32();
                dis.ReadString();
                dis.ReadDate();
                dis.ReadDate();
                dis.ReadString();
                dis.ReadBoolean();

                dis.ReadString();
                dis.ReadString();
                dis.ReadString();
                dis.ReadString();

            }
        }
        
        protected void readBinaryGeneric(BinaryReaderFromJava dis, string versionId, string format, bool bSkipGeneric)
        {
            // A null reader leaves the item unchanged and consumes nothing.
            if (dis == null)
            {
                return;
            }

            // A null version is treated as v1.0; trimming and lower-casing make " V1.3 " match as
            // "v1.3", which goes to the default branch.
            string version = (versionId != null ? versionId : "V1.0").Trim().ToLower();
            try
            {
                switch (version)
                {
                    case "v1.0":
                        readGenericDataV1(dis, bSkipGeneric);
                        break;
                    // Every version other than v1.0 comes here; a format of exactly "light"
                    // (case-sensitive) selects the short header, and any other value, null
                    // included, the complete header.
                    default:
                    {
                        // Read Generic Fields
                        if (format != null && format.Equals("light"))
                        {
                            if (!bSkipGeneric)
                            {
                                m_id = dis.ReadInt32();
                                m_itemGroupId = dis.ReadInt32();

                                m_dateCreation = dis.ReadDate();
                                // The light header stores one date, so the modification date is
                                // taken from the creation date.
                                m_dateLastModified = m_dateCreation;

                                Name = dis.ReadString();

                                // v1.1 has no override-colour field; later versions store a flag
                                // and, when it is true, a colour.
                                if (!version.Equals("v1.1") && dis.ReadBoolean())
                                {
                                    m_overrideColor = ExtendingColor.ToUnity(dis.ReadColor());
                                }
                            }
                            else
                            {
                                // Skipping reads the same fields in the same order without storing
                                // them; the colour is read as an Int32 here.
                                dis.ReadInt32();
                                dis.ReadInt32();
                                dis.ReadDate();
                                dis.ReadString();
                                if (!version.Equals("v1.1"))
                                {
                                    if (dis.ReadBoolean())
                                    {
                                        dis.ReadInt32();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Complete format

                            if (!bSkipGeneric)
                            {
                                m_id = dis.ReadInt32();
                                m_itemGroupId = dis.ReadInt32();
                                m_srcLocatorName = dis.ReadString();
                                m_creatorId = dis.ReadInt32();
                                m_creatorName = dis.ReadString();

                                m_dateCreation = dis.ReadDate();
                                m_dateLastModified = dis.ReadDate();

                                Name = dis.ReadString();

                                if (!version.Equals("v1.1") && dis.ReadBoolean())
                                {
                                    m_overrideColor = ExtendingColor.ToUnity(dis.ReadColor());
                                }

                                // Each station entry is a string followed by a boolean; a repeated
                                // station name makes Dictionary.Add throw, which the catch below
                                // logs.
                                m_stationDrawOrders = new Dictionary<string, object>();
                                var numStations = dis.ReadInt32();
                                for (var i = 0; i < numStations; i++)
                                {
                                    m_stationDrawOrders.Add(dis.ReadString(), dis.ReadBoolean());
                                }

                                // These booleans are read only to advance the reader; their values
                                // are not kept.
                                bool dummy = dis.ReadBoolean(); // m_displayIssue
                                dummy = dis.ReadBoolean(); // m_criticalIssue

                                bool flag = dis.ReadBoolean(); // m_allowOutOfDateNessification
                                flag = dis.ReadBoolean(); // LightIssue

                                flag = dis.ReadBoolean(); // CheckIssue

                                Comments = dis.ReadString();
                                m_hyperlink = dis.ReadString();
                                flag = dis.ReadBoolean();
                                m_attachedFileName = dis.ReadString();
                                m_siteStructureNodePath = dis.ReadString();
                                m_srcLocatorAcquisitionKey = dis.ReadString();

                                // The metadata arrives as one string; writeBinaryGeneric produces
                                // it as lines of key::value.
                                string metadataStr = dis.ReadString();
                                if (metadataStr != null && !metadataStr.Equals(""))
                                {
                                    m_metadataSet = new RvMetadataSet();
                                    m_metadataSet.fromString(metadataStr);
                                    // The two rule entries are turned into the standard and
                                    // advanced info lists; each list keeps its previous content
                                    // when its entry is absent.
                                    if (m_metadataSet.getMetadata("RULES_BUBBLES") != null)
                                    {
                                        m_infoStandard = m_metadataSet.ParseAttributes(m_metadataSet.getMetadata("RULES_BUBBLES").ToString());
                                    }

                                    if (m_metadataSet.getMetadata("RULES_OUT_PM") != null)
                                    {
                                        m_infoAdvanced = m_metadataSet.ParseAttributes(m_metadataSet.getMetadata("RULES_OUT_PM").ToString());
                                    }
                                }

                                flag = dis.ReadBoolean(); // m_displaySeenLabel
                                flag = dis.ReadBoolean(); // m_isInDE
                                flag = dis.ReadBoolean(); // m_selected

                                // The overlay comment block is consumed by a local handler with
                                // the same version and skip flag; nothing from it is stored on the
                                // item.
                                var commentsHandler = new RvOverlayCommentHandler();
                                commentsHandler.readBinary(dis, versionId, bSkipGeneric);

                                string strDummy = dis.ReadString(); // m_userImageOverlayFilename
                            }
                            else
                            {
                                // Reads and discards the complete header in the same field order
                                // as the branch above, so the reader ends at the same position.
                                dis.ReadInt32();
                                dis.ReadInt32();
                                dis.ReadString();
                                dis.ReadInt32();
                                dis.ReadString();
                                dis.ReadDate();
                                dis.ReadDate();
                                dis.ReadString();
                                if (!version.Equals("v1.1"))
                                {
                                    bool overrideColor = dis.ReadBoolean();
                                    if (overrideColor)
                                    {
                                        dis.ReadInt32();
                                    }
                                }

                                // The station count must still be read to know how many name/flag
                                // pairs to pass over.
                                var stationDrawOrdersCount = dis.ReadInt32();
                                for (var i = 0; i < stationDrawOrdersCount; i++)
                                {
                                    dis.ReadString();
                                    dis.ReadBoolean();
                                }

                                bool dummy = dis.ReadBoolean();
                                dummy = dis.ReadBoolean();
                                dummy = dis.ReadBoolean();
                                dummy = dis.ReadBoolean();
                                dummy = dis.ReadBoolean();

                                dis.ReadString();
                                dis.ReadString();
                                dis.ReadBoolean();
                                dis.ReadString();
                                dis.ReadString();
                                dis.ReadString();
                                dis.ReadString();

                                bool flag = dis.ReadBoolean();
                                flag = dis.ReadBoolean();

                                flag = dis.ReadBoolean();

                                var commentsHandler = new RvOverlayCommentHandler();
                                commentsHandler.readBinary(dis, versionId, bSkipGeneric);

                                string strDummy = dis.ReadString();
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any read failure is logged and swallowed; readBinary then goes on to the
                // specific data from wherever the reader stopped.
                Debug.LogError(e);
                Debug.LogError(("readBinary failed for item " + Name + " of type " + type()));
            }
        }

        /**
         *
         * @param w
         * @param version "v1.1" and "v1.3" are supported. Anything else will throw an exception.
         * @param format "light" is also untested, sorry.
         * @see RvBinaryWriterToJava
         * @return The number of bytes written, according to the BinaryWritable interface, so that we can build an index of the resulting file
         */
        public int writeBinary(RvBinaryWriterToJava w, string version, string format)
        {
            // The byte count is the sum of the class id, the generic header and the subclass
            // payload, written in that order. Only versions v1.1 and v1.3 with format light or
            // complete are accepted; every other pair throws NotImplementedException.
            if ((version == "v1.1" || version == "v1.3") && format == "light")
            {
                return w.Write(getClassId()) + writeBinaryGeneric(w, version, format) + writeBinarySpecificData(w, version, format);
            }
            if ((version == "v1.1" || version == "v1.3") && format == "complete")
            {
                return w.Write(getClassId()) + writeBinaryGeneric(w, version, format) + writeBinarySpecificData(w, version, format);
            }
            throw new NotImplementedException("ViSu only exports LIGHT v1.1 data for now. sorry");
        }

        private int writeBinaryGeneric(RvBinaryWriterToJava w, string version, string format)
        {
            int numBytesWritten = 0;

            bool overrideColorExists = m_overrideColor.HasValue; // This doesn't seem to be in the RVDE spec, but that's what RVDE do

            // Light layout: id(), group id, one date, name and, for versions other than v1.0 and
            // v1.1, the colour flag and colour. The single date written is the modification date.
            if (format.Equals("light"))
            {
                numBytesWritten += w.Write(id());
                numBytesWritten += w.Write(m_itemGroupId);

                numBytesWritten += w.Write(m_dateLastModified);

                numBytesWritten += w.Write(Name);

                if (!version.Equals("v1.1") && !version.Equals("v1.0"))
                {
                    numBytesWritten += w.Write(overrideColorExists);
                    if (overrideColorExists)
                    {
                        numBytesWritten += w.Write(m_overrideColor.Value.ToSystem());
                    }
                }
            } else
            {
                // Complete layout, matching the complete branch of readBinaryGeneric field by
                // field; id() is written, so an item never read from a file writes its inner id.
                numBytesWritten += w.Write(id());
                numBytesWritten += w.Write(m_itemGroupId);
                numBytesWritten += w.Write(m_srcLocatorName);
                numBytesWritten += w.Write(m_creatorId);
                numBytesWritten += w.Write(m_creatorName);

                numBytesWritten += w.Write(m_dateCreation);
                numBytesWritten += w.Write(m_dateLastModified);

                numBytesWritten += w.Write(Name);

                // The colour flag is left out only for v1.1, as the reader expects.
                if (!version.Equals("v1.1"))
                {
                    numBytesWritten += w.Write(overrideColorExists);
                    if (overrideColorExists)
                    {
                        numBytesWritten += w.Write(m_overrideColor.Value.ToSystem());
                    }
                }

                // *** Write the visibility flags: There are none for RVPc!
                numBytesWritten += w.Write(0);

                // *** Write the issue states
                numBytesWritten += w.Write(false);
                // The int 0 above is read back by readBinaryGeneric as the station count, so no
                // name/flag pairs follow; these falses then fill the five boolean flags the reader
                // reads next.
                numBytesWritten += w.Write(false);

                // *** Write the Visualisation states
                numBytesWritten += w.Write(false);
                numBytesWritten += w.Write(false);
                numBytesWritten += w.Write(false);

                // Null comment and hyperlink are written as empty strings.
                numBytesWritten += w.Write(Comments ?? "");
                numBytesWritten += w.Write(m_hyperlink ?? "");

                // *** Write the attached document related fields
                numBytesWritten += w.Write(false);
                // The false before this name fills the boolean the reader reads between hyperlink
                // and attached file name.
                numBytesWritten += w.Write(m_attachedFileName ?? "");

                numBytesWritten += w.Write(m_siteStructureNodePath ?? "");
                numBytesWritten += w.Write(m_srcLocatorAcquisitionKey ?? "");

                // *** Write the metadata in 1 field formatted as "key::value\n"
                if (m_metadataSet != null)
                {
                    string metadata = "";
                    foreach ((string key, object val) in m_metadataSet
                                 .getMetadataManager())
                    {
                        // Each entry becomes one line: a key A with value 5 gives A::5 followed by
                        // a newline, and a null value gives A:: and a newline, because
                        // concatenating null adds nothing.
                        metadata += key + "::" + (val != null ? val.ToString() : null) + "\n";
                    }
                    numBytesWritten += w.Write(metadata);
                }
                else
                {
                    // Without a metadata set an empty string is still written, so the field count
                    // stays the same.
                    numBytesWritten += w.Write("");
                }

                // *** Display flags
                numBytesWritten += w.Write(false);
                numBytesWritten += w.Write(false);
                numBytesWritten += w.Write(false);

                // The int 0 and empty string fill the place where the reader hands off to the
                // overlay comment handler and then reads one last string.
                numBytesWritten += w.Write(0);
                numBytesWritten += w.Write("");

            }

            return numBytesWritten;
        }

        protected virtual int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
        {
            // Default for item types without an export; subclasses override it to write their
            // payload and return its byte count.
            throw new NotImplementedException("Item of type " + GetType().ToString() + " can't be exported yet.");
        }

        /** 
         * Tests the writeBinarySpecificData to see if some exception @throws NotImplementedException
         * (ie. if some implementation is missing for the item's use.
         * Equivalent to try { ((new item.writeBinarySpecificData(...))); return true; } catch (NotImplementedException nie) { return false } 
         */
        public bool IsWritableInMSZ()
        {
            // Looks up a non-public instance writeBinarySpecificData taking the writer and two
            // strings on the runtime type. It returns true only when that runtime type itself
            // declares the method, so the base version gives false, and so does an override
            // declared only on an intermediate base class.
            Type t = GetType();
            var method = t.GetMethod("writeBinarySpecificData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                System.Reflection.CallingConventions.Any, writeParamArgTypes, null);

            return method != null && method.DeclaringType == t;
        }

        protected GlobalResources GlobalResources => GlobalManager.Instance.GetResources();

        protected internal Material GetMaterial()
        {
            // Hovered-only items always get the transparent material; otherwise the alpha from
            // getColor decides, e.g. alpha 0.998 is transparent and 1 is opaque.
            bool onlyOutline = m_fileTags is { } && m_fileTags.Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly);
            if (onlyOutline)
            {
                return GlobalResources.visibleTransparentMaterial;
            }

            if (getColor().a < 0.999f)
            {
                return GlobalResources.visibleTransparentMaterial;
            }
            return GlobalResources.visibleOpaqueMaterial;
        }

        private static int colorToInt(Color color)
        {
            return RvColorHelper.ColorToIntARGB(color.ToSystem());
        }

        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            // Instantiates the shared default prefab at the origin with no rotation and names it
            // after the item.
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GlobalManager.Instance.GetResources().default3DModelPrefab, new Vector3(), Quaternion.identity);
            gameObject.name = Name;
            
            /** Maintain a reference to the 3D Model (this item) in the 3D Model business management
             * script. Useful if 3D Model specific behaviours are needed (like point earth at click, etc)
             */
            Model3DInfo mi = gameObject.GetComponent<Model3DInfo>();
            // The prefab's Model3DInfo gets back-references to this item and its representation,
            // so later code can go from the scene object to the item; a prefab without the
            // component is returned without them.
            if (mi)
            {
                mi.Item = this;
                mi.Representation = theRepresentation;
            }

            return gameObject;
        }

        internal static void ColorizeMaterial(Material mat, Color color)
        {
            // Any alpha below 1 switches the material to transparent before the colour is set;
            // opaque colours leave the render mode unchanged.
            if (color.a < 1)
            {
                RendererUtil.ChangeToTransparent(mat);
            }
            mat.EnableKeyword("_NORMALMAP");
            mat.EnableKeyword("_DETAIL_MULX2");

            // Instancing is enabled so renderers sharing the material can be drawn together.
            mat.enableInstancing = true;
            mat.color = color;
        }

        protected Color getColor()
        {
            // Colour priority: the item's override, then the parent group's colour, then grey.
            // Hovered-only items keep the hue but get alpha 0.35, which also makes GetMaterial
            // pick the transparent material.
            var color = m_overrideColor ?? ParentGroup?.color() ?? Color.grey;
            var onlyOutline = m_fileTags is { } && m_fileTags.Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly);
            if (onlyOutline)
            {
                color.a = 0.35f;
            }
            return color;
        }

        public virtual void PrepareRead(RvDEItemInstanceParam instanceParam)
        {
            
        }
        
        protected internal void UpdateMaterial(Renderer meshRenderer, Material material, Model3DInfo model3DInfo)
        {
            // The material is shared and the colour goes into a per-renderer property block, so
            // many items can use one material without creating copies. The same block is handed to
            // Model3DInfo when present.
            meshRenderer.sharedMaterial = material;
            var propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetColor(Color1, getColor());
            meshRenderer.SetPropertyBlock(propertyBlock);
            if (model3DInfo)
            {
                model3DInfo.InitializeMaterialPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// some object are already RvDeItem, so no need to cast it
        /// </summary>
        /// <returns></returns>
        public RvDEItem ToItem()
        {
            return this;
        }
        
        public void RemoveFromSessionManager(bool saveSession = true)
        {
            throw new System.NotImplementedException();
        }
        
        public Material GetOpaqueMaterialBasedOnItemVisibility(bool isVisible, bool isSegmented)
        {
            // Picks the segmented or plain variant first, then hidden or visible;
            // GetTransparentMaterialBasedOnItemVisibility does the same with the transparent set.
            var visibleMaterial = isSegmented ? GlobalResources.visibleOpaqueSegmentedMaterial : GlobalResources.visibleOpaqueMaterial;
            var hiddenMaterial = isSegmented ? GlobalResources.hiddenOpaqueSegmentedMaterial : GlobalResources.hiddenOpaqueMaterial;
            
            if (!isVisible)
            {
                return hiddenMaterial;
            }

            return visibleMaterial;
        }
        
        public Material GetTransparentMaterialBasedOnItemVisibility(bool isVisible, bool isSegmented)
        {
            var visibleMaterial = isSegmented ? GlobalResources.visibleTransparentSegmentedMaterial : GlobalResources.visibleTransparentMaterial;
            var hiddenMaterial = isSegmented ? GlobalResources.hiddenTransparentSegmentedMaterial : GlobalResources.hiddenTransparentMaterial;
            
            if (!isVisible)
            {
                return hiddenMaterial;
            }

            return visibleMaterial;
        }
        
        public void UpdateDuplicatedObject(Model3DInfo model3DInfoDuplicated)
        {
            // Unity's overloaded bool test treats a destroyed component like null.
            if (!model3DInfoDuplicated)
            {
                DebugUtil.Log(LogType.Error, "[DuplicatedObject] Error : input Model3DInfo is null");
                return;
            }

            var material = GetMaterial();
            var gameObject = model3DInfoDuplicated.gameObject;
            var meshRenderer = gameObject.GetComponent<MeshRenderer>();
            
            if (!meshRenderer)
            {
                DebugUtil.Log(LogType.Error, $"[DuplicatedObject] Error : No MeshRenderer on GO {model3DInfoDuplicated.gameObject}");
                return;
            }
            
            // A LodGroupUpdater is added on each call, and its LOD is refreshed from the 3D
            // manager's config before the material and colour are applied as in UpdateMaterial.
            var lodGroupUpdater = gameObject.AddComponent<LodGroupUpdater>();
            
            lodGroupUpdater.RefreshLOD(GlobalManager.Instance.Manager3D.LODConfig);
            
            meshRenderer.sharedMaterial = material;
            var propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetColor(Color1, getColor());
            meshRenderer.SetPropertyBlock(propertyBlock);
            
            if (model3DInfoDuplicated) {
                model3DInfoDuplicated.InitializeMaterialPropertyBlock(propertyBlock);
            }
        }
    }
    
    /// <summary>
    /// Placeholder base for item types that cannot be read or shown: getClassId and
    /// readBinarySpecificData throw, so readBinary, and writeBinary with a supported version and
    /// format, throw for such items, and FillGameObjectFor is sealed to only log a warning.
    /// </summary>
    public abstract class RvDENotImplementedItem : RvDEItem {
	    public override int getClassId() {
		    throw new System.NotImplementedException();
	    }

	    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
		    throw new System.NotImplementedException();
	    }

	    public sealed override void FillGameObjectFor(VSDisplayContext representation, GameObject toFill)
		{
			// The type is argument 1 and appears twice in the format string; the game object is
			// left unfilled.
			Debug.LogWarningFormat("Name: {0}, Type: {1} is not displayable. No {1} Primitive Type can be created.\n  Use the MySurvey data preparer if you would like to well visualize it", Name, GetType());
		}
    }
}
