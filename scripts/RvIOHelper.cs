/*
 * Loads a byte range from a plain or gzip-compressed file into a new array of the requested
 * length, and mostly logs read errors rather than throwing them.
 */
using System.IO.Compression;
using System.IO;
using System;
using UnityEngine;

public class RvIOHelper
{


    public static byte[] binaryFile2byteBuffer(string completeFN, long begin, int length, bool bIsCompressed)
    {

        // A missing or unreadable file makes this constructor throw outside any try block, so that
        // exception reaches the caller.
        FileStream fileInputStream = new FileStream(completeFN, FileMode.Open, FileAccess.Read);

        if (fileInputStream == null)
        {
            return null;
        }

        byte[] data = null;
        data = new byte[length];

        try
        {
            if (!bIsCompressed)
            {
                fileInputStream.Position = begin;
                Script.Util.StreamUtil.ReadFully(fileInputStream, data, length);
            }
            else
            {
                using (GZipStream decompressionStream = new GZipStream(fileInputStream, CompressionMode.Decompress))
                {
                    try
                    {
                        // For compressed input, begin counts decompressed bytes, which cannot be
                        // seeked, so they are read and discarded in 4096-byte chunks. For example,
                        // begin 10000 reads 4096, 4096, then 1808 bytes. If the stream ends early,
                        // skipping stops.
                        long toSkip = begin;
                        byte[] skipBuffer = new byte[4096];
                        while (toSkip > 0)
                        {
                            int skipped = decompressionStream.Read(skipBuffer, 0, (int)Math.Min(skipBuffer.Length, toSkip));
                            if (skipped <= 0)
                                break;
                            toSkip -= skipped;
                        }
                        Script.Util.StreamUtil.ReadFully(decompressionStream, data, length);
                        // Returning here disposes the GZipStream, which also closes the file
                        // stream.
                        return data;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Couldn't uncompress file " + completeFN + " (this file will not be taken into consideration)");
                        Debug.LogError(e);
                        // A decompression failure returns null. An IOException on the plain path
                        // is only logged, and the allocated array is still returned.
                        data = null;
                    }

                }

            }

        }
        catch (IOException ioe)
        {

            Debug.Log(ioe);
        }

        try
        {
            fileInputStream.Close();

        }
        catch (IOException ioe)
        {
            Debug.Log(ioe);

        }
        return data;

    }



}
