using UnityEngine;
using static Script.AnalyzingTools.Analyzable;

namespace Script.AnalyzingTools
{
    /// <summary>
    /// Keys for timing and count measurements; the banners group which analyser reports each one.
    /// </summary>
    public enum Analyzable
    {
        //////////////SCENEANALYST Analyzable////////////////
        None, //Base value inteded for test purposes and some places when no analyzer mesure should be done
        /// <summary>
        /// These two are counts, not durations like the members ending in Time.
        /// </summary>
        NumberOfItems,
        NumberOfGroups,
        //////////////Contexts creation time Decomposition////////////////
        ContextsCreationTime,
        GameObjectsCreationTime,
        GameObjectsFillingTime,
        ItemDisplayAdapterTime,

        /////////////SCENEANALYST and PARSER Analyzable//////////
        WalkAndCreateTime,
        GlobalImportTime,
        OtherThanParsingBinaryImportTime,
        ParseBinaryTime,
        ReadHeaderTime,
        ReadGroupInfoTime,
        SetFatherGroupInfoTime,
        SetChildrenInfoTime,
        CreatingItemInstanceTime,
        OtherThanCreatingItemInstanceTime,
        InstantiationItemInfoTime,
        RealCreateItemTime,
        FindLiveClassInStreamTime,

        /// <summary>
        /// Values are implicit, so inserting a member shifts every later number; append new members
        /// if the numbers are stored anywhere.
        /// </summary>
        CreateInstanceTime,

        PrepareReadBinaryTime,
        ReadBinaryTime,
        ReadingGenericBinaryTime,
        ReadingSpecificBinaryTime,

        //////////////BINARY SPECIFIC TIME////////////////
        RvGenericBoxSpecificTime,
        RvGenericCylinderSpecificTime,
        RvMeshItemSpecificTime,
        RvSphereItemSpecificTime,
        RvAnnotation3dItemSpecificTime,
        RvLineItemTime,
        RvSnapshotItemTime,
        VsImportItemSpecificDateTime,
        RvRFItemSpecificTime,
       

        //////////////ReadingSpecificBinaryTime Decomposition////////////////
        RvMeshItemReadAndSetMatrixTime,
        RvMeshItemCreatePrimitiveTime,
        RvMeshItemCompilePrimitiveTime,
        RvMeshItemCreateAndCompileTime,
        RvMeshItemMaterialCreationTime,
        RvMeshItemTriangulationTime,

        //////////////RvMeshItem Decomposition////////////////
        RvMeshItemParsingIndexedGroupsTime,
        RvMeshItemDeindexationTime,
        RvMeshItemDictionaryParsing,
        RvMeshItemDictionaryFilling,
        RvMeshItemReadVertices,
        RvMeshItemReadTextureCoords,
        RvMeshItemReadNormals,
        RvMeshItemReadGroupsAndFaces,
        RvMeshItemReadMaterial,
        RvMeshItemReadFormat,
        RvMeshItemReverseArrays,
        RvMeshItemFacesNotStandard,
        RvMeshItemFacesStandard
    }
}
