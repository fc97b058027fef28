/*
 * Reads an MSL structure. ReadFileHeader checks a leading 32-bit signature, then parses node trees
 * into the static m_root until the reader reports it is finished. All file names resolve to
 * A_24.mss, and data reading throws NotImplementedException. Each block rebuilds the static
 * m_root, so only the last parsed tree stays reachable, and every instance shares it.
 */
using Script.Pov.IO.MslImport;
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using ViSuSerializing;


public class Msl_Parser : RvSpatialIndexingPointGroupFormat
{
    protected static int MSL_SIGNATURE = 1297304577; // (77, 83, 76, 1)
    protected static long MSS_MAX_FILE_SIZE = 2147483648L;

    public static MslNode m_root;

    public override string GetMainHeaderFileName()
    {
        // The name has no {0} placeholder, so formatting it with "0" returns A_24.mss unchanged.
        return String.Format(GetIndexFileName(), "0");
    }

    public override string GetIndexFileName()
    {
        return "A_24.mss";
    }

    public override string GetDataFileName()
    {
        return GetIndexFileName();
    }

    [Obsolete]
    public override string FileExtension()
    {
        return "mso";
    }

    public override string GetRawFlatExt()
    {
        return "msr";
    }

    [Obsolete]
    public override int HeaderSize()
    {
        return 0;
    }


    public override bool ReadFileHeader(BinaryReaderFromJava buff, RvOctreeVisitor loadInfo)
    {
        // ReadSig either returns true or throws, so a mismatched signature stops parsing with an
        // IOException.
        ReadSig(buff);
        while (!buff.IsFinished)
        {

            if (!ReadBlockMss(buff))
                return false;
        }
        return true;
    }

    private static bool ReadSig(BinaryReaderFromJava buff)
    {
        try
        {
            int @in = buff.ReadInt32();
            if (@in != MSL_SIGNATURE)
            {
                throw new IOException("The OCX1 file signature (" + MSL_SIGNATURE + " doesn't match Read: " + @in);
            }

            return true;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public bool ReadBlockMss(BinaryReaderFromJava buffIn)
    {

        try
        {
            m_root = new MslNode(null, new RootMslPayload());
            m_root.SerializeSelfRecursive(buffIn);
            return true;
        }
        catch (Exception e)
        {
            // The original exception's text, type and stack survive only inside the message, and
            // the thrown type becomes Exception. ReadBlockMss therefore never returns false.
            throw new Exception(e.ToString());
        }
    }


    public override void ReadData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo)
    {
        throw new NotImplementedException();
    }

    public override long GetMaxFileSize()
    {
        return MSS_MAX_FILE_SIZE;
    }
}
