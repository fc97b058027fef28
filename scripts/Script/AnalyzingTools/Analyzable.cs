namespace Script.AnalyzingTools
{
    /// <summary>
    /// The steps of a 3D model load that a Model3dLoaderAnalyzer measures: the Number* entries
    /// count what was walked, the *Time entries add up the time spent in each step.
    /// </summary>
    public enum Analyzable
    {
        GlobalImportTime,
        ReadHeaderTime,
        ReadGroupInfoTime,
        ParseBinaryTime,
        PrepareReadBinaryTime,
        ReadBinaryTime,
        OtherThanParsingBinaryImportTime,
        FindLiveClassInStreamTime,
        InstantiationItemInfoTime,
        CreateInstanceTime,
        CreatingItemInstanceTime,
        OtherThanCreatingItemInstanceTime,
        RealCreateItemTime,
        ReadingGenericBinaryTime,
        ReadingSpecificBinaryTime,
        SetChildrenInfoTime,
        SetFatherGroupInfoTime,
        NumberOfGroups,
        NumberOfItems,
        WalkAndCreateTime,
        RvGenericBoxSpecificTime,
        RvGenericCylinderSpecificTime,
        RvSphereItemSpecificTime,
        RvAnnotation3dItemSpecificTime,
        RvLineItemTime,
        RvRFItemSpecificTime,
        RvSnapshotItemTime,
        RvMeshItemSpecificTime,
        RvMeshItemCreateAndCompileTime,
        RvMeshItemDictionaryFilling,
        RvMeshItemDictionaryParsing,
        RvMeshItemReadAndSetMatrixTime,
        RvMeshItemReadFormat,
        RvMeshItemReadGroupsAndFaces,
        RvMeshItemReadMaterial,
        RvMeshItemReadNormals,
        RvMeshItemReadTextureCoords,
        RvMeshItemReadVertices,
        VsImportItemSpecificDateTime
    }
}
