/*
 * Builds one RvDEItem from a binary stream. The reader is wrapped in an RvDEItemInstanceParam with
 * hydration on, and RvDEItemLegacyManager.tryToInstantiate reads the item.
 */
using System.Threading;
using Script._3DModelDisplay;
using UnityEngine;
using Script.AnalyzingTools;
using Script.Util;
using ViSuSerializing;


public class RvDEItemHelper
{
    public static RvDEItem createItemInstanceBinary_rv3d(BinaryReaderFromJava dis, string versionId, string format, bool bKeepMeshes = false, CancellationToken cancellationToken = default(CancellationToken), Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        if (dis == null)
            return null;

        // A cancellation before reading returns null without consuming any data.
        if (cancellationToken.IsCancellationRequested) // Check for cancellation
            return null;

        RvDEItemInstanceParam itemInstanceParam =
            new RvDEItemInstanceParam(dis, true, versionId, format, bKeepMeshes);

        loaderAnalyzer?.StartCounting(Analyzable.InstantiationItemInfoTime);
        RvDEItemInfo itemInfo = RvDEItemLegacyManager.tryToInstantiate(itemInstanceParam, cancellationToken, loaderAnalyzer);

        // A null info logs an error and returns null.
        if (itemInfo == null)
        {
            DebugUtil.Log(LogType.Error, "createItemInstanceBinary_rv3d : Couldn't instantiate an ItemInfo.", null);
            return null;
        }

        loaderAnalyzer?.EndCounting(Analyzable.InstantiationItemInfoTime);

        // A missing constructor only logs a warning; whatever item the info holds is still
        // returned below, which may be null.
        if (itemInfo.constructor == null)
        {
            Debug.LogWarning("createItemInstanceBinary_rv3d : Couldn't Read object type!!!, itemClassId:"
                             + itemInfo.itemClassId
                             + " is not supported! Use the Mysurvey data preparer if you would like to process it"
            );
        }


        RvDEItem item = itemInfo.item;

        if (item != null)
        {
            return item;
        }

        return null;
    }
}
