// Stand-in for the outside file converter (a converter of many CAD formats, run by VSImporter as a Java program),
// which is not here. It takes the converter's arguments (-s <source> -d <destination>; the others are left) and
// converts an OBJ source into the destination in the program's own file layout, written by the program's own
// writer (VSExportMSZ): one group named after the file, holding a mesh part per object or group of the OBJ ('o'
// or 'g') that has faces (faces before either make a part named after the file). A .msz or .msb source is already
// in that layout: its stream, as the program's reader takes it out (VSImportMSZ), is zipped into the destination as
// the writer zips it. Any other format is not taken: nothing is written, so the program's check of the conversion
// finds no destination.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

public static class Program
{
    public static int Main(string[] args)
    {
        string source = null, destination = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "-s") source = args[i + 1];
            if (args[i] == "-d") destination = args[i + 1];
        }
        string extension = Path.GetExtension(source ?? "").ToLower();
        if (destination == null || !new[] { ".obj", ".msz", ".msb" }.Contains(extension) || !File.Exists(source))
        {
            Console.Error.WriteLine("[FileConverter] Only OBJ, MSZ and MSB files are converted here: nothing written for " + source);
            return 1;
        }
        if (extension != ".obj") return Rezip(source, destination);

        var group = new RvDEItemGroup { Name = Path.GetFileNameWithoutExtension(source) };
        var vertices = new List<System.Numerics.Vector3>();
        var parts = new Dictionary<string, ObjMeshItem>();
        ObjMeshItem part = null;
        string name = group.Name;
        foreach (string line in File.ReadLines(source))
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2) continue;
            if (words[0] == "v")
                vertices.Add(new System.Numerics.Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
            else if (words[0] == "o" || words[0] == "g")
                (part, name) = (null, string.Join(" ", words.Skip(1)));
            else if (words[0] == "f")
                (part ??= Part(group, parts, name)).AddFace(words.Skip(1).Select(corner => Index(corner, vertices.Count)), vertices);
        }
        return new VSExportMSZ(group).SaveToFile(new FileInfo(destination)) ? 0 : 1;
    }

    private static int Rezip(string source, string destination)
    {
        using Stream msb = VSImportMSZ.fileToStream(new FileInfo(source), false, 0);
        if (msb == null) return 1;
        using ZipArchive archive = ZipFile.Open(destination, ZipArchiveMode.Create);
        using Stream entry = archive.CreateEntry(Path.GetFileNameWithoutExtension(destination) + ".msb").Open();
        msb.CopyTo(entry);
        return 0;
    }

    private static ObjMeshItem Part(RvDEItemGroup group, Dictionary<string, ObjMeshItem> parts, string name)
    {
        if (!parts.TryGetValue(name, out ObjMeshItem part))
        {
            parts[name] = part = new ObjMeshItem { Name = name };
            group.addChild(part);
        }
        return part;
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // A corner is v, v/vt, v//vn or v/vt/vn; v counts from 1, or back from the last vertex read when negative.
    private static int Index(string corner, int count)
    {
        int index = int.Parse(corner.Split('/')[0], CultureInfo.InvariantCulture);
        return index < 0 ? count + index : index - 1;
    }
}
