/*
 * Turns an item record in a binary stream into a live item object. tryToInstantiate first has
 * findLiveClassInStream read a leading 32-bit class id and map it to a factory delegate. It then
 * calls createItemInstance_rv3d, which invokes that factory and has the new item prepare and read
 * its own body from the same reader. The reader position is the shared state, so the id must be
 * consumed before the body is read. An optional analyzer times each phase, and null comes back for
 * an unknown id, a failed construction or a cancellation seen after the id read.
 */
using System;
using System.Threading;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.Creation;
using Script.Segmentation;
using Script.Util;
using ViSuSerializing;
using UnityEngine;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.GalmeNoAPI;
using Script.ViSuAPI;

/// <summary>
/// Holds no state: every member is static and works only on the reader and parameters passed in.
/// </summary>
public class RvDEItemLegacyManager
{
    /// <summary>
    /// Reads exactly one Int32 at the reader's current position and leaves the reader at the start
    /// of the item body, which readBinary consumes later. It returns null only for a null reader;
    /// an unrecognised id still produces an info object, just with a null constructor.
    /// </summary>
    private static RvDEItemInfo findLiveClassInStream(BinaryReaderFromJava dis)
    {
        if (dis == null)
        {
            return null;
        }
        // -1 is kept when the read throws; it matches no case below, so a failed read falls to
        // default and ends as the "constructor is null" error in tryToInstantiate.
        int ci_id = -1;
        try
        {
            ci_id = dis.ReadInt32();
        }
        catch (System.Exception)
        {
            Debug.Log("Couldn't Read class id ");
        }

        // The id is stored even when it is not recognised, so the returned info always carries
        // what was actually read.
        var itemInfo = new RvDEItemInfo
        {
            itemClassId = ci_id
        };
        // Each case stores a lambda rather than an object, so nothing is built until
        // createItemInstance_rv3d invokes it; supporting another item type means adding its id and
        // factory here.
        switch (ci_id)
        {
            case 1002:
                itemInfo.constructor = () => new RvSnapshotItem();
                break;
            case 1004:
                itemInfo.constructor = () => new RvCameraItem();
                break;
            case 2001:
                itemInfo.constructor = () => new VsImportItem();
                break;
            case 2002:
                itemInfo.constructor = () => new VsDeSegmentationItem();
                break;
            case 2003:
                itemInfo.constructor = () => new RvDEStrokeItem();
                break;
            case 2004:
                itemInfo.constructor = () => new RvDEFormationItem();
                break;
            case 2006:
                itemInfo.constructor = () => new RvDESensorItem();
                break;
            case 2007:
                itemInfo.constructor = () => new RvDESignalItem();
                break;
            case 2008:
                itemInfo.constructor = () => new RvDECameraItem();
                break;
            case 2009:
                itemInfo.constructor = () => new RvAudioSourceItem();
                break;
            case 2010:
                itemInfo.constructor = () => new RvDELightItem();
                break;
            case 2011:
                itemInfo.constructor = () => new RvAleaCameraItem();
                break;
            case 2012:
                itemInfo.constructor = () => new RvAleaFireItem();
                break;
            case 2013:
                itemInfo.constructor = () => new RvAleaLightItem();
                break;
            case 2014:
                itemInfo.constructor = () => new RvAleaSignalItem();
                break;
            case 2015:
                itemInfo.constructor = () => new RvAleaSoundItem();
                break;
            case 3105:
                itemInfo.constructor = () => new RvLineItem();
                break;
            case 3201:
                itemInfo.constructor = () => new RvPointItem();
                break;
            case 3202:
                itemInfo.constructor = () => new RvAnnotation3DItem();
                break;
            case 3203:
                itemInfo.constructor = () => new RvPhotoItem();
                break;
            case 3204:
                itemInfo.constructor = () => new RvTextAreaItem();
                break;
            case 3305:
                itemInfo.constructor = () => new RvTrackTemplateItem();
                break;
            case 3404:
                itemInfo.constructor = () => new RvPointCloudItem();
                break;
            case 3405:
                itemInfo.constructor = () => new RvPointCloudSphereItem();
                break;
            case 3406:
                itemInfo.constructor = () => new RvPointCloudTopViewItem();
                break;
            case 3407:
                itemInfo.constructor = () => new RvPointCloudLineTopViewItem();
                break;
            case 3408:
                itemInfo.constructor = () => new RvSphereItem();
                break;
            case 3410:
                itemInfo.constructor = () => new RvCircularTorusItem();
                break;
            case 3412:
                itemInfo.constructor = () => new RvRectangularTorusItem();
                break;
            case 3413:
                itemInfo.constructor = () => new RvGenericConeItem();
                break;
            case 3414:
                itemInfo.constructor = () => new RvDishItem();
                break;
            case 3416:
                itemInfo.constructor = () => new RvMeshItem();
                break;
            case 3418:
                itemInfo.constructor = () => new RvPyramidItem();
                break;
            case 3419:
                itemInfo.constructor = () => new RvGenericExtrudedPolygonItem();
                break;
            case 3424:
                itemInfo.constructor = () => new RvGenericTubeItem();
                break;
            case 3425:
                itemInfo.constructor = () => new RvRFItem();
                break;
            case 3430:
                itemInfo.constructor = () => new RvGenericCylinderItem();
                break;
            case 3431:
                itemInfo.constructor = () => new RvGenericBoxItem();
                break;
            case 3501:
                itemInfo.constructor = () => new RvPlatineAncrageItem();
                break;
            case 3502:
                itemInfo.constructor = () => new RvHoleItem();
                break;
            case 3503:
                itemInfo.constructor = () => new RvCoupleRailItem();
                break;
            case 10001:
                itemInfo.constructor = () => new RvClashElement();
                break;
            // Ids not listed, including the -1 read-failure fallback, leave no factory.
            default:
                itemInfo.constructor = null;
                break;
        }

        return itemInfo;
    }

    /// <summary>
    /// Runs the two phases in order, the id read and then construction plus body read, bracketing
    /// each with its analyzer counter. It returns null on cancellation or an unknown id. If the
    /// factory itself fails, the info is still returned, but with a null item, so callers must
    /// check both.
    /// </summary>
    public static RvDEItemInfo tryToInstantiate(RvDEItemInstanceParam instanceParam, CancellationToken cancellationToken, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        var inputData = instanceParam.inputData;
        var itemInfo = new RvDEItemInfo();

        //recuperation du itemClass à partir stream dataInputStream
        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.StartCounting(Analyzable.FindLiveClassInStreamTime);
        }

        // The type test is false for null input, so findLiveClassInStream's null branch is never
        // hit from here; for any other input type the fresh info built above is used unchanged.
        if (inputData is BinaryReaderFromJava)
        {
            itemInfo = findLiveClassInStream((BinaryReaderFromJava)inputData);
        }

        // Cancellation is polled only once here, after the class id has been consumed; the token
        // is also passed on into construction and readBinary.
        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.EndCounting(Analyzable.FindLiveClassInStreamTime);
        }

        //instance en memoire
        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.StartCounting(Analyzable.RealCreateItemTime);
        }

        // The RealCreateItemTime counter is closed before this early return so the analyzer is not
        // left with an open interval.
        if (itemInfo.constructor == null)
        {
            if (loaderAnalyzer != null)
            {
                loaderAnalyzer.EndCounting(Analyzable.RealCreateItemTime);
            }
            DebugUtil.Log(LogType.Error, "[Item] On instantiation : constructor is null");
            return null;
        }

        // May store null when the factory throws or returns null; the info object is returned
        // anyway.
        itemInfo.item = createItemInstance_rv3d(itemInfo, instanceParam, cancellationToken, loaderAnalyzer);

        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.EndCounting(Analyzable.RealCreateItemTime);
        }

        return itemInfo;
    }

    //创建inputstream流中描述的具体item
    private static RvDEItem createItemInstance_rv3d(RvDEItemInfo itemClass, RvDEItemInstanceParam instanceParam, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // The order is fixed: construct, then PrepareRead with the whole parameter set, then
        // readBinary on the stream positioned just after the class id.
        var inputData = instanceParam.inputData;
        var bHydrate = instanceParam.bHydrate;
        var versionId = instanceParam.versionId;
        var format = instanceParam.format;
        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.StartCounting(Analyzable.CreateInstanceTime);
        }
        RvDEItem item = null;
        try
        {
            // Exceptions thrown by the factory are logged and swallowed; the null item then makes
            // this method return null.
            item = itemClass.constructor();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        if (item == null)
        {
            return null;
        }

        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.EndCounting(Analyzable.CreateInstanceTime);
        }

        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.StartCounting(Analyzable.PrepareReadBinaryTime);
        }
        item.PrepareRead(instanceParam);
        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.EndCounting(Analyzable.PrepareReadBinaryTime);
        }

        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.StartCounting(Analyzable.ReadBinaryTime);
        }
        // The cast throws InvalidCastException if inputData is a non-null object of another type;
        // the three false flags and the empty string are passed as fixed arguments.
        item.readBinary((BinaryReaderFromJava)inputData, versionId, format, false, false, false, "", cancellationToken, loaderAnalyzer);
        if (loaderAnalyzer != null)
        {
            loaderAnalyzer.EndCounting(Analyzable.ReadBinaryTime);
        }

        return item;
    }
}
