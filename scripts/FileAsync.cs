/*
 * Async versions of common file operations. The byte methods open FileStreams through OpenRead and
 * OpenWrite, with async I/O enabled and a 16534-byte buffer. The text methods use UTF-8 when no
 * encoding is given, and WriteAllText encodes the string and passes the bytes to WriteAllBytes.
 * OpenRead and OpenWrite hand their streams to the caller, who must dispose them; the other
 * methods dispose their own streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

public static class FileAsync
{
    private const int BUFFER_SIZE = 16534;

    public static FileStream OpenRead(string path)
    {
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, true);
    }

    public static FileStream OpenWrite(string path)
    {
        // FileMode.Create truncates an existing file, and FileShare.None blocks any other open
        // while it is written.
        return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true);
    }

    public static async Task<byte[]> ReadAllBytes(string path)
    {
        using (var fs = OpenRead(path))
        {
            // The buffer size comes from the file length at open time. If the stream ends early,
            // the trailing bytes stay zero.
            byte[] buff = new byte[fs.Length];
            // A single ReadAsync may return fewer bytes than asked, so reads repeat until buff is
            // full or the stream ends.
            int offset = 0;
            int read;
            while (offset < buff.Length && (read = await fs.ReadAsync(buff, offset, buff.Length - offset)) > 0)
            {
                offset += read;
            }
            return buff;
        }
    }

    public static async Task WriteAllBytes(string path, byte[] bytes)
    {
        // The null checks throw before any file is created or truncated; the parameter name is
        // passed as the exception message.
        if(path == null)
        {
            throw new ArgumentException("Path");
        }
        if (bytes == null)
        {
            throw new ArgumentException("bytes");
        }
        using (var fs = OpenWrite(path))
        {
            await fs.WriteAsync(bytes, 0, bytes.Length);
        }
    }

    public static async Task<string> ReadAllText(string path, Encoding encoding = null)
    {
        encoding = encoding ?? Encoding.UTF8;
        using (var reader = new StreamReader(path, encoding))
        {
            return await reader.ReadToEndAsync();
        }
    }

    public static async Task WriteAllText(string path, string contents, Encoding encoding = null)
    {
        encoding = encoding ?? Encoding.UTF8;
        await WriteAllBytes(path, encoding.GetBytes(contents));
    }

    public static async Task<string[]> ReadAllLines(string path, Encoding encoding = null)
    {
        encoding = encoding ?? Encoding.UTF8;
        List<string> lines = new List<string>();
        using (var reader = new StreamReader(path, encoding))
        {
            string line;
            // ReadLineAsync returns null at the end of the stream and drops line terminators, so
            // an empty file gives an empty array.
            while ((line = await reader.ReadLineAsync()) != null)
            {
                lines.Add(line);
            }
        }
        return lines.ToArray();
    }

    public static async Task Copy(string sourceFileName, string destFileName)
    {
        // File.Open without a FileAccess argument opens the source for read/write, and File.Create
        // overwrites the destination.
        using (FileStream sourceStream = File.Open(sourceFileName, FileMode.Open))
        {
            using (FileStream destinationStream = File.Create(destFileName))
            {
                await sourceStream.CopyToAsync(destinationStream);
            }
        }
    }

    public static async Task Move(string sourceFileName, string destFileName)
    {
        using (FileStream sourceStream = File.Open(sourceFileName, FileMode.Open))
        {
            using (FileStream destinationStream = File.Create(destFileName))
            {
                await sourceStream.CopyToAsync(destinationStream);
            }
        }
        // The source is deleted only after both streams have closed, so it remains if the copy
        // throws.
        File.Delete(sourceFileName);
    }
}
