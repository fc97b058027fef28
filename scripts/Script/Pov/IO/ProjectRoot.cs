/*
 * Builds a project's root node from its site structure file, which may be plain XML or an
 * encrypted variant unlocked by a license file beside it. The constructor locates and parses that
 * file, records the origin and paths, and creates one ProjectFloor child per SiteNode element.
 * After the app raises its initialized event, the floor GameObjects are ordered by altitude. Each
 * gets an altitude band and a box collider placed with Origin, and rooms are then linked to
 * floors. Locators are reached through the floor children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Crypto;
using Cryptlex;
using JetBrains.Annotations;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Ink;
using Script.Licensing.Cryptlex;
using Script.Util;
using UnityEngine;
using WebSocketSharp;
using VypFile = Script.General.Project.VypFile;

namespace Script.Pov.IO
{
	/// <summary>
	/// Le noeud principal d'un projet
	/// </summary>
	public class ProjectRoot : ProjectNode
	{
		#region FIELDS

		/// <summary>
		/// NodePath combined with the root's "path" value, which defaults to STRUCTURE.
		/// </summary>
		public string StructurePath;
		public string ProjectPath;
		private string IndexFile;
        private VypFile m_vyp;
        /// <summary>
        /// Becomes true only when the site structure was read and parsed.
        /// </summary>
        private bool    m_isValid;
        /// <summary>
        /// Forwarded to every ProjectFloor so that locators load while the structure is read.
        /// </summary>
        private bool    m_loadLocatorsOnStart;
        /// <summary>
        /// Unity-space origin with y and z already swapped. It offsets the floor colliders
        /// horizontally.
        /// </summary>
        public Vector3 Origin = Vector3.zero;

        #endregion


        #region PROPERTIES

        public bool HasVypFile => Vyp != null;

        /// <summary>
        /// A VypFile that is not IsOK is treated as absent, so HasVypFile and IsMS are false for it
        /// as well.
        /// </summary>
        public VypFile Vyp => m_vyp?.IsOK == true ? m_vyp : null;

        /// <summary>
        /// Uses the Vyp name first, then the last segment of ProjectPath. It falls back to
        /// UNKNOWN_PROJECT only when ProjectPath is null.
        /// </summary>
        public string DEName => Vyp?.Name ?? Path.GetFileName(ProjectPath) ?? "UNKNOWN_PROJECT";

        public bool IsMS => Vyp?.IsMS == true;

        public bool IsValid => m_isValid;

        #endregion


        #region EVENT

        /// <summary>
        /// Static event, raised only by a constructor whose structure read succeeded.
        /// </summary>
        public static event Action OnProjectRootCreated;

        public event Action OnFloorFilled;

        #endregion


        #region METHODS

        /// <summary>
		/// Constructeur de projet
		/// </summary>
		/// <param name="projectPath">Chemin d'accès du répertoire (détermine le nom du projet et le nom du répertoire de l'iHM)</param>
		/// <param name="siteStructurePath">Si non null : chemin d'accès au fichier (structure dans le projet)</param>
		/// <param name="loadLocatorsOnStart">Charge les locators dès la lecture de la structure.</param>
		public ProjectRoot(string projectPath, string siteStructurePath, VypFile vyp, bool loadLocatorsOnStart = true)
        {
	        if (GlobalManager.Instance)
	        {
				// Floor GameObject setup is deferred to this event. The handler is registered
				// before the structure is read.
				GlobalManager.Instance.EventAppInitialized += InitializeProjectNode;
	        }

            //Initialisation du chemin
            m_father      = null;
            ProjectPath   = projectPath;
            m_vyp         = vyp;
            m_loadLocatorsOnStart = loadLocatorsOnStart;

            // On failure the constructor returns early. IsValid stays false, Name is not set, and
            // OnProjectRootCreated is not raised.
            if (!ReadSiteStructure(siteStructurePath))
            {
	            if (HasVypFile)
                {
                    var e = new Exception(
	                    "[WARN] [SITE STRUCTURE] path " + projectPath + " contains a ViSu.vyp file but siteStructure could not be read (check previous errors). that's illegal !");
	                DebugUtil.Log(LogType.Warning, e.Message, e);
	            }
                else
                {
	                var e = new Exception("[WARN] [SITE STRUCTURE] Couldn't read SiteStructure. Check if there's one defined in the project.conf file. Old projects without SiteStructure are no longer supported.");
	                DebugUtil.Log(LogType.Warning, e.Message, e);
	            }
                return;
	        }

	         m_isValid = true;

            // NodePath now holds the structure file's directory, so the project takes that
            // folder's name.
            var directory = new DirectoryInfo(NodePath);
            Name = directory.Name;

            OnProjectRootCreated?.Invoke();
        }

        private void InitializeProjectNode()
        {
	        // Floors must be filled before OnFloorFilled subscribers run and before rooms are
	        // linked to them.
	        FillFloorGameObject();
	        OnFloorFilled?.Invoke();
	        GlobalManager.Instance.RoomManager.LinkAllRoomsWithFloors();
        }


        private bool ReadSiteStructure(string siteStructurePath)
        {
            var fileInfo = FindSiteStructurePath(siteStructurePath);

            if (fileInfo.Exists && fileInfo.Directory != null)
            {
                // Every later relative path, including StructurePath, is resolved against this
                // directory.
                NodePath = fileInfo.Directory.FullName;
            }
            else
            {
                DebugUtil.Log(LogType.Warning, "[ProjectRoot][ReadSiteStructure] No site structure found at " + siteStructurePath + ".");
                return false;
            }

            //On récupère le document xml
            XElement root = ParseSSMaybeCyphered(fileInfo, out var key);
            if (root == null)
            {
                DebugUtil.Log(LogType.Log, "[Project] No siteStructure exists at this Path: " + siteStructurePath);
                return false;
            }
            
            //Origine du projet pour la position des planchers dans le Unity
            Origin = XML.Value(root, "origin", Vector3.zero, " "); 
            // Swaps y and z to suit Unity's y-up axes, so a file origin of (1, 2, 3) becomes (1,
            // 3, 2).
            Origin = new Vector3(Origin.x, Origin.z, Origin.y);
            
            // Récupération du chemin d'accès au dossier "STRUCTURE" contenant les 
            // dossiers des niveaux et les aperçu des étages
            StructurePath = Path.Combine(NodePath, XML.StringValue(root, "path", "STRUCTURE"));

            // Nom du fichier index à la racine du projet
            IndexFile = XML.StringValue(root, "filename", "Index.html");
            
            LoadProjectFloors(root, key);

            return true;
        }

        [CanBeNull]
        private static XElement ParseSSMaybeCyphered(FileInfo fileInfo, [CanBeNull] out string key)
        {
            byte[] bytes = OpenSiteStructureFile(fileInfo, out key);
            
            // activate license if crypto.
            if (!WebSocketSharp.Ext.IsNullOrEmpty(key))
            {
                LicenseGlobalManager.Instance.ActivateProductAndTryActivateCurrentLicense();
            }

            if (bytes == null)
            {
                return null;
            }

            // The bytes are parsed from memory, so the same path serves plain and decrypted
            // content.
            if (!XML.Parse(new MemoryStream(bytes), out XElement root))
            {
	            return null;
            }
            
            return root;
        }

        [CanBeNull]
        private static byte[] OpenSiteStructureFile([NotNull] FileInfo fileInfo, [CanBeNull] out string key)
        {
            key = null;
            
            // Check if is Crypto.
            bool isCrypto = fileInfo.Extension.Equals(ExtensionUtil.XMLX);
            // So, read content.
            byte[] fileBytes = File.ReadAllBytes(fileInfo.FullName);
            
            // If is not crypto, will use the bytes previously read
            if (!isCrypto) return fileBytes;

            // Looks for license files in the structure file's own folder. Only the first one found
            // is read.
            var listLics = fileInfo.Directory?.GetFiles("*" + ExtensionUtil.LIC);
            
            if (listLics is null || listLics.Length == 0)
            {
	            return null;
            }
            
            string license = File.ReadAllText(listLics[0].FullName).Trim();
            // If not activate, so show message
            if (LicenseGlobalManager.Activate(Constants.CryptoProject, license))
            {
                return null;
            }
            // The decryption key comes from the activated license's KEYSTRING metadata and is also
            // returned to the caller.
            key = LexActivator.GetLicenseMetadata("KEYSTRING");
            // Convert bytes to file crypto
            MemoryStream msEncrypted = new MemoryStream(fileBytes);
            // Create Output Memory
            MemoryStream outputFileMemory = new MemoryStream();
            // Decrypt using Cryptt
            RvCrypt.Decrypt(key, msEncrypted, outputFileMemory);
            // Set new output file to memory.
            return outputFileMemory.ToArray();
        }
          
        private FileInfo FindSiteStructurePath(string siteStructurePath)
        {
	        string path = siteStructurePath;

	        if (path.IsNullOrEmpty())
	        {
		        // With no path given, the default is DATA/Site_Structure.xml under ProjectPath.
		        path = Path.Combine(ProjectPath, "DATA", "Site_Structure.xml"); // beware MS folder.
		        DebugUtil.Log(LogType.Warning, "no siteStructurePath provided. defaulting to " + path + ".");
	        }

	        FileInfo fileInfo;
	        // A directory path means the Site_Structure.xml file inside it.
	        if (new DirectoryInfo(path).Exists)
	        {
		        fileInfo = new FileInfo(Path.Combine(path, "Site_Structure.xml"));
	        }
	        else
	        {
		        fileInfo = new FileInfo(path);
	        }

	        // An extensionless path tries the XMLX variant first and falls back to XML when that
	        // file is missing. The resulting FileInfo may still not exist, which the caller
	        // checks.
	        if (fileInfo.Extension.IsNullOrEmpty()) // no extension means we read from .xmlx OR .xml
		    {
			    var pathWithoutExtension = Path.Combine(fileInfo.Directory.FullName, Path.GetFileNameWithoutExtension(fileInfo.Name));
			    fileInfo = new FileInfo(pathWithoutExtension + ExtensionUtil.XMLX);
			    if (!fileInfo.Exists)
			    {
				    fileInfo = new FileInfo(pathWithoutExtension + ExtensionUtil.XML);
			    }
		    }

		    return fileInfo;
        }

        private void LoadProjectFloors(XElement root, [CanBeNull] string key)
        {
	        var startTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
	        var locatorBinPath = Path.Combine(ProjectPath, "DATA", "locators.bin");
	        // The locator cache is loaded from DATA/locators.bin only when a VypFile was given,
	        // whether or not it is IsOK. Otherwise an empty cache is passed to the floors.
	        var locatorsManager = (m_vyp != null) ? new LocatorsManager(m_vyp.Id) : null;
	        var locatorsCache = locatorsManager != null ? locatorsManager.LoadCache(locatorBinPath) : new Dictionary<string, Dictionary<string, string>>();
	        
	        //Fill floor datas (Nom du fichier, Contenu du fichier, Tableau de couleur, Nombre de Loc...)
	        ProjectFloor[] rvfloors = root.Elements("SiteNode")
		        .Select(el => new ProjectFloor(el, this, locatorsCache, m_loadLocatorsOnStart, key))
		        .ToArray();

	        if (!rvfloors.Any())
	        {
		        Debug.LogWarning("no sitenodes in SiteStructure. Is that OK ?");
	        }

	        // Floors become this node's children, which is what GetAllPlanchers and GetAllLocators
	        // read.
	        m_children.AddRange(rvfloors);
        }

        private void FillFloorGameObject()
        {
            List<GameObject> floorMainGo = new List<GameObject>();
         
            for (int i = 0; i < GlobalManager.Instance.FloorMainGo.transform.childCount; i++)
            {
	            floorMainGo.Add(GlobalManager.Instance.FloorMainGo.transform.GetChild(i).gameObject);
            }

            // Bubble sort by AltitudeRange.Item1, highest first: a pair is swapped when the
            // earlier one is lower. Floors at 0 and 3 end up ordered 3, 0. Each GameObject name
            // must match a floor name known to TourManager.
            for (int i = 0; i < floorMainGo.Count; i++)
            {
	            for (int j = 0; j < floorMainGo.Count - 1; j++)
	            {
		            ProjectFloor floor01 = GlobalManager.Instance.TourManager.GetFloorByName(floorMainGo[j].name);
		            ProjectFloor floor02 = GlobalManager.Instance.TourManager.GetFloorByName(floorMainGo[j+1].name);

		            if (floor01.AltitudeRange.Item1 < floor02.AltitudeRange.Item1)
		            {
			            GameObject transformTemp = floorMainGo[j+1];
			            floorMainGo[j+1] = floorMainGo[j];
			            floorMainGo[j] = transformTemp;
		            }
	            }
            }

            // Only read for i > 0, by which point it holds the upper floor's Item2.
            float altitudeFloorUp = 0f;
            for (int i = 0; i < floorMainGo.Count; i++)
            {
	            Transform child = floorMainGo[i].transform;
	            ProjectFloor realFloor = GlobalManager.Instance.TourManager.GetFloorByName(child.name);
	            RealFloorBehaviour realFloorScript = child.GetComponent<RealFloorBehaviour>();
                
	            realFloorScript.ProjectFloor = realFloor;

	            (Vector4 Item1, Vector4 Item2) calage = realFloorScript.ProjectFloor.Calage;

                BoxCollider boxCollider = child.GetComponent<BoxCollider>();

                // A lower bound equal to float.MinValue counts as unset and becomes Item1 minus
                // 1.8. An unset upper bound on the top floor becomes 5 above Item1 or above Item2.
                // For Item1 = 10 with both bounds unset, the band is 8.2 to 15.
                if (i == 0) // si c'est le plancher le plus haut change la valeur de l'altitude maximal à 5m au-dessus du sol du plancher
                {
                    if (Math.Abs(realFloor.AltitudeRange.Item2 - Single.MinValue) < 0.0001f)
                    {
                        realFloor.AltitudeRange.Item2 = realFloor.AltitudeRange.Item1 - 1.8f;
                        if (Math.Abs(realFloor.AltitudeRange.Item3 - Single.MaxValue) < 0.0001f)
                        {
                            realFloor.AltitudeRange.Item3 = realFloor.AltitudeRange.Item1 + 5f;
                        }
                    }
            
                    else if (Math.Abs(realFloor.AltitudeRange.Item3 - Single.MaxValue) < 0.0001f)
                    {
                        realFloor.AltitudeRange.Item3 = realFloor.AltitudeRange.Item2 + 5f + 0f;
                    }
                }
                else //si c'est un autre plancher set l'altitude max à l'altitude min du plancher du dessus
                {
                    if (Math.Abs(realFloor.AltitudeRange.Item2 - Single.MinValue) < 0.0001f)
                    {
                        realFloor.AltitudeRange.Item2 = realFloor.AltitudeRange.Item1 - 1.8f;
                        if (Math.Abs(realFloor.AltitudeRange.Item3 - Single.MaxValue) < 0.0001f)
                        {
                            realFloor.AltitudeRange.Item3 = altitudeFloorUp;
                        }
                    }
                    else if (Math.Abs(realFloor.AltitudeRange.Item3 - Single.MaxValue) < 0.0001f)
                    {
                        realFloor.AltitudeRange.Item3 = altitudeFloorUp;
                    }
                }

                // Carried forward so the next, lower floor can use it as its top.
                altitudeFloorUp = realFloor.AltitudeRange.Item2 ;
               
                // For a band of 8.2 to 15, height is 6.8 and the collider centre sits at y = 11.6.
                float height = realFloor.AltitudeRange.Item3 - realFloor.AltitudeRange.Item2;
                float yHalf = height / 2 + realFloor.AltitudeRange.Item2;

                // The horizontal centre is the floor's calage x and y offset by Origin's x and z.
                // The footprint is fixed at 500 by 500.
                boxCollider.center = new Vector3(calage.Item1.x + Origin.x, yHalf, calage.Item1.y + Origin.z);
                boxCollider.size = new Vector3(500, height, 500);

                if (realFloorScript.ProjectFloor == null)
                {
                    DebugUtil.Log(LogType.Log, $"No real floor infos: {realFloorScript.name}");
                }

                // The floor behaviour gets the collider's bounds after it has been sized and
                // placed.
                realFloorScript.SetBounds(boxCollider.bounds);
            }
        }
        
        public List<ProjectStation> GetAllLocators()
        {
	        List<ProjectStation> rvLocators = new List<ProjectStation>();
	        foreach(ProjectFloor rvFloor in GetAllPlanchers())
	        {
		        // Stations are gathered floor by floor, in child order.
		        rvLocators.AddRange(rvFloor.GetStations());
	        }

	        return rvLocators;
        }

        #endregion

        public List<ProjectFloor> GetAllPlanchers()
        {
	        // Children that are not ProjectFloor come back as null entries.
	        return m_children.ConvertAll(node => node as ProjectFloor);
        }
    }
}
