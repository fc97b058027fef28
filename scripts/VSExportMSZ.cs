using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Script._3DModelDisplay;
using UnityEngine;
using ViSuSerializing;

/// <summary>
/// Writes a group tree of items as the survey model file that VSImportMSZ reads: the header,
/// every group, then every item that can be written, each with its own write method, in the
/// "complete" v1.3 layout (the light one leaves out the metadata that annotations are made of; v1.1
/// has no eye for a point of interest and leaves out an annotation's position). A .msz/.vsz file is a zip holding one .msb entry; a .msb file is the
/// raw stream.
/// </summary>
public class VSExportMSZ
{
    /// <summary>Date format of the session groups, folders and files.</summary>
    public const string DATE_FORMAT = "yyyy-MM-dd";

    private const string VERSION = "v1.3";

    private readonly RvDEItemGroup m_group;

    public VSExportMSZ(RvDEItemGroup group)
    {
        m_group = group;
    }

    /// <summary>Returns false, after logging why, when the file could not be written.</summary>
    public bool SaveToFile(FileInfo file)
    {
        try
        {
            using MemoryStream msb = new MemoryStream();
            WriteMsb(new RvBinaryWriterToJava(msb));
            file.Directory?.Create();
            if (file.Extension.ToLower() == ".msb")
            {
                File.WriteAllBytes(file.FullName, msb.ToArray());
                return true;
            }
            using FileStream output = new FileStream(file.FullName, FileMode.Create, FileAccess.Write);
            using ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create);
            using Stream entry = archive.CreateEntry(Path.GetFileNameWithoutExtension(file.Name) + ".msb").Open();
            msb.Position = 0;
            msb.CopyTo(entry);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"[VSExportMSZ] Couldn't save {file.FullName}: {e}");
            return false;
        }
    }

    private void WriteMsb(RvBinaryWriterToJava w)
    {
        string format = VSImportMSZ.FORMAT_COMPLETE;
        w.Write(VERSION);
        w.Write("");                                   // project name
        w.Write("");                                   // project id
        w.Write(m_group.getId());
        w.Write(m_group.Name ?? "");
        w.Write(ExtendingColor.ToSystem(m_group.color()));
        w.Write("");                                   // share user
        w.Write(Environment.UserName);
        w.Write(DateTime.Now.ToString(DATE_FORMAT));
        w.Write("internal format=" + format);

        List<RvDEItemGroup> groups = new List<RvDEItemGroup>();
        List<RvDEItem> items = new List<RvDEItem>();
        Collect(m_group, groups, items);

        w.Write(groups.Count);
        foreach (RvDEItemGroup group in groups)
            group.WriteBinary(w, VERSION, format);

        w.Write(true);
        w.Write(items.Count);
        foreach (RvDEItem item in items)
            item.writeBinary(w, VERSION, format);
    }

    private static void Collect(RvDEItemGroup group, List<RvDEItemGroup> groups, List<RvDEItem> items)
    {
        groups.Add(group);
        foreach (RvDEItem item in group.GetItems())
        {
            if (item.IsWritableInMSZ()) items.Add(item);
            else Debug.LogWarning($"[VSExportMSZ] {item.Name} ({item.GetType().Name}) can't be exported, it is left out");
        }
        foreach (RvDEItemGroup subGroup in group.GetSubGroups())
            Collect(subGroup, groups, items);
    }
}
