/*
 * Represents a 3D annotation in the model. It reads and writes a path-like string and a position
 * in the binary model stream. On display, it picks which annotation behaviour to build from that
 * path's extension and from metadata flags. CreateGameObjectFor must run before FillGameObjectFor:
 * the first stores the created behaviour in m_annotation, and the second checks the component it
 * finds against that stored behaviour. Metadata is shared state throughout: a version key triggers
 * a one-time move of older imported images, and facing, verticality and rotation keys configure
 * text and document behaviours.
 */
using NORRINO.Scripts;
using Script;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.General;
using Script.General.Managers;
using Script.IHM;
using Script.Interaction.UI;
using static Script.Serialization.StandardSerialization;
using static Script.AnalyzingTools.Analyzable;
using Script.Tools.Annotation;
using Script.Tools.Import;
using Script.Util;
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using ViSuSerializing;

public class RvAnnotation3DItem : RvDEItem, IModelDataBaseSaveable
{
    /// <summary>
    /// Type identifier returned by getClassId for this item.
    /// </summary>
    public static readonly int classId = 3202;
    public string CategoryId { get { return m_categoryId; } }
    /// <summary>
    /// Despite its name, this holds a path. It is set from imagePath in Create, from an attached
    /// file's full path, from SetImagePath, or from the stream. A .wav ending selects the vocal
    /// annotation, and for imported documents the second part, after splitting on the behaviour's
    /// separator, is the file name.
    /// </summary>
    private string m_categoryId;
    /// <summary>
    /// Set only through AttachComment and returned by GetComment.
    /// </summary>
    private string m_optionalText;
    /// <summary>
    /// Behaviour built for display; once non-null, CreateGameObjectFor returns its game object
    /// instead of building another.
    /// </summary>
    private Annotation m_annotation;
    private VsResourcesFile m_resourcesFile;
    /// <summary>
    /// Older placement key: when present, ReadMetadata sets facing from it alone and ignores the
    /// verticality and rotation keys.
    /// </summary>
    public const string OLD_FACE_USER_KEY = "locked";
    public const string LOCKED_VERTICALITY_KEY = "lockedVerticality";
    public const string LOCKED_ROTATION_KEY = "lockedRotation";
    public const string SHOW_AS_MINIATURE = "showAsMiniature";
    public const string IMPORTED_IMAGE_KEY = "importedImage";
    public const string IMPORTED_PDF_KEY = "importedPdf";
    public const string IMPORTED_VIDEO_KEY = "importedVideo";
    public const string IMPORTED_PDF_PAGE_KEY = "importedPdfPage";
    public const string IMPORTED_PDF_ZOOM_KEY = "importedPdfZoom";
    public const string IMPORTED_VIDEO_CURRENT_FRAME_KEY = "importedVideoCurrentFrame";

    /// <summary>
    /// A missing or different value of this key at display time runs UpgradeVersionOfAnnotation,
    /// which then stamps the current value.
    /// </summary>
    public const string ANNOTATION_VERSION_KEY = "version";
    public const string ANNOTATION_VERSION_VALUE = "1";

    public string GetComment()
    {
        return this.m_optionalText;
    }

    public override int getClassId()
    {
        return classId;
    }

    public static RvAnnotation3DItem CreateSound(Annotation source, Vector3 pos, String name, String imagePath, FileInfo attachment)
    {
        return Create(source, pos, name, imagePath);
    }

    /// <summary>
    /// Builds the item with its path, name and an optional existing behaviour. It stamps the
    /// current annotation version so no upgrade runs on display, then sets the position.
    /// </summary>
    public static RvAnnotation3DItem Create(Annotation source, Vector3 pos, String name, String imagePath)
    {
        RvAnnotation3DItem ann = new RvAnnotation3DItem()
        {
            m_categoryId = imagePath,
            Name = name,
            m_annotation = source
        };
        ann.setMetadata(ANNOTATION_VERSION_KEY, ANNOTATION_VERSION_VALUE);

        ann.SetPosition(pos);

        return ann;
    }

    protected override void AttachComment(string comment)
    {
        // A local copy is kept for GetComment before the base handling runs.
        m_optionalText = comment;
        base.AttachComment(comment);
    }

    public override void AttachFile(FileInfo file)
    {
        // The file's full path replaces the current one, so a display that still has to build its
        // behaviour chooses it from this file; for example, a .wav file selects the vocal
        // annotation.
        m_categoryId = file.FullName;
        base.AttachFile(file);
    }

    public void SetImagePath(String path)
    {
        m_categoryId = path;
    }

    public string GetImagePath()
    {
        return m_categoryId;
    }

    public override string type()
    {
        return "Annotation3DItem ";
    }

    public RvAnnotation3DItem()
    {
        // Annotation items start as non-displayable.
        m_isDisplayable = false;
    }

    /// <summary>
    /// Writes the path, then an empty placeholder string unless format is "light", then the
    /// position, matching the layouts readBinarySpecificData expects. format must not be null here,
    /// since Equals is called on it. The result is the sum of the values each Write returns.
    /// </summary>
    protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
    {
        int theLength = 0;
        theLength += w.Write(m_categoryId);

        if (!format.Equals("light"))
            theLength += w.Write("");

        theLength += w.Write(GetPosition().ToSystem());

        return theLength;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
    {
        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.StartCounting(RvAnnotation3dItemSpecificTime);
        }

        // A null version is read as "v1.0"; any version not listed below, for example "v2.0",
        // falls to the default branch.
        String v = versionId != null ? versionId.Trim().ToLower() : "V1.0".Trim().ToLower();

        bool read = false;

        try
        {
            // Stays positive infinity until coordinates are actually read.
            Vector3 vectPosition = Vector3.positiveInfinity;

            switch (v)
            {
                case "v1.0":
                case "v1.1":
                case "v1.2":
                    // Non-light layout: path, then a string that is read and discarded, then
                    // coordinates; a null format counts as non-light. With bSkip the same fields
                    // are consumed without being stored, so the stream stays aligned for the next
                    // item.
                    if (format == null || !format.Equals("light", StringComparison.Ordinal))
                    {
                        if (!bSkip)
                        {
                            m_categoryId = dis.ReadString();
                            dis.ReadString();
                            vectPosition = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                            read = true;
                        }
                        else
                        {
                            dis.ReadString();
                            dis.ReadString();
                            RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        }
                    }
                    else
                    {
                        // Light layout: path then coordinates, with no middle string.
                        if (!bSkip)
                        {
                            m_categoryId = dis.ReadString();
                            vectPosition = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                            read = true;
                        }
                        else
                        {
                            dis.ReadString();
                            RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        }
                    }

                    if (read)
                    {
                        setFullyCreated(true);
                    }
                    break;
                // Same two stream layouts as the older versions; here the read position is also
                // applied before the item is marked fully created.
                case "v1.3":
                default:
                    if (format == null || !format.Equals("light", StringComparison.Ordinal))
                    {
                        if (!bSkip)
                        {
                            m_categoryId = dis.ReadString();
                            dis.ReadString();
                            vectPosition = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                            read = true;
                        }
                        else
                        {
                            dis.ReadString();
                            dis.ReadString();
                            RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        }
                    }
                    else
                    {
                        if (!bSkip)
                        {
                            m_categoryId = dis.ReadString();
                            vectPosition = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                            read = true;
                        }
                        else
                        {
                            dis.ReadString();
                            RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        }
                    }

                    if (read)
                    {
                        SetPosition(vectPosition);
                        setFullyCreated(true);
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            // Read errors are logged and swallowed, so the item stays not fully created and the
            // analyzer timing below still ends.
            Debug.LogError(e);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + this.Name + " , Type: " + this.type());
        }

        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.EndCounting(RvAnnotation3dItemSpecificTime);
        }
    }

    public void compileWithThisPrimitive()
    {
    }

    /// <summary>
    /// Returns null for miniature displays. Otherwise it brings the annotation version up to date,
    /// builds the behaviour once and returns its game object. The branch order matters: a .wav path
    /// wins over the ticket flag, which wins over the image, PDF and video flags, and anything else
    /// becomes a text annotation. FillGameObjectFor tests in the same order, so it looks for the
    /// same component type.
    /// </summary>
    public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
    {
        // Special case : do not generate game-object
        if (theRepresentation.displayType == VSDisplayContext.DisplayType.MINIATURE)
            return null;
        
        GlobalManager globalManager = GlobalManager.Instance;
        // The cast expects a string or null; a missing key gives null, which differs from the
        // current value and triggers the upgrade.
        string versionOfAnnotation = (string)getMetadata(ANNOTATION_VERSION_KEY);
        if (versionOfAnnotation != ANNOTATION_VERSION_VALUE)
        {
            UpgradeVersionOfAnnotation(versionOfAnnotation);
        }

        if (m_annotation == null)
        {
            if (m_categoryId.EndsWith(".wav"))
            {//This is a vocal annotation.
                GameObject annotationObjects = MonoBehaviour.Instantiate(globalManager.GetResources().AnnotationVocal);
                AnnotationAudioBehavior component = annotationObjects.GetComponent<AnnotationAudioBehavior>();

                if (m_metadataSet.getMetadata("state") != null)
                {
                    // A stored state is parsed as an int and narrowed to a byte; without one, the
                    // application mode at this moment is used.
                    component.m_appState = (byte)int.Parse(m_metadataSet.getMetadata("state").ToString());
                }
                else
                    component.m_appState = (byte)(int)AppState.GetApplicationModeInRealTime(annotationObjects);

                component.Item = (this);
                this.m_annotation = component;
            }
            else if (getMetadata("ticket") != null && getMetadata("ticket").Equals("True"))
            {
                // The ticket flag must equal the exact string "True"; any other value falls
                // through to the later branches.
                TicketBehaviour ticket = TicketBehaviour.Create(globalManager, m_categoryId, GetPosition(), m_metadataSet);
                ticket.Item = (this);
                this.m_annotation = ticket;
            }
            else if (getMetadata(IMPORTED_IMAGE_KEY) != null && getMetadata(IMPORTED_IMAGE_KEY).Equals("True"))
            {
                CreateGameObjectForAnnotations(DocumentType.Image);
            }
            else if (getMetadata(IMPORTED_PDF_KEY) != null && getMetadata(IMPORTED_PDF_KEY).Equals("True"))
            {
                CreateGameObjectForAnnotations(DocumentType.Pdf);
            }
            else if (getMetadata(IMPORTED_VIDEO_KEY) != null && getMetadata(IMPORTED_VIDEO_KEY).Equals("True"))
            {
                CreateGameObjectForAnnotations(DocumentType.Video);
            }
            else
            {
                AnnotationWithOptionalTextBehaviour annotation = AnnotationWithOptionalTextBehaviour.Create(globalManager, m_categoryId, GetPosition(), m_metadataSet);
                annotation.Item = (this);
                this.m_annotation = annotation;
            }
        }

        // If Create was given a behaviour, none of the branches above run and its game object is
        // returned directly.
        return this.m_annotation.gameObject;
    }

    /// <summary>
    /// Annotation content imported from UI will be stored into the relative "Documents" folder, that contain files that the user explicitly choosed to import. Those files can be deleted and are managed referencing metadata.
    /// This method allow us to correctly move those files.
    /// </summary>
    /// <param name="previousVersion"></param>
    private void UpgradeVersionOfAnnotation(string previousVersion)
    {
        // Only items with no version stamp that are imported images move their file. Every other
        // case is just stamped, so after the first display this work no longer runs.
        if (previousVersion == null && getMetadata(IMPORTED_IMAGE_KEY) != null && getMetadata(IMPORTED_IMAGE_KEY).Equals("True"))
        {
            GlobalManager globalManager = GlobalManager.Instance;
            // The file name is the second part of the path split on the behaviour's separator; a
            // path without the separator makes the [1] index throw.
            string oldPath = Path.Combine(globalManager.SessionManager.GetImportedDocumentsFolder(), m_categoryId.Split(AnnotationWithOptionalTextBehaviour.GetSeparator())[1]);
            string newPath = Path.Combine(globalManager.SessionManager.GetInternalDocumentsFolderPath(), m_categoryId.Split(AnnotationWithOptionalTextBehaviour.GetSeparator())[1]);

            // A file name that resolves outside either folder, for example one containing "..", is
            // logged and not copied.
            if (!IsInsideFolder(globalManager.SessionManager.GetImportedDocumentsFolder(), oldPath) || !IsInsideFolder(globalManager.SessionManager.GetInternalDocumentsFolderPath(), newPath))
            {
                Debug.LogWarning("[RvAnnotation3DItem : UpgradeVersionOfAnnotation] The document path : " + m_categoryId + " does not point inside the documents folder, it was not copied.");
            }
            else if (!File.Exists(newPath) && File.Exists(oldPath))//If a file with same name exist in the new directory, do not copy it.
            {
                // File.Copy does not overwrite; the existence check above keeps it from throwing
                // on an existing target.
                File.Copy(oldPath, newPath);
            }

            // These three session calls run whether or not a copy happened, including when the
            // path check failed.
            globalManager.SessionManager.OnEditableUpdateDocuments(this, SessionManager.ActionType.ADD, false);
            globalManager.SessionManager.RemoveFromSession(this);
            globalManager.SessionManager.SaveAsCurrentSession();
        }

        setMetadata(ANNOTATION_VERSION_KEY, ANNOTATION_VERSION_VALUE);
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // Both paths are made absolute and compared ignoring case, with a trailing separator on
        // the folder. For example, folder C:\Docs accepts C:\Docs\a.png but not C:\Docs2\a.png. A
        // null or empty folder means the current directory.
        string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds an imported-document behaviour of the given type. A missing file, or one resolving
    /// outside the internal documents folder, still gets a behaviour but with its default error
    /// shown. The behaviour restores its last session state before being stored in m_annotation.
    /// </summary>
    private void CreateGameObjectForAnnotations(DocumentType docType)
    {
        bool showDefaultError = false;

        string InternalDocumentAbsolutePath = Path.Combine(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(), m_categoryId.Split(AnnotationWithOptionalTextBehaviour.GetSeparator())[1]);
        if (!IsInsideFolder(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(), InternalDocumentAbsolutePath) || !File.Exists(InternalDocumentAbsolutePath))
        {
            showDefaultError = true;
            Debug.LogWarning("[RvAnnotation3DItem : CreateGameObjectForAnnotations] The file : " + InternalDocumentAbsolutePath + " was not found, maybe it was manually deleted by a user ?.");
        }

        AnnotationImportedDocument annotationImportedDocument = AnnotationImportedDocument.Create(m_categoryId, GetPosition(), m_metadataSet, docType, showDefaultError);
        annotationImportedDocument.Item = (this);
        annotationImportedDocument.RecoverDocumentLastSessionState();
        this.m_annotation = annotationImportedDocument;
    }

    /// <summary>
    /// Configures the game object built by CreateGameObjectFor. The component taken from it must be
    /// the same object stored in m_annotation; otherwise only a warning is logged and the colliders
    /// are left unchanged. When it matches, colliders are enabled only if the item is not locked.
    /// </summary>
    public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
    {
        Annotation annotation;
        if (m_categoryId.EndsWith(".wav"))
        {
            AnnotationAudioBehavior component = toSet.GetComponent<AnnotationAudioBehavior>();
            annotation = component;
            // The audio clip comes from the item's path and is placed at the item's position.
            component.SetAudioClipPath(m_categoryId);
            component.SetAudioClipTransform(GetPosition());
        }
        else if (getMetadata("ticket") != null && getMetadata("ticket").Equals("True"))
        {
            annotation = toSet.GetComponent<TicketBehaviour>();
        }
        else if (getMetadata(IMPORTED_IMAGE_KEY) != null && getMetadata(IMPORTED_IMAGE_KEY).Equals("True"))
        {
            FillGameObjectForAnnotations(out annotation, ref toSet, DocumentType.Image);
        }
        else if (getMetadata(IMPORTED_PDF_KEY) != null && getMetadata(IMPORTED_PDF_KEY).Equals("True"))
        {
            FillGameObjectForAnnotations(out annotation, ref toSet, DocumentType.Pdf);
        }
        else if (getMetadata(IMPORTED_VIDEO_KEY) != null && getMetadata(IMPORTED_VIDEO_KEY).Equals("True"))
        {
            FillGameObjectForAnnotations(out annotation, ref toSet, DocumentType.Video);
        }
        else
        {
            AnnotationWithOptionalTextBehaviour component = toSet.GetComponent<AnnotationWithOptionalTextBehaviour>();
            annotation = component;
            // The item's name is shown as the annotation text before the placement metadata is
            // applied.
            component.SetAnnotationText(Name);
            ReadMetadata(component);
        }

        if (ReferenceEquals(annotation, m_annotation))
        {
            annotation.SetAllCollidersEnabled(!Locked);
        }
        else
        {
            Debug.LogWarning("annotation " + Name + " seems to have been broken");
        }
    }

    /// <summary>
    /// Same setup as the text case plus the document type; the out parameter hands the component
    /// back so the caller can compare it with m_annotation.
    /// </summary>
    private void FillGameObjectForAnnotations(out Annotation annotation, ref GameObject toSet, DocumentType docType)
    {
        AnnotationImportedDocument annotationImportedDocument = toSet.GetComponent<AnnotationImportedDocument>();
        annotationImportedDocument.SetAnnotationText(Name);
        annotationImportedDocument.SetDocumentType(docType, false);
        annotation = annotationImportedDocument;
        ReadMetadata(annotationImportedDocument);
    }

    private void ReadMetadata(AnnotationWithOptionalTextBehaviour annotationWithOptionalTextBehaviour)
    {
        // Unity's bool conversion also treats a destroyed component as false, so nothing is
        // applied then.
        if (!annotationWithOptionalTextBehaviour)
        {
            return;
        }

        var oldKeyValue = getMetadata(OLD_FACE_USER_KEY);
        if (oldKeyValue != null)
        {
            float angle = 0;
            bool doFaceUser = false;
            // Examples for the old key: "45" parses as an angle with facing off; "True" keeps
            // facing off with angle 0; any other string, such as "False", turns facing on; a
            // non-string value also turns facing on.
            string s = oldKeyValue as string;
            if (s != null)
            {
                const NumberStyles styles = NumberStyles.Float;
                if (float.TryParse(s, styles, CultureInfo.InvariantCulture, out angle))
                {
                    doFaceUser = false;
                }
                else
                {
                    doFaceUser = s != true.ToString();
                }
            }
            else
            {
                doFaceUser = true;
            }

            annotationWithOptionalTextBehaviour.SetFacingToPlayer(doFaceUser, angle);
            return;
        }

        string lockedVerticality = getMetadata(LOCKED_VERTICALITY_KEY) as string;
        if (lockedVerticality != null)
        {
            const NumberStyles styles = NumberStyles.Float;
            float verticality = 0f;
            // Invariant culture makes "1.5" parse the same on any machine locale.
            if (float.TryParse(lockedVerticality, styles, CultureInfo.InvariantCulture, out verticality))
            {
                annotationWithOptionalTextBehaviour.SetLockedVerticality(verticality);
            }
            else
            {
                Debug.LogError("[RvAnnotation] Error while reading lockedVerticality metadata key :: value is " + lockedVerticality);
            }
        }

        string lockedRotation = getMetadata(LOCKED_ROTATION_KEY) as string;
        if (lockedRotation != null)
        {
            Quaternion rotation = Quaternion.identity;
            SerializableQuaternion serializableRotation = new SerializableQuaternion(lockedRotation);
            rotation = serializableRotation.ToQuaternion();
            // An all-zero quaternion is treated as a parse failure; it is logged and no rotation
            // is applied.
            if (rotation.x == 0 && rotation.y == 0 && rotation.z == 0 && rotation.w == 0)
            {
                Debug.LogError("[RvAnnotation] Error while reading lockedRotation metadata key :: value is " + lockedRotation);
                return;
            }
            annotationWithOptionalTextBehaviour.SetLockedRotation(rotation);
        }
    }

    /// <summary>
    /// Returns path of the document appended to the current InternalDocument folder path of the current session.
    /// </summary>
    /// <returns></returns>
    public string GetPathInInternalDocuments()
    {
        // Same split rule as the upgrade: the path must contain the separator, and its second part
        // is the file name.
        return Path.Combine(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(), m_categoryId.Split(AnnotationWithOptionalTextBehaviour.GetSeparator())[1]);
    }

    public void SetResFile(VsResourcesFile res)
    {
        // The resource file is only stored here and returned by GetResFile.
        this.m_resourcesFile = res;
    }

    public VsResourcesFile GetResFile()
    {
        return this.m_resourcesFile;
    }
}
