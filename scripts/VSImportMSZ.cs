/*
 * Reads a survey model from a .msb file, or from the .msb entry inside a .msz or .vsz zip archive,
 * and rebuilds it as a tree of RvDEItemGroup nodes holding items. load runs LoadSynchronously on
 * the thread pool. LoadSynchronously opens a stream through fileToStream, parses it in
 * ParseObjectStreamBinary, then binds the items to any matching non-project resources file.
 * Parsing reads the header, the group records, the parent links and then the item records, in that
 * order, and reports progress along the way. With keepOpen, decompressed streams are cached in a
 * static list shared by every instance, so later reads of the same file can continue forward
 * instead of reopening the archive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using ViSuSerializing;
using System.Collections.Generic;
using System.Diagnostics;
using Script._3DModelDisplay.VsImportItem;
using Debug = UnityEngine.Debug;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.Segmentation;
using Script.Util;

public class VSImportMSZ
{
	/// <summary>
	/// Closes every stream kept for reuse and removes the entries from the list.
	/// </summary>
	public static void CloseAllStreams()
	{
		s_openFiles.ForEach(file => {
			file.stream?.Close();
		});
		s_openFiles.Clear();
	}

	/// <summary>
	/// Root of the rebuilt tree. ParseObjectStreamBinary replaces it with the group that has no
	/// known parent and returns it, and items whose group ID was not read are attached here.
	/// </summary>
	protected RvDEItemGroup m_highestLevelGroup = new RvDEItemGroup();
	/// <summary>
	/// Not assigned anywhere else in this class, so it stays empty; the embedding decision compares
	/// the header NAME against it.
	/// </summary>
	private string m_rootGroupName = "";

	public string getInputFileVersionId()
	{
		return m_inputFileVersionId;
	}
	public string getInputFileInternalFormat()
	{
		return m_inputFileInternalFormat;
	}
	/// <summary>
	/// Stores a copy of the given dictionary, so later changes to the caller's dictionary do not
	/// reach this importer; a null argument throws.
	/// </summary>
	public void setConfigurationManager(Dictionary<string, object> mgr)
	{
		m_configManager = new Dictionary<string, object>(mgr);
	}
	/// <summary>
	/// Returns the stored copy itself, so changes made to it affect later parses, such as the
	/// embedInFilenamedGroup key.
	/// </summary>
	public Dictionary<string, object> getConfigurationManager()
	{
		return m_configManager;
	}

	#region FORMATS
		public const string FORMAT_LIGHT = "light";
		public const string FORMAT_COMPLETE = "complete";
	#endregion
	protected string m_inputFileVersionId = "";
	protected string m_inputFileInternalFormat = "";
	protected Dictionary<string, object> m_configManager = new Dictionary<string, object>();

	/// <summary>
	/// Upper bound on m_nbPrim; the item loop stops once the counter exceeds it.
	/// </summary>
	private int nbItemsMaxCreationAllowed = Int32.MaxValue;
	readonly private bool m_keepOpen;

	/// <summary>
	/// A null progress is replaced by VSImporter.NO_OP, so every Report call can be made without a
	/// check. keepOpen decides both whether streams are cached and whether they are closed after
	/// parsing.
	/// </summary>
	public VSImportMSZ(bool keepOpen = false, IProgress<(string, float)> progress = null, bool analysis = false)
	{
		m_keepOpen = keepOpen;
		m_analyze = analysis;
		m_progess = progress ?? VSImporter.NO_OP;
	}

	/// <summary>
	/// Counts the items accepted by this instance across every parse it performs, since nothing
	/// here resets it. It also numbers items in the warning messages.
	/// </summary>
	private int m_nbPrim = 0;


	//The parameter tags is used to transmit tags info to each item in order to create item of a specific scenario
	public async Task<RvDEItemGroup> load(FileInfo file, Model3dLoaderAnalyzer loaderAnalyzer = null,List<Script.General.Project.ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default)
	{
		// The token is handed to Task.Run, so a token cancelled before the work starts gives a
		// cancelled task. Once the work is running, cancellation makes the parse return null
		// instead.
		return await Task.Run(() => {
			return LoadSynchronously(file, loaderAnalyzer, tags, cancellationToken);
		}, cancellationToken);
	}

	//The parameter tags is used to transmit tags info to each item in order to create item of a specific scenario
	public RvDEItemGroup LoadSynchronously(FileInfo file, Model3dLoaderAnalyzer loaderAnalyzer = null,List<Script.General.Project.ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default)
	{
		if (cancellationToken.IsCancellationRequested)
		{
			return null;
		}

		Stream s = null;
		try
		{
			// An offset of 0 means only a cached stream still at position 0 of this file can be
			// reused; otherwise a fresh stream is opened.
			s = fileToStream(file, m_keepOpen, 0);
			if (s != null)
			{
				return LoadSynchronously(file, s, null, tags, cancellationToken, loaderAnalyzer);
			}
		}
		catch (IOException e)
		{
			// Only IOException is caught here: it is logged and the method falls through to return
			// null.
			Debug.LogError(e.ToString());
		}
		finally
		{
			// With keepOpen the stream is left open because it sits in the cache for later reads.
			if (s != null && !m_keepOpen)
			{
				s.Close();
			}

		}

		return null;
	}

	//The parameter tags is used to transmit tags info to each item in order to create item of a specific scenario
	private RvDEItemGroup LoadSynchronously(FileInfo file, Stream s, IProgress<float> progress = null,List<Script.General.Project.ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
	{
		if (cancellationToken.IsCancellationRequested)
		{
			return null;
		}

		// Header version and internal format are copied in after parsing, once this file's
		// header has been read.
		RvTransiantData transiantData = new RvTransiantData();
		transiantData.filename = file.FullName;
		transiantData.format = file.Extension;
		// The identity matrix keeps the source coordinates unchanged.
		transiantData.setTransformationMatrixToApplyToSourceData(Matrix4x4.identity);

		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.StartCounting(Analyzable.ParseBinaryTime);
		}

		var res = ParseObjectStreamBinary(s, transiantData, tags: tags, cancellationToken: cancellationToken, loaderAnalyzer: loaderAnalyzer);
		transiantData.internalFormat = m_inputFileInternalFormat;
		transiantData.versionId = m_inputFileVersionId;
		SessionManager sessionManager = GlobalManager.Instance?.SessionManager;
		
		if (sessionManager?.GetResPackFile() != null)
		{
			// A resources file matches when the directory of its model database path appears
			// anywhere in this file's full name. For instance, a database under folder A matches
			// any loaded file whose path contains A.
			foreach (VsResourcesFile resFile in sessionManager.GetResPackFile().GetNonProjectFiles())
			{
				var path = Path.GetDirectoryName(resFile.GetModelDbPath());

				if (transiantData.filename.Contains(path))
				{
					// Each item is bound to the matching resources file and registered with it
					// according to its type. Other item types get no registration, but
					// IsFromCurrentDE is cleared for every item of a matching file.
					foreach (RvDEItem successItem in res.GetItems())
					{
						switch (successItem)
						{
							case VsImportItem importItem:
							{
								importItem.SetResFile(resFile);
								resFile.OnNewImportItemRead(importItem, false, false);
								break;
							}
							case VsDeSegmentationItem segItem:
							{
								segItem.SetResFile(resFile);
								resFile.AddSegmentationItem(segItem, true);
								break;
							}
							case RvAnnotation3DItem annotationItem:
							{
								annotationItem.SetResFile(resFile);
								resFile.AddAnnotationInstantiatedDocumentItem(annotationItem);
								break;
							}
							case RvAudioSourceItem audioSourceItem:
							{
								audioSourceItem.SetResFile(resFile);
								resFile.AddAudioSourceItem(audioSourceItem, true);
								break;
							}
						}
						successItem.IsFromCurrentDE = false;
					}
				}
			}
		}
		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.EndCounting(Analyzable.ParseBinaryTime);
		}

		res.setRelatedTransiantData(transiantData);
		return res;
	}

	/// <summary>
	/// Returns a readable stream over the .msb data. It returns null for an unknown extension or
	/// for an archive without a usable entry. The extension test ignores case, and
	/// mustBeAbleToSeekTo is only used to choose a cached stream when keepOpen is set.
	/// </summary>
	public static Stream fileToStream(FileInfo file, bool keepOpen, long mustBeAbleToSeekTo)
	{
		var extension = file.Extension.ToLower();

		switch (extension)
		{
			case ".msb":
				return new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
			case ".msz":
			case ".vsz":
			{
				if (keepOpen)
				{
					var candidate = s_openFiles.FindAll(mszFile =>
						mszFile.file.FullName.Equals(file.FullName) &&
						mszFile.Position <= mustBeAbleToSeekTo); // we can only seek forward with this stream

					if (candidate.Count > 0)
					{
						// Picks the qualifying stream closest below the target, so the least data
						// has to be skipped. With cached positions 100 and 500 and a target of
						// 600, the stream at 500 is returned.
						var best = candidate[0];
						for (int i = 1; i < candidate.Count; i++)
						{
							var c = candidate[i];

							if (mustBeAbleToSeekTo - best.Position > mustBeAbleToSeekTo - c.Position)
							{
								best = c;
							}
						}

						// The returned stream stays in the cache, so the caller shares it with
						// later reuses of the same file.
						return best.stream;
					}
				}

				// The archive is passed on to ForwardReadOnlyStream together with the chosen
				// entry; it is disposed here only when no entry is found.
				var archive = ZipFile.OpenRead(file.FullName);

				ZipArchiveEntry msb = null;
				var msbs = new List<ZipArchiveEntry>();
				// Collects the entries whose lowercased extension equals ExtensionUtil.MSB. When
				// there is exactly one, it is taken whatever its name.
				foreach (var archiveEntry in archive.Entries)
				{
					if (Path.GetExtension(archiveEntry.FullName).ToLower() == Script.Util.ExtensionUtil.MSB)
					{
						msbs.Add(archiveEntry);
					}
				}

				if (msbs.Count == 1)
				{
					msb = msbs[0];
				}
				else
				{
					// With zero or several candidates, the entry must be named after the archive:
					// for survey.msz, survey.msb is tried first, then survey.MSB.
					var filename = Path.GetFileNameWithoutExtension(file.Name);
					var lMsbName = filename + ".msb";
					msb = archive.GetEntry(lMsbName);

					if (msb == null) // here incoherency between files, it's the old format
					{
						Debug.LogWarning("[FileImport] Incoherency while reading " + lMsbName + ". Could be old format '.MSB' instead of new '.msb'. Trying old format...");
						var uMsbName = filename + ".MSB";
						msb = archive.GetEntry(uMsbName);

						if (msb == null) // here incoherency between MSZ and its parent MSB file (with another extension in this case but can be anything)
						{
							Debug.LogError("[FileImport] Incoherency while reading " + uMsbName + ".");

							archive.Dispose();
							return null;
						}
					}
				}

				// Once more than 40 streams are cached, the list is sorted by progress, highest
				// first, and the stream furthest through its file is closed and dropped. This runs
				// even when the new stream will not be cached.
				if (s_openFiles.Count > 40)
				{
					s_openFiles.Sort((a, b) => b.progress.CompareTo(a.progress));

					s_openFiles[0].stream.Close();
					s_openFiles.RemoveAt(0);
				}


				var msbStream = new ForwardReadOnlyStream(msb, archive);

				// Without keepOpen the stream is not cached, and the caller is left holding the
				// only reference to it.
				if (keepOpen)
				{
					s_openFiles.Add(new open_msz_file
					{
						file = file,
						stream = msbStream
					});
				}

				return msbStream;

			}
			default:
				Debug.LogError( extension + " isn't a known MySurvey format.");
				return null;
		}
	}

    /// <summary>
    /// Parse a stream in binary json format to reconstruct the datas in RvDEItemGroup format.
    /// </summary>
    /// <param name="stream"> Data Input Stream </param>
    /// <returns> RvDEItemGroup instance</returns>

	//The parameter tags is used to transmit tags info to each item in order to create item of a specific scenario
	public RvDEItemGroup ParseObjectStreamBinary(Stream stream, RvTransiantData transiantData = null,bool bConvertToRealWorld = true, Vector3 origin = default(Vector3),List<Script.General.Project.ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        if (!stream.CanRead || !stream.CanSeek)
        {
            Debug.LogError("ImportMSZ/B can only parse seekable/readable streams");
            return null;
        }


        string filename = "";

        if (transiantData != null)
        {
            filename = transiantData.filename;
        }

        Debug.Log("Reading " + filename);


        // Progress is reported as a pair of file name and fraction: 0 here, up to 0.1 while
        // reading groups, 0.1 to 0.15 while linking parents, 0.15 to 0.95 while reading items, and
        // 1 at the end.
        m_progess.Report((filename, 0));

        // The reader buffers 4096 bytes (1024 * 4) at a time from the stream.
        ViSuSerializing.BinaryReaderFromJava dis = new ViSuSerializing.BinaryReaderFromJava(stream, 1024 * 4);

        if (loaderAnalyzer != null)
        {
	        loaderAnalyzer.StartCounting(Analyzable.ReadHeaderTime);
        }
        Dictionary<string, object> headerInfo = readHeaderBinary(dis);

        if (loaderAnalyzer != null)
        {
	        loaderAnalyzer.EndCounting(Analyzable.ReadHeaderTime);
        }
        if (headerInfo == null) { return null; }
        // The version string is kept in the instance field, and the group and item readers receive
        // it below.
        m_inputFileVersionId = (string)headerInfo["VERSIONID"];

        string addInfo = "";
        if (headerInfo.ContainsKey("ADDITIONAL INFO"))
        {
            addInfo = (string)headerInfo["ADDITIONAL INFO"];
        }
		
		// ADDITIONAL INFO is a ';'-separated list of key=value pairs, and only the first 'internal
		// format' pair with exactly one '=' is used. For "a=1; internal format = complete" the
		// format becomes "complete". Without such a pair, the field keeps its value from an
		// earlier parse, which is empty at first.
		if (addInfo != null)
        {
            if (addInfo.Contains("internal format"))
            {
                foreach (string elem in addInfo.Split(';'))
                {
                    string[] keyvalue = elem.Trim().Split('=');
                    if (keyvalue[0].Trim().ToLower().Equals("internal format"))
                    {
                        if (keyvalue.Length == 2)
                        {
                            m_inputFileInternalFormat = (keyvalue[1].Trim());
                            break;
                        }
                    }
                }
            }
        }

        bool bEmbedInFilenamedGroup = false;


        // A configuration entry decides directly. Without one, the file is embedded in its own
        // named group unless its header NAME matches m_rootGroupName, compared trimmed and
        // ignoring case. With m_rootGroupName empty, only a blank or missing NAME gives false.
        if (m_configManager.ContainsKey("embedInFilenamedGroup"))
        {
            bEmbedInFilenamedGroup = (bool)m_configManager["embedInFilenamedGroup"];
        }
        else
        {
            string groupname = "";
            if (headerInfo.ContainsKey("NAME"))
            {
                groupname = (string)headerInfo["NAME"];
            }
            if (groupname.ToLower().Trim().Equals(m_rootGroupName.ToLower().Trim()))
            {
                bEmbedInFilenamedGroup = false;
            }
            else
            {
                bEmbedInFilenamedGroup = true;
            }
        }
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add("HEADER INFO", headerInfo);
        Dictionary<string, object> groupProperties = new Dictionary<string, object>();
        groupProperties.Add("COLOR", headerInfo["GROUPCOLOR"]);
        properties.Add("GROUP INFO", groupProperties);
        properties.Add("IGNORE LEVEL", !bEmbedInFilenamedGroup);
        if (loaderAnalyzer != null)
        {
	        loaderAnalyzer.StartCounting(Analyzable.ReadGroupInfoTime);
        }

        // Groups are kept both in file order, for the parent pass, and by ID, for lookups. A
        // repeated ID replaces the earlier entry in the map, but both groups stay in the list.
        var reconstitutedHierachy = new List<RvDEItemGroup>();
		Dictionary<int, RvDEItemGroup> hashgroups = new Dictionary<int, RvDEItemGroup>();
        // load group info
        int nbGrp = dis.ReadInt32();
        if (transiantData != null)
        {
            transiantData.NbGroups = nbGrp;
        }

        float progressPart1ForGroupReading = 1;
        // The reporting interval is 1% of the group count, rounded down. With 250 groups a report
        // is made every 2 groups. Below 100 groups the interval is 0, so the counter test passes
        // on every group.
        int everyNReportingProgressPart1ForGroupReading = Mathf.FloorToInt(nbGrp * (Mathf.Min(100, progressPart1ForGroupReading) / 100));
        int cptForProgressPart1ForGroupReading = 0;
        for (int i = 0; i < nbGrp; i++)
        {
            if (cancellationToken.IsCancellationRequested) { return null; }
            if (loaderAnalyzer != null)
            {
	            loaderAnalyzer.StartCounting(Analyzable.ReadGroupInfoTime);
            }
            groupProperties = RvDEItemGroup.readBinaryDum(dis, m_inputFileVersionId, m_inputFileInternalFormat);
            if (groupProperties != null)
            {
				RvDEItemGroup group = new RvDEItemGroup();
				// InnerFileId is the loop index, so a record that fails to read still uses up its
				// number.
				group.InnerFileId = i;
				reconstitutedHierachy.Add(group);
				group.Name = groupProperties["NAME"] as string;
                group.createRvDEItemGroupFromGroupInfoMap(groupProperties);
				hashgroups[((int)groupProperties["ID"])] = group;
            }
            if (loaderAnalyzer != null)
            {
	            loaderAnalyzer.EndCounting(Analyzable.ReadGroupInfoTime);
            }
			cptForProgressPart1ForGroupReading++;
			if (cptForProgressPart1ForGroupReading >= everyNReportingProgressPart1ForGroupReading)
			{
				m_progess.Report((filename, 0.1f * i / nbGrp));
				cptForProgressPart1ForGroupReading = 0;
			}
		}

        if (loaderAnalyzer != null)
        {
	        loaderAnalyzer.StartCounting(Analyzable.SetFatherGroupInfoTime);
        }
        // set father
        {
	        float progressPart2ForGroupReading = 1;
	        int everyNReportingProgressPart2ForGroupReading = Mathf.FloorToInt(reconstitutedHierachy.Count * (Mathf.Min(100, progressPart2ForGroupReading) / 100));
	        int cptForProgressPart2ForGroupReading = 0;
	        for (int i = 0; i < reconstitutedHierachy.Count; i++)
	        {
		        if (cancellationToken.IsCancellationRequested) { return null; }
		        var lRvDEItemGroupChildren = reconstitutedHierachy[i];
		        // A group whose father ID is not among the read groups becomes the returned root.
		        // If several such groups exist, the last one in file order wins, and the others
		        // are not attached to it.
		        var lRvDEItemGroupParentId = lRvDEItemGroupChildren.getFatherId();

		        RvDEItemGroup lRvDEItemGroupParent;
		        if (hashgroups.TryGetValue(lRvDEItemGroupParentId, out lRvDEItemGroupParent))
		        {
			        lRvDEItemGroupParent.addChild(lRvDEItemGroupChildren);
		        }
		        else
		        {
			        m_highestLevelGroup = lRvDEItemGroupChildren;
		        }
				cptForProgressPart2ForGroupReading++;
				if (cptForProgressPart2ForGroupReading >= everyNReportingProgressPart2ForGroupReading)
				{
					m_progess.Report((filename, 0.1f + 0.05f * i / nbGrp));
					cptForProgressPart2ForGroupReading = 0;
				}
			}
        }
		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.EndCounting(Analyzable.SetFatherGroupInfoTime);
		}

		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.StartCounting(Analyzable.SetChildrenInfoTime);
		}
		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.StartCounting(Analyzable.OtherThanCreatingItemInstanceTime);
		}

		int itemsCount = 0;

		//process items
		bool hasItemsCount = dis.ReadBoolean();
		// A flag saying that a count follows comes before the items; a file without the count is
		// rejected as an unknown format.
		if (hasItemsCount)
		{
			itemsCount = dis.ReadInt32();
		}
		else
		{
			Debug.LogError("Unknown Format during MSZ Import, we need a number of items");
			return null;
		}

		if (transiantData != null)
		{
			transiantData.NbItems = itemsCount;
		}


		int lastReportPercent = 0;
		// every item starts with its length, so the remaining bytes bound how many items can follow
		long maxItemsInStream = Math.Max(0, (stream.Length - stream.Position) / sizeof(int));
		// The claimed count is clamped to what the remaining bytes allow, so a corrupt count
		// cannot reserve a huge list. For example, 1,000,000 items with 400 bytes left gives a
		// capacity of 100, and a negative count gives 0.
		int initialItemsCapacity = (int)Math.Min(Math.Max(itemsCount, 0), maxItemsInStream);
		List<RvDEItem> lItems = new List<RvDEItem>(initialItemsCapacity);

		float progressPart3ForGroupReading = 2;
		// Items report progress every 2% of the count, rounded down: 1,000 items give a report
		// every 20 items.
		int everyNReportingProgressPart3ForGroupReading = Mathf.FloorToInt(itemsCount * (Mathf.Min(100, progressPart3ForGroupReading) / 100));
		int cptForProgressPart3ForGroupReading = 0;
		for (int i = 0; i < itemsCount; i++)
        {
            try
            {
	            if (cancellationToken.IsCancellationRequested)
	            {
		            return null;
	            }

	            // The limit is checked against the instance-wide counter, not i, so items accepted
	            // in earlier parses by the same instance count toward it.
	            if (m_nbPrim > nbItemsMaxCreationAllowed) { break; }
                long itemStartingPos = stream.Position;
                float progress = ((100.0f * itemStartingPos) / stream.Length);
                if (Math.Floor(progress) != lastReportPercent)
                {
                    lastReportPercent = (int)Math.Floor(progress);
                }
                RvDEItem lSingleItem = null;

                try
                {
	                // OtherThanCreatingItemInstanceTime is paused around each item creation, so
	                // the two timers split the loop's time between them.
	                if (loaderAnalyzer != null)
					{
						loaderAnalyzer.EndCounting(Analyzable.OtherThanCreatingItemInstanceTime);
					}
					if (loaderAnalyzer != null)
					{
						loaderAnalyzer.StartCounting(Analyzable.CreatingItemInstanceTime);
					}
	                
	                lSingleItem = RvDEItemHelper.createItemInstanceBinary_rv3d(dis, m_inputFileVersionId,
		                m_inputFileInternalFormat, true, cancellationToken, loaderAnalyzer);
	                
	                if (loaderAnalyzer != null)
	                {
		                loaderAnalyzer.EndCounting(Analyzable.CreatingItemInstanceTime);
	                }
					if (loaderAnalyzer != null)
					{
						loaderAnalyzer.StartCounting(Analyzable.OtherThanCreatingItemInstanceTime);
					}
					
	                if (lSingleItem == null)
	                {
		                DebugUtil.Log(LogType.Error, "Couldn't create an item.");
	                }
	                else
	                {
		                // Items are numbered after the groups: with 3 groups, item 0 gets
		                // InnerFileId 3.
		                lSingleItem.InnerFileId = (nbGrp + i);

		                // Save the buffer start index to the transient so we later know where we are
		                // in the file
		                lSingleItem.setTransiantBufferStartIndex((itemStartingPos + sizeof(int)) /* size of length */);
	                }
                }
                catch (Exception e)
                {
	                // lSingleItem is still null when the creation call itself throws, which gives
	                // the fallback name.
	                var name = lSingleItem?.Name ?? "ERROR_ITEM";
	                var groupName = m_highestLevelGroup?.Name ?? "ERROR_GROUP";
					
	                Debug.LogError($"error trying to create item instance {name} from {groupName} : exception = {e}");
	                if (loaderAnalyzer != null)
	                {
		                loaderAnalyzer.EndCounting(Analyzable.CreatingItemInstanceTime);
					}
					if (loaderAnalyzer != null)
					{
						loaderAnalyzer.EndCounting(Analyzable.OtherThanCreatingItemInstanceTime);
					}

					// An exception during creation ends the whole item loop; the items accepted
					// before it are still returned.
					break;
                }

                // A non-displayable item is kept with a warning. An invalid item is turned into
                // null, so it ends the loop below, just like an item that could not be created.
                if (lSingleItem != null)
                {
	                if (!lSingleItem.IsDisplayable())
	                {
		                Debug.LogWarning("Item n°" + m_nbPrim +", Name: " + lSingleItem.Name+ ", Type: " + lSingleItem.GetType() +" has been read but is not displayable. Use the Mysurvey data preparer if you would like to well visualize it");
	                }

	                if (!lSingleItem.isValid())
                    {
                        Debug.Log("ITEMS INVALIDES" + lSingleItem.Name);
                        lSingleItem = null;
                    }
                }
				
                if (lSingleItem != null)
                {
					lItems.Add(lSingleItem);

					// Each item goes under the group with its group ID, or under the root when
					// that ID was not read.
					int loc_itemGroupID = lSingleItem.getItemGroupId_DUM();

					RvDEItemGroup loc_itemGroup;
					if (hashgroups.ContainsKey(loc_itemGroupID))
					{
						loc_itemGroup = hashgroups[loc_itemGroupID];
						loc_itemGroup.addChild(lSingleItem);
					}
					else
					{
						m_highestLevelGroup.addChild(lSingleItem);
					}

	                lSingleItem.id();
	                if (lSingleItem.getMetadataSet() != null)
	                {
		                lSingleItem.getMetadataSet().removeMetadata(RvDEItem.METADATA_KEY_PRIMITIVE);
	                }
                    m_nbPrim++;
					
					//Set the tags variable to each item in order to load only specific elements with the associated scenario
					lSingleItem.SetTags(tags);
				}
                else
                {
                    Debug.LogWarning("Item n°" + m_nbPrim + "(Total Items : " + itemsCount +") " + " has not been readed (Unsupported ClassType). The MSZ file import has to be stopped, the file reading can't continue." +
                        "Use the Mysurvey data preparer if you would like to solve the problem");
                    // The first missing or invalid item ends the loop; everything accepted before
                    // it is kept.
                    break;
                }
            }
            catch (Exception e)
            {
                // Any other exception in an iteration also ends the loop; the message names
                // m_rootGroupName rather than the file.
                Debug.LogError($"Error importing file {m_rootGroupName}: {e}");
				Debug.LogError(e);
                break;
            }
			cptForProgressPart3ForGroupReading++;
			if (cptForProgressPart3ForGroupReading >= everyNReportingProgressPart3ForGroupReading)
			{
				// With 1,000 items, item 500 reports 0.15 + 0.8 * 0.5 = 0.55.
				m_progess.Report((filename, 0.15f + 0.8f * i / itemsCount));
				cptForProgressPart3ForGroupReading = 0;
			}
		}


		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.EndCounting(Analyzable.OtherThanCreatingItemInstanceTime);
		}
		if (loaderAnalyzer != null)
		{
			loaderAnalyzer.EndCounting(Analyzable.SetChildrenInfoTime);
		}
		UnityEngine.Debug.Log("MSZ Loading Done ");

        // The stream is closed unless the caller asked to keep it open for reuse through the cache.
        if (!m_keepOpen)
        {
            stream.Close();
        }
        
		// The bounding box is computed only after all items are attached. Then the flat list of
		// accepted items, in read order, is stored on the root.
		m_highestLevelGroup.ComputeBoundingBox();
        m_progess.Report((filename, 1.0f));
        m_highestLevelGroup.setItemFlatList(lItems);

		return m_highestLevelGroup;
    }

    /// <summary>
    /// Read headers information from DataInputStream. (name, projectName, color, date)
    /// </summary>
    /// <param name="dis"> Data Input Stream </param>
    /// <returns> Dictionary containing datas from reading headers. </returns>
    public Dictionary<string, object> readHeaderBinary(ViSuSerializing.BinaryReaderFromJava dis)
    {
        Dictionary<string, object> map = new Dictionary<string, object>();
        try
        {
            // Fields are read in a fixed order after the version string. v1.0 headers stop after
            // DATE, while v1.1 and any unknown version also read ADDITIONAL INFO.
            string version = dis.ReadString();
            map.Add("VERSIONID", version);
            switch (version.ToLower())
            {
                case "v1.0":
                    {
                        map.Add("PROJECTNAME", dis.ReadString());
                        map.Add("PROJECTID", dis.ReadString());
                        map.Add("ID", dis.ReadInt32());
                        map.Add("NAME", dis.ReadString());
                        map.Add("GROUPCOLOR", ExtendingColor.ToUnity(dis.ReadColor()));
						map.Add("SHAREUSER", dis.ReadString());
                        map.Add("USERNAME", dis.ReadString());
                        map.Add("DATE", dis.ReadString());
                        break;
                    }
                case "v1.1":
                default:
                    {
                        map.Add("PROJECTNAME", dis.ReadString());
                        map.Add("PROJECTID", dis.ReadString());
                        map.Add("ID", dis.ReadInt32());
                        map.Add("NAME", dis.ReadString());
                        map.Add("GROUPCOLOR", ExtendingColor.ToUnity(dis.ReadColor()));
                        map.Add("SHAREUSER", dis.ReadString());
                        map.Add("USERNAME", dis.ReadString());
                        map.Add("DATE", dis.ReadString());
                        map.Add("ADDITIONAL INFO", dis.ReadString());
                        break;
                    }
            }

        }
        catch (System.Exception e)
        {
            // A read failure is logged, and the entries read before it are returned.
            Debug.LogError(e);
        }
        return map;
    }

    //maintained as long as we don't seek once in the same file
    struct open_msz_file
    {
        public FileInfo file;
        public ForwardReadOnlyStream stream;

        /// <summary>
        /// Position of the decompressed stream, used to tell whether this entry can still reach a
        /// requested offset.
        /// </summary>
        public long Position => stream.Position;

        /// <summary>
        /// Decompressed position divided by the size of the file on disk; the eviction in
        /// fileToStream drops the entry with the largest value.
        /// </summary>
        public float progress => ((float) Position / file.Length);
    };

	/// <summary>
	/// Static, so the cache is shared by every importer instance; CloseAllStreams empties it.
	/// </summary>
	static List<open_msz_file> s_openFiles = new List<open_msz_file>();
	
	private readonly bool      m_analyze;
	
	private readonly IProgress<(string, float)> m_progess;
}
