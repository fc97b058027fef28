using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Script.Pov.IO.MslImport;
using UnityEngine;
using JetBrains.Annotations;
using Script.Util;
using WebSocketSharp;

namespace Script.Pov.IO
{
	/// <summary>
	/// A locator node.
	/// </summary>
	public class ProjectStation : ProjectNode
	{
		
		#region FIELDS
		
		private DirectoryInfo _ZoomDirectory;
		private readonly DirectoryInfo m_protoFolder;
		private readonly DirectoryInfo m_msResFolder;
		private readonly DirectoryInfo m_imgFolder;
		[Obsolete] public       FileInfo[] CubeMapImages;
		private FileInfo           m_thumbnailFile;
		public MslImport.MslSource MslSource;

		#endregion
		
		#region PROPERTIES
		
		public Bitmap Thumbnail { get; private set; }
		
		public ProjectFloor Floor => Father as ProjectFloor;
		
		public ProjectRoot Root => Floor?.Root;

		public MSLocator Locator { get; }

		public DirectoryInfo ZoomDirectory
		{
			get => _ZoomDirectory;
			private set => _ZoomDirectory = value;
		}

		public PanoramicPovImages Images { get; private set; }

		public bool IsValid { get; private set; }

		/// <summary>
		/// Throws if the station has no floor parent.
		/// </summary>
		public bool IsMSFormat =>  Floor.IsMS && (IsPanoramicStandard || IsPanoramicProto || IsPanoramicMs);

		/// <summary>
		/// The folder fields are set only on the constructor's success path, so these checks rely
		/// on IsValid being true first.
		/// </summary>
		private bool IsPanoramicProto => IsValid && m_protoFolder.Exists;

		private bool IsPanoramicStandard => IsValid && m_imgFolder.Exists;
		
		private bool IsPanoramicMs => IsValid && m_msResFolder.Exists;

		public bool IsUHD => (IsPanoramicStandard || IsPanoramicMs) && Locator.IsUHD;
		
		public Matrix4x4 ImageMatrix => Locator?.sphereTransformationMatrix ?? Matrix4x4.identity;

		#endregion

		/// <summary>
		/// Constructeur de Locator Pano original
		/// </summary>
		/// <param name="path"> chemin d'accès répertoire de l'échelon</param>
		/// <param name="father">Noeud Niveau, parent du locator</param>
		public ProjectStation(string path, ProjectFloor father)
			: this(path, "", father)
		{}

		/// <summary>
		/// Creates a locator (Old version for projects)
		/// </summary>
		/// <param name="nodePath">chemin d'accès répertoire de l'échelon</param>
		/// <param name="locatorPath">chemin d'accès fichier.loc</param>
		/// <param name="father">Noeud Niveau, parent du locator</param>
		public ProjectStation(string nodePath, string locatorPath, ProjectFloor father) 
			: this(nodePath, locatorPath, father, null)
		{}
        
        public bool HasLoadedImages { get; private set; }
        
		/// <summary>
		/// Constructeur de Locator Pano
		/// </summary>
		/// <param name="nodePath">chemin d'accès répertoire de l'échelon</param>
		/// <param name="locatorPath">chemin d'accès fichier.loc</param>
		/// <param name="father">Noeud Niveau, parent du locator</param>
		public ProjectStation(
			string                    nodePath,
			string                    locatorPath,
			ProjectFloor                father,
			Dictionary<string, Dictionary<string, string>> locatorsCache,
			bool                        loadImagesOnStart = true,
			[CanBeNull] string          key = null)
		{
			m_father = father;

            // Combining with an empty locatorPath makes NodePath the station folder itself.
            NodePath = Path.Combine(nodePath, locatorPath);
			
			if (NodePath == null || RvUtil.IsEmpty(NodePath))
			{
				IsValid = false;
				return;
			}

			FileInfo locatorFile = new FileInfo(NodePath);
			
			// When a key exists the encrypted locator extension is used for both the file check
			// and the locator read.
			if (key != null)
			{
				locatorFile = locatorFile.ReplaceExtension(ExtensionUtil.LOC_CRYPTO);
				locatorPath = locatorPath.ReplaceExtension(ExtensionUtil.LOC_CRYPTO);
			}
			
			DirectoryInfo locatorFolder  = locatorFile.Directory;
			
			if (!locatorFile.Exists)
			{
				IsValid = false;
				return;
			}

			m_msResFolder    = new DirectoryInfo(Path.Combine(locatorFolder.FullName, "RES"));        // MS locators only have RES folders
			m_protoFolder    = new DirectoryInfo(Path.Combine(locatorFolder.FullName, "PROTO"));      // projects with PROTO instead of IMG are deprecated.
			m_imgFolder      = new DirectoryInfo(Path.Combine(locatorFolder.FullName, "IMG"));        // ViSu locators and MS locators have IMG folders
			// Locator is read before images so that Name and IsUHD are available either way.
			Locator       = new MSLocator(nodePath, locatorPath, locatorsCache, key);

			Name          = Locator.name;

			// Images can be loaded later through TryLoadImages; until then the station counts as
			// valid without images.
			if (!loadImagesOnStart) // avoids building
			{
				IsValid = true;
				return;
			}
			
			TryLoadImages();
		}

		public void TryLoadImages()
		{
			var nodeFile = new FileInfo(NodePath);

			if (nodeFile.Directory is not {Exists: true})
			{
				IsValid = false;
				return;
			}

			if (m_father is not ProjectFloor floor)
			{
				IsValid = false;
				return;
			}
			
			// The RES folder takes precedence over IMG for MS floors; non-MS floors always use the
			// CUB layout.
			if (floor.IsMS && m_msResFolder.Exists)
			{
				LoadMslFormatImages();
			}
			else if (floor.IsMS && m_imgFolder.Exists)
			{
				LoadStandardMSFormatImages();
			}
			else
			{
				Images = null;
				LoadOldFormatImages(nodeFile.Directory);
			}
		}

		/// <summary>
		/// Legacy Note : This is a new format for MS-format locator standard panoramics. Old MS standard Pano only need the 6 images in folder /IMG, thumbnail not required.
		/// However, we might have many PanoImg stored in folder IMG, thus:
		/// -> We need to determine if we must read 6 thumbnails images simultaneously, or use the DX7m config file to read the certain pano image.
		/// </summary>
		private void LoadStandardMSFormatImages()
		{
			// Load Panoramic information
			Images = new PanoramicPovImages(this,m_imgFolder );
			// Validity for this format depends only on whether the panoramic images could be read.
			IsValid        = Images.IsOK;
			
			HasLoadedImages = true;
		}

		private void LoadMslFormatImages()
		{
			// Only the source file is located here; CreateImages must be called afterwards to
			// build the images.
			MslSource     = new MslSource(GetMsFile(m_msResFolder));
			// Load the first image for the locator
			m_thumbnailFile = PanoramicPovImages.GetLowResThumbnail(MslSource.GetSourceFile());
			// Marked valid without checking that a .mss or .msl file was found.
			IsValid       = true;
			
			HasLoadedImages = true;
		}

        /// <summary>
        /// Code from PovModel.cs from PovTool var RvMSLocator.
        /// Created this class to facilitate the loading of a PovMSLocator image to Unity
        /// </summary>
        public void CreateImages()
        {
            // Build must run before CreateImages and before images are taken from the current
            // file.
            MslSource.Build();
            MslSource.CreateImages();
            Images = new PanoramicPovImages(this, MslSource.GetAllImagesInCurrentFile(), MslSource.GetSourceFile());
        }
        

        /// <summary>
        /// // Backwards compatibility methods. When we were still using old formats, where the projects would have a 'CUB' folder that contained 6 pano images for instance.
        /// </summary>
        /// <param name="locatorFolder"></param>
        private void LoadOldFormatImages(DirectoryInfo locatorFolder)
		{
			// Read proto folder
			if (m_protoFolder.Exists)
			{
				// A PROTO folder makes the station invalid even when a CUB folder exists.
				Debug.LogError("Proto folders aren't handled anymore :" + m_protoFolder.FullName);
				IsValid = false;
				return;
			}

			// Read CUB folder
			DirectoryInfo locatorCubFolder = new DirectoryInfo(Path.Combine(locatorFolder.FullName, "CUB"));
			if (!locatorCubFolder.Exists)
			{
				IsValid = false;
				DebugUtil.Log(LogType.Log ,"[ProjectStation] Couldn't find a 'CUB' folder. Remember that old projects' structure is no more supported. Use MS/ViSu projects' structure or ViSu 'CUB' structure");
				return;
			}

			foreach (DirectoryInfo info in locatorCubFolder.GetDirectories())
			{
				// If several subfolder names contain "zoom", the last one enumerated wins.
				if (info.Name.ToLower().Contains("zoom"))
				{
					ZoomDirectory = info;
				}
			}

			// Fill thumbnails and cube map
			CubeMapImages = new FileInfo[6];
			int iterator  = 0;
			foreach (FileInfo info in locatorCubFolder.GetFiles())
			{
				// Files whose names contain "_z" are thumbnails and never count toward the six
				// cube faces.
				if (info.Name.ToLower().Contains("_z"))
				{
					m_thumbnailFile = info;
					continue;
				}
				else if (info.IsPNG() ||
				         info.IsJPG() ||
				         info.IsMYJ() ||
				         info.IsMYG())
				{
					// More than six face images stops reading; the count still equals six, so the
					// station remains valid.
					if (iterator >= CubeMapImages.Length)
					{
						DebugUtil.Log(LogType.Log,"Error reading images:" + locatorCubFolder.FullName);
						break;
					}

					CubeMapImages[iterator] = info;
					iterator++;
				}

			}

			// Valid only with exactly six face images; face order follows file enumeration order.
			IsValid = iterator == CubeMapImages.Length;
			HasLoadedImages = true;
		}

		public void ObtainThumbnail()
		{
			// The first thumbnail is cached; later calls never reload it.
			if (Thumbnail != null) return; // No need to set thumbnails if they are already defined.
			
			Image image;
			if (m_thumbnailFile != null)
			{
				image = VSImageReader.ReadImage(m_thumbnailFile);
			}
			else if (Images != null)// New MS format. New MS locators don't have all 6 images (lodm1_0.png, lodm1_1.png, ...). The only image is first.png
			{
				m_thumbnailFile = Images.LowResPath;
				image       = VSImageReader.ReadImage(m_thumbnailFile);
			}
			else
			{
				return;
			}
			
			if( image != null)
			{
				// Thumbnails are always scaled to 256 by 128 whatever the source size.
				Thumbnail = new Bitmap (image, 256, 128);
			}
		}
        
        private FileInfo GetMsFile(DirectoryInfo directoryInfo)
        {
	        foreach (FileInfo fileInfo in directoryInfo.GetFiles())
	        {
		        // Returns the first matching file in enumeration order, or null if there is none.
		        if (fileInfo.Extension.Contains("mss") || fileInfo.Extension.Contains("msl"))
		        {
			        return fileInfo;
		        }
			}

			return null;
        }
	}
}
