/*
 * Holds a major.minor.patch version with an optional nickname, patch note and date, and records
 * versions as JSON files in a shared versioning directory, one file per major.minor line.
 * AddToVersionFile reads the file named from "Major.Minor.x", adds the version, sorts the list and
 * rewrites the file. CheckLastVersionInFile scans every file and keeps the highest last entry.
 * AllVersionsSerializer and VersionSerializer are the JsonUtility shapes of those files. They
 * store versions as strings, and ReadVersion parses those strings back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using VS.Util;

namespace Script.General
{
	[Serializable]
	public class ViSuVersion : IComparable
	{
		/// <summary>
		/// Files here are named "ViSu_v" plus GenerifyForFileNaming, for example ViSu_v1.4.x.
		/// </summary>
		private static readonly string PATH_TO_VERSION_FILE = @"\\203.0.113.10\base\VR\Versioning";

		public int         Major     { get; }
		public int         Minor     { get; }
		public int         Patch     { get; private set; }
		public string      Nickname  { get; }
		public string      PatchNote { get; private set; }
		/// <summary>
		/// Nullable; VersionSerializer uses the current time when it is null.
		/// </summary>
		public DateTime?   Date      { get; set; }

		private ViSuVersion() { }

		public ViSuVersion(int major, int minor, int patch, string nickname = "")
		{
			Major    = major;
			Minor    = minor;
			Patch    = patch;
			Nickname = nickname;
		}

		/// <summary>
		/// Reads no nickname: "1.2.3-beta" fails on "3-beta" and, like "1.2", ends up as 0.0.0 with
		/// the error logged.
		/// </summary>
		public ViSuVersion(string version)
		{
			try
			{
				var numbers = version.Split('.');
				Major = int.Parse(numbers[0], NumberStyles.Any, CultureInfo.InvariantCulture);
				Minor = int.Parse(numbers[1], NumberStyles.Any, CultureInfo.InvariantCulture);
				Patch = int.Parse(numbers[2], NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				Major = 0;
				Minor = 0;
				Patch = 0;
			}
		}

		public       void   SetPatchNote(string note) => PatchNote  = note;
		public       void   AddToPatchNote(string note) => PatchNote += note;

		public override string ToString()
		{
			if (string.IsNullOrEmpty(Nickname))
				return $"{Major}.{Minor}.{Patch}";

			return $"{Major}.{Minor}.{Patch}-{Nickname}";
		}

		public string GenerifyForFileNaming()
		{
			// 1.4.7 gives "1.4.x", so all patches of a minor line share one file.
			return $"{Major}.{Minor}.x";
		}

		private static ViSuVersion ReadViSuVersion(VersionSerializer versionSerialized)
		{
			string     version    = versionSerialized.Version;
			string     date       = versionSerialized.Date;
			string     patchNote  = versionSerialized.PatchNote;
			ViSuVersion retVersion = ReadVersion(version);

			// An exception here, such as an unparsable date, reaches ParseVersionFile, whose catch
			// makes the whole file read as null.
			retVersion.Date      = DateTime.Parse(date);
			retVersion.PatchNote = patchNote;
			return retVersion;
		}

		public static ViSuVersion ReadVersion(string version)
		{
			try
			{
				// "2.1.0-rc" gives 2, 1, 0 and nickname "rc"; with "1.2.3-a-b" only "a" is kept.
				// Unlike the string constructor, a failure returns null rather than 0.0.0.
				var versionSeg = version.Split('-');
				var numbers = versionSeg[0].Split('.');
				if (versionSeg.Length > 1)
					return new ViSuVersion(int.Parse(numbers[0], NumberStyles.Any, CultureInfo.InvariantCulture),
										   int.Parse(numbers[1], NumberStyles.Any, CultureInfo.InvariantCulture),
										   int.Parse(numbers[2], NumberStyles.Any, CultureInfo.InvariantCulture),
										   versionSeg[1]);
				else
					return new ViSuVersion(int.Parse(numbers[0], NumberStyles.Any, CultureInfo.InvariantCulture),
										   int.Parse(numbers[1], NumberStyles.Any, CultureInfo.InvariantCulture),
										   int.Parse(numbers[2], NumberStyles.Any, CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return null;
			}
		}


		/// <summary>
		/// Get the last version of the last file
		/// </summary>
		/// <returns></returns>
		public static ViSuVersion CheckLastVersionInFile()
		{
			// Every file is read and the highest version among them is taken as the newest. The
			// last entry inside each file is taken as its latest version, which relies on
			// AddToVersionFile keeping each file sorted.
			var fileDirInfo = GetVersionDir();

			// Null when the directory is missing or holds no files.
			if (fileDirInfo == null || fileDirInfo.Length < 1)
				return null;

			ViSuVersion version = null;
			foreach (var file in fileDirInfo)
			{
				var allVersionsInFile = ParseVersionFile(file);
				// The null-conditional skips files that ParseVersionFile reports as empty or
				// unreadable.
				var last              = allVersionsInFile?[allVersionsInFile.Count - 1];
				if (last != null && (version == null || last.CompareTo(version) > 0))
					version = last;
			}
			return version;
		}

		/// <summary>
		/// Add a Version to a json file that contains all the Versions
		/// </summary>
		/// <param name="version"></param>
		public static void AddToVersionFile(ViSuVersion version)
		{
			var genericName = version.GenerifyForFileNaming();

			// A missing or empty file starts an empty list. An existing file that cannot be read
			// is left untouched.
			var versions = ReadVersionFile(genericName);
			if (versions == null)
			{
				var existing = new FileInfo(Path.Combine(PATH_TO_VERSION_FILE, "ViSu_v" + genericName));
				if (existing.Exists && existing.Length > 0)
				{
					Debug.LogError("[Version] Existing version file could not be read; not overwriting it.");
					return;
				}
				versions = new List<ViSuVersion>();
			}

			// Sort uses CompareTo, and adding the same version twice stores two entries.
			versions.Add(version);
			versions.Sort();
			var json = JsonUtility.ToJson(new AllVersionsSerializer(versions), true);


			WriteVersionFile(genericName, json);
		}

		/// <summary>
		/// Read the file of the generic version
		/// </summary>
		/// <param name="genericName"></param>
		/// <returns></returns>
		private static List<ViSuVersion> ReadVersionFile(string genericName)
		{
			var fileDirInfo = GetVersionDir();
			if (fileDirInfo == null)
				return null;

			foreach (var file in fileDirInfo)
			{
				// The first file, in GetFiles order, whose name contains the generic name is used.
				if (file.Name.Contains(genericName))
				{
					return ParseVersionFile(file);
				}
			}

			Debug.Log("[Version] No file for specified version.");
			return null;
		}

		private static FileInfo[] GetVersionDir()
		{
			var directory = new DirectoryInfo(PATH_TO_VERSION_FILE);
			if (directory.Exists == false && directory.IsDirectory() == false)
			{
				Debug.LogError("[Version] No version directory exists!");
				return null;
			}

			return directory.GetFiles();
		}

		private static List<ViSuVersion> ParseVersionFile(FileInfo file)
		{
			try
			{
				using (var   sr   = file.OpenText())
				{
					var myJsonStr = sr.ReadToEnd();
					// An empty file gives null, the same as an unreadable one, which is why
					// AddToVersionFile checks the file's length.
					if (myJsonStr == "")
						return null;
					var container = JsonUtility.FromJson<AllVersionsSerializer>(myJsonStr);
					return container.AllVersions.ConvertAll(ReadViSuVersion);
				}
			}
			catch (Exception e)
			{
				Debug.LogError($"[Version] + {e}");
				return null;
			}
		}

		private static void WriteVersionFile(string genericVersion, string jsonedFile)
		{
			try
			{
				// CreateText replaces the whole file, so the list passed in must already hold
				// every earlier entry.
				using (var sw = File.CreateText(Path.Combine(PATH_TO_VERSION_FILE, "ViSu_v" + genericVersion)))
				{
					sw.Write(jsonedFile);
				}
			}
			catch (IOException e)
			{
				Debug.LogError($"[VERSION] Can't write version {e}");
			}
		}

		/// <summary>
		/// The magnitude tells which part differs (1 major, 2 minor, 3 patch) and the sign tells
		/// the order: 1.2.0 against 1.3.5 gives -2. A null or non-ViSuVersion argument throws.
		/// </summary>
		public int CompareTo(object otherVersion)
		{
			if (otherVersion is ViSuVersion v)
			{
				if (Major > v.Major)
					return 1;
				if (Major < v.Major)
					return -1;
				if (Minor > v.Minor)
					return 2;
				if (Minor < v.Minor)
					return -2;
				if (Patch > v.Patch)
					return 3;
				if (Patch < v.Patch)
					return -3;
				if (Patch == v.Patch)
					return 0;
			}

			throw new NotImplementedException();
		}

		public void IncrementVersion()
		{
			// Only Patch changes; Major and Minor are never carried over.
			Patch++;
		}
	}

	//* SERIALIZER




	[Serializable]
	public struct AllVersionsSerializer
	{
		public List<VersionSerializer> AllVersions;

		public AllVersionsSerializer(List<ViSuVersion> viSuVersions)
		{
			var serializers = new List<VersionSerializer>();
			// ToString includes the nickname, which ReadVersion restores on reading.
			viSuVersions.ForEach(ver => { serializers.Add(new VersionSerializer(ver.ToString(), ver.PatchNote, ver.Date)); });

			AllVersions = serializers;
		}
	}

	[Serializable]
	public struct VersionSerializer
	{
		public string Version;
		public string Date;
		public string PatchNote;

		public VersionSerializer(string version, string note, DateTime? date)
		{
			Version   = version;
			// This assigns the parameter, not a field. The current-culture short date and time
			// drop the seconds and are read back with DateTime.Parse.
			date      = date ?? DateTime.Now;
			Date      = date.Value.ToShortDateString() + " " + date.Value.ToShortTimeString();
			PatchNote = note;
		}
	}
}
