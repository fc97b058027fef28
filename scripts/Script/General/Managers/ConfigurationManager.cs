/*
 * Loads user, graphics, network and assets settings from .conf files and exposes each setting as a
 * property that notifies listeners when it changes. Initialize finds the folder above the
 * application data folder, reads any recognised files from the override path and then from that
 * folder, and fills the backing fields. Each setting is looked up through its ConfigReference
 * attribute, which gives the file type and the key to search. Setters raise one of four per-file
 * events, but only after initialisation has finished and while no batched ExecuteActionThenUpdate
 * action is running. Values from the override folder take precedence, because files are searched
 * in the order they were read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using static Script.CONFIGURATION.ConfigurationMenu;
using Script.General.Config;
using Script.UserMovement;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using VS;
using VS.Interaction;
using WebSocketSharp;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;

namespace Script.General.Managers
{
	/// <summary>
	/// A plain class rather than a component; it registers itself with the GlobalManager passed to
	/// its constructor, and that manager calls Initialize, Update and Destroy.
	/// </summary>
	[System.Serializable]
	public class ConfigurationManager : VSGenericManager
	{
		#region AttributesAndProperties
		
		/// <summary>
		/// Only files with these four names are loaded, matched without regard to case; any other
		/// file in a scanned folder is ignored.
		/// </summary>
		private const string NETWORKCONFIG_NAME = "network.conf";
		private const string GRAPHICSCONFIG_NAME = "graphics.conf";
		private const string USERCONFIG_NAME = "user.conf";
		private const string ASSETS_NAME = "assets.conf";
		/// <summary>
		/// Its decimal separator is a comma, so float settings are parsed with the existing
		/// dot-to-comma swap regardless of the machine's own culture.
		/// </summary>
		private static readonly CultureInfo DecimalCommaCulture = CultureInfo.GetCultureInfo("fr-FR");

		public bool IsGuiDisplayed
		{
			get => this.m_isGuiActive;
			set { this.m_isGuiActive = value; }
		}

		/// <summary>
		/// Kept only to register this manager; Initialize reads the override path through
		/// GlobalManager.Instance instead.
		/// </summary>
		private readonly GlobalManager m_globalParameters;

		/// <summary>
		/// Decides which base folder Initialize uses; the only defined value is DataPath, and any
		/// other value throws.
		/// </summary>
		[SerializeField]
		private StandardConfigurationPath m_defaultConfigurationPathMode;

		private enum StandardConfigurationPath
		{
			DataPath,
		}

		[SerializeField]
		private bool m_isGuiActive;
			
		/// <summary>
		/// Holds every parsed file in the order it was read, override folder first, so lookups that
		/// take the first match favour override files.
		/// </summary>
		[SerializeField]
		private readonly List<ConfigurationFile> m_confFiles = new List<ConfigurationFile>();
			
		/// <summary>
		/// Set by Initialize to the parent of Application.dataPath, or to dataPath itself when it
		/// has no parent.
		/// </summary>
		private string m_defaultConfigPath;

		#region UserConfigurationAttributes
		
		/// <summary>
		/// Each user setter stores the value and then raises OnUserConfigurationUpdated through
		/// UpdateUserConfiguration, which does nothing before initialisation or inside a batched
		/// action.
		/// </summary>
		[ConfigReference(typeof(UserConfig), "PAS_DEPLACEMENT")]
		public float ExportedSpeed
		{
			get => this.m_exportedSpeed;
			set
			{
				this.m_exportedSpeed = value;
				this.UpdateUserConfiguration();
			}
		}
		[ConfigReference(typeof(UserConfig), "VITESSE_DEPLACEMENT_VERTICAL")]
		public float ExportedSpeedVertical
		{
			get => this.m_exportedSpeedVertical;
			set
			{
				this.m_exportedSpeedVertical = value;
				this.UpdateUserConfiguration();
			}
		}
		[ConfigReference(typeof(UserConfig), "VITESSE_SPRINT")]
		public float SprintMultiplier
		{
			get => this.m_sprintMultiplier;
			set
			{
				this.m_sprintMultiplier = value;
				this.UpdateUserConfiguration();
			}
		}

		/// <summary>
		/// Besides storing the mode, the setter passes it to the left hand's navigation holder when
		/// the player's left hand is a VSHand that passes its truth test. It raises
		/// OnNavigationChange without the initialisation and batching checks, then the user update.
		/// Startup loading writes the field directly, so no hand is touched and no event fires
		/// then.
		/// </summary>
		[ConfigReference(typeof(UserConfig), "NAVIGATION_MODE")]
		public MoveManager.MovementMode NavigationMode
		{
			get => this.m_navigationMode;
			set
			{
				this.m_navigationMode = value;
				if(VSPlayer.Instance.leftHand is VSHand leftVsHand && leftVsHand)
				{
					leftVsHand.NavigationHolder.SelectedNavMode = value;
				}
				this.OnNavigationChange?.Invoke();
				this.UpdateUserConfiguration();
			}
		}
		[SerializeField]
		private MoveManager.MovementMode m_navigationMode = MoveManager.MovementMode.Teleportation;
		/// <summary>
		/// Mirrors NavigationMode for the right hand. At startup only the left-hand mode is loaded,
		/// because GetParameterValue is asked only for "NavigationMode".
		/// </summary>
		[ConfigReference(typeof(UserConfig), "NAVIGATION_MODE")]
		public MoveManager.MovementMode NavigationModeRightHand
		{
			get => this.m_navigationModeRightHand;
			set
			{
				this.m_navigationModeRightHand = value;
				if(VSPlayer.Instance.rightHand is VSHand rightVsHand && rightVsHand)
				{
					rightVsHand.NavigationHolder.SelectedNavMode = value;
				}
				this.OnNavigationChange?.Invoke();
				this.UpdateUserConfiguration();
			}
		}
		[SerializeField]
		private MoveManager.MovementMode m_navigationModeRightHand = MoveManager.MovementMode.Teleportation;

		/// <summary>
		/// Has no ConfigReference attribute, so it is never loaded from a file; it reads and moves
		/// the player transform directly.
		/// </summary>
		public Vector3 PlayerPosition
		{
			get => VSPlayer.Instance.transform.position;
			set => VSPlayer.Instance.transform.position = value;
		}

		/// <summary>
		/// The height lives on the VSPlayer instance and not in this class. The startup loader uses
		/// this setter so that the player receives the file value; the update call inside it is a
		/// no-op at that point because Initialized is still false.
		/// </summary>
		[ConfigReference(typeof(UserConfig), "TAILLE_UTILISATEUR")]
		public float PlayerHeight
		{
			get => VSPlayer.Instance.UserHeight;
			set
			{
				VSPlayer.Instance.UserHeight = value;
				this.UpdateUserConfiguration();
			}
		}

        /// <summary>
        /// Holds the normalised language name. Startup loading only ever stores "ENGLISH" or
        /// "FRANCAIS", but the setter accepts any string.
        /// </summary>
        [ConfigReference(typeof(UserConfig), "LANGUE")]
        public string Langue
        {
			get => this.m_langue;
			set
			{
				this.m_langue = value;
				this.UpdateUserConfiguration();
			}
        }

		[ConfigReference(typeof(UserConfig), "DEFAULT_WEB_URL")]
		public string DefaultWebUrl
		{
			get => this.m_defaultWebUrl;
			set
			{
				this.m_defaultWebUrl = value;
				this.UpdateUserConfiguration();
			}
		}

		/// <summary>
		/// These serialized defaults are used whenever a key is absent from every loaded file.
		/// </summary>
		[SerializeField]
		private float m_exportedSpeed = 1f;
		[SerializeField]
		private float m_sprintMultiplier = 3f;
		[SerializeField]
		private float m_userHeight = 1.75f;
		[SerializeField]
		private float m_exportedSpeedVertical = 1f;
		
		[SerializeField] 
		private string m_langue = "FRANCAIS";
		
		[SerializeField]
		private string m_defaultWebUrl = "https://www.google.fr";
		
		#endregion

		#region GraphicsConfigurationAttributes

		/// <summary>
		/// Graphics setters follow the same pattern as the user ones and raise
		/// OnGraphicsConfigurationUpdated.
		/// </summary>
		[ConfigReference(typeof(GraphicsConfig), "RAM_DEPTH")]
		public int RamDepth
		{
			get => this.m_ramDepth;
			set
			{
				this.m_ramDepth = value;
				this.UpdateGraphicsConfiguration();
			}
		}
		[ConfigReference(typeof(GraphicsConfig), "RAM_DURATION_LIMIT")]
		public double RamDurationLimit
		{
			get => this.m_ramDurationLimit;
			set
			{
				this.m_ramDurationLimit = value;
				this.UpdateGraphicsConfiguration();
			}
		}
		[ConfigReference(typeof(GraphicsConfig), "DEPTH_LIMIT")]
		public float DepthLimit
		{
			get => this.m_depthLimit;
			set
			{
				this.m_depthLimit = value;
				this.UpdateGraphicsConfiguration();
			}
		}
		[ConfigReference(typeof(GraphicsConfig), "FRUSTUM_COEF")]
		public int FrustumCoefficient
		{
			get => this.m_frustumCoefficient;
			set
			{
				this.m_frustumCoefficient = value;
				this.UpdateGraphicsConfiguration();
			}
		}
		/// <summary>
		/// Keeps the coefficient exactly as loaded from graphics.conf, apart from
		/// FrustumCoefficient, which later setters may change. Its setter raises no event.
		/// </summary>
		public int FrustumCoefficientFromGraphicsConf
		{
			get => this.m_frustumCoefficientFromGraphicsConf;
			set { this.m_frustumCoefficientFromGraphicsConf = value; }
		}
		[ConfigReference(typeof(GraphicsConfig), "NB_POINTS_MAX")]
		public long MaxPointsNumber
		{
			get => this.m_maxPointsNumber;
			set
			{
				this.m_maxPointsNumber = value;
				this.UpdateGraphicsConfiguration();
			}
		}
		
		[SerializeField]
		private int m_ramDepth = 3;
		/// <summary>
		/// 1000 * 60 * 2 evaluates to 120000.
		/// </summary>
		[SerializeField]
		private double m_ramDurationLimit = 1000 * 60 * 2;
		[SerializeField]
		private float m_depthLimit = 0.15f;
		[SerializeField]
		private int m_frustumCoefficient = 3;
		/// <summary>
		/// The cast gives 100000000.
		/// </summary>
		[SerializeField]
		private long m_maxPointsNumber = (long) 1e8;
		private int m_frustumCoefficientFromGraphicsConf = 3;
		#endregion

		#region networkConfigurationAttributes
		
		/// <summary>
		/// Network setters return early when the new string equals the current one, so assigning an
		/// unchanged value raises no OnNetworkConfigurationUpdated.
		/// </summary>
		[ConfigReference(typeof(NetworkConfig), "LOCAL_SERVER_IP_ADDRESS")]
		public string LocalServerIpAddress
        {
			get => this.m_localServerIpAddress;
			set
			{
				if (this.m_localServerIpAddress.Equals(value))
				{
					return;
				}
				this.m_localServerIpAddress = value;
				this.UpdateNetworkConfiguration();
			}
        }

		[ConfigReference(typeof(NetworkConfig), "NOM_UTILISATEUR")]
		public string NetworkUserName
        {
			get => this.m_networkUserName;
			set 
			{ 
				if (this.m_networkUserName.Equals(value))
				{
					return;
				}
				this.m_networkUserName = value;
				this.UpdateNetworkConfiguration();
			}
		}
		[ConfigReference(typeof(NetworkConfig), "NOM_ENTREPRISE")]
		public string NetworkUserCompanyName
        {
			get => this.m_networkUserCompanyName;
			set
			{
				if (this.m_networkUserCompanyName.Equals(value))
				{
					return;
				}
				this.m_networkUserCompanyName = value;
				this.UpdateNetworkConfiguration();
			}
        }

		[ConfigReference(typeof(NetworkConfig), "DOSSIER_PARTAGE_AVATAR")]
		public string FolderSharedAvatars
        {
			get => this.m_folderSharedAvatars;
			set 
			{
				if (this.m_folderSharedAvatars.Equals(value))
				{
					return;
				}
				this.m_folderSharedAvatars = value;
				this.UpdateNetworkConfiguration();
			} 
        }

		[SerializeField]
		private string m_localServerIpAddress = "";
		[SerializeField]
		private string m_networkUserName = "";
		[SerializeField]
		private string m_networkUserCompanyName = "";
		[SerializeField]
		private string m_folderSharedAvatars = "";
		#endregion

		#region AssetsConfigurationAttributes

		/// <summary>
		/// Asset path setters skip the update when the string is unchanged, like the network ones.
		/// </summary>
		[ConfigReference(typeof(AssetsConfig), "API_LIBRARY")]
		public string ApiLibraryPath { 
			get => this.m_apiLibraryPath;
			set
			{
				if (this.m_apiLibraryPath.Equals(value))
					return;
				this.m_apiLibraryPath = value;
				this.UpdateAssetsConfiguration();
			}
		}

		[ConfigReference(typeof(AssetsConfig), "API_SIGNALS")]
		public string ApiSignalsPath {
			get => this.m_apiSignalsPath;
			set
			{
				if (this.m_apiSignalsPath.Equals(value))
					return;
				this.m_apiSignalsPath = value;
				this.UpdateAssetsConfiguration();
			}
		}

		/// <summary>
		/// List.Equals compares references, so assigning the same list instance is ignored, while a
		/// new list with identical contents still stores it and raises the assets event.
		/// </summary>
		[ConfigReference(typeof(AssetsConfig), "STD_MODELS_LIBRARY")]
		public List<string> ModelsLibraries {
			get => this.m_modelsLibrariesPath;
			set
			{
				if (m_modelsLibrariesPath.Equals(value))
					return;
				this.m_modelsLibrariesPath = value;
				this.UpdateAssetsConfiguration();
			}
		}


		[SerializeField]
		private string m_apiLibraryPath = "";
		[SerializeField]
		private string m_apiSignalsPath = "";
		[SerializeField]
		private List<string> m_modelsLibrariesPath = new List<string>();

		#endregion
		
		//For IHM settings
		public VSConfigurationIHMManager VSConfigurationIhmManager { get; private set; }
		
		#region Events

		/// <summary>
		/// Every configuration event passes this manager, so listeners read the current values from
		/// the properties after being notified.
		/// </summary>
		public UnityAction<ConfigurationManager> OnUserConfigurationUpdated;
		public UnityAction<ConfigurationManager> OnGraphicsConfigurationUpdated;
		public UnityAction<ConfigurationManager> OnNetworkConfigurationUpdated;
		public UnityAction OnNavigationChange;
		public UnityAction<ConfigurationManager> OnAssetsConfigurationUpdated;
		// The setters' updates wait while ExecuteActionThenUpdate's action runs.
		private bool m_updatesWait;
		
		#endregion

		#endregion

		#region Context methods

		/// <summary>
		/// Registration happens during construction, before Initialize has read any file.
		/// </summary>
		public ConfigurationManager(GlobalManager instance)
		{
			this.m_globalParameters = instance;
			this.m_globalParameters.Register(this);
		}

		/// <summary>
		/// To be able to update the configuration manager from ihm or wherever else, we have to register the ihm manager first.
		/// </summary>
		public void RegisterIhm(VSConfigurationIHMManager vsConfigurationIhmManager)
		{
			this.VSConfigurationIhmManager = vsConfigurationIhmManager;
		}

        /// <summary>
        /// The order matters: files are read first, then values are parsed while Initialized is
        /// still false, so setters used during parsing raise nothing. Initialized is then set, and
        /// UpdateAllConfigurations raises all four events once.
        /// </summary>
        public override void Initialize()
		{
			// For example, a dataPath of C:/Game/Game_Data gives C:/Game as the folder searched
			// for the .conf files.
			if (this.m_defaultConfigurationPathMode == StandardConfigurationPath.DataPath)
			{
				this.m_defaultConfigPath = UnityEngine.Application.dataPath;
				DirectoryInfo confPathParent = new DirectoryInfo(this.m_defaultConfigPath);
				this.m_defaultConfigPath = confPathParent.Parent != null ? confPathParent.Parent.FullName : this.m_defaultConfigPath;
			}
			else
			{
				throw new System.ArgumentOutOfRangeException();
			}

			// The override folder is read before the default folder, so its files come first in
			// m_confFiles and their keys win in GetFirstResult.
			if (!GlobalManager.Instance.OverrideConfPath.IsNullOrEmpty())
			{
				this.ReadConfigurationFiles(GlobalManager.Instance.OverrideConfPath);
			}
			this.ReadConfigurationFiles(this.m_defaultConfigPath);
			this.InitializeConfigurationValues();
			base.Initialized = true;
			this.UpdateAllConfigurations();
		}

		/// <summary>
		/// Scans only the top level of the folder. Each recognised file is wrapped in its config
		/// type, added to m_confFiles and parsed right away with Read. A missing folder makes
		/// GetFiles throw.
		/// </summary>
		private void ReadConfigurationFiles(string path)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			foreach (FileInfo file in directoryInfo.GetFiles())
			{
				ConfigurationFile conf = file.Name.ToLower() switch
				{
					var name when string.Equals(name, USERCONFIG_NAME, StringComparison.OrdinalIgnoreCase) => new UserConfig(file),
					var name when string.Equals(name, GRAPHICSCONFIG_NAME, StringComparison.OrdinalIgnoreCase) => new GraphicsConfig(file),
					var name when string.Equals(name, NETWORKCONFIG_NAME, StringComparison.OrdinalIgnoreCase) => new NetworkConfig(file),
					var name when string.Equals(name, ASSETS_NAME, StringComparison.OrdinalIgnoreCase) => new AssetsConfig(file),
					_ => null
				};
				// Files with any other name are skipped without a message.
				if(conf == null)
					continue;
				
				this.m_confFiles.Add(conf);
				conf.Read();
			}
		}

		#region InitializingConfigurationValuesFromConfigurationFiles

		/// <summary>
		/// The Initialized guard stops the values from being parsed a second time once startup is
		/// complete. The four groups are independent of each other.
		/// </summary>
		private void InitializeConfigurationValues()
		{
			if (this.Initialized)
			{
				return;
			}
			this.InitializeUserValues();
			this.InitializeGraphicsValues();
			this.InitializeNetworkValues();
			this.InitializeAssetsValues();
		}


		#region user

		/// <summary>
		/// Each string passed to GetParameterValue must match a property name exactly, because the
		/// lookup finds the ConfigReference attribute by reflecting over property names.
		/// </summary>
		private void InitializeUserValues()
		{
			List<string> exportedSpeedValues = this.GetParameterValue("ExportedSpeed");
			List<string> exportedSpeedVerticalValues = this.GetParameterValue("ExportedSpeedVertical");
			List<string> sprintMultiplierValues = this.GetParameterValue("SprintMultiplier");
			List<string> navigationModeValues = this.GetParameterValue("NavigationMode");
			List<string> userHeightValues = this.GetParameterValue("PlayerHeight");
			List<string> langueValues = this.GetParameterValue("Langue");
			List<string> defaultWebUrlValues = this.GetParameterValue("DefaultWebUrl");

            this.InitializeExportedSpeed(exportedSpeedValues);
			this.InitializeExportedSpeedVertical(exportedSpeedVerticalValues);
			this.InitializeSprintMultiplier(sprintMultiplierValues);
			this.InitializeNavigationMode(navigationModeValues);
			this.InitializeUserHeightValues(userHeightValues);
            this.InitializeLangueValues(langueValues);
			this.InitializeDefaultUrlValues(defaultWebUrlValues);
		}

		/// <summary>
		/// When several values are present, an error is logged and the first value is still used.
		/// An absent key keeps the serialized default.
		/// </summary>
		private void InitializeNavigationMode(List<string> navigationModeValues)
		{
			if (!navigationModeValues.IsNullOrEmpty())
			{
				if (navigationModeValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Navigation mode Value should only contains one value but it has {navigationModeValues.Count.ToString()}");
				}

				this.m_navigationMode = this.NavigationModeFromStringToMovementMode(navigationModeValues[0]);
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive. For example, "FREE" gives Free, while "free" or
		/// any unknown word falls back to Teleportation.
		/// </summary>
		private MoveManager.MovementMode NavigationModeFromStringToMovementMode(string navMode)
		{
			return navMode switch
			{
				"TELEPORTATION" => MoveManager.MovementMode.Teleportation,
				"FREE" => MoveManager.MovementMode.Free,
				"HORIZONTAL" => MoveManager.MovementMode.HorizontalNavigation,
				"VERTICAL" => MoveManager.MovementMode.VerticalNavigation,
				_ => MoveManager.MovementMode.Teleportation
			};
		}

		/// <summary>
		/// The reverse of NavigationModeFromStringToMovementMode. Any mode not listed keeps the
		/// initial "TELEPORTATION".
		/// </summary>
		private string NavigationModeFromMovementModeToString(MoveManager.MovementMode mode)
		{
			string outp = "TELEPORTATION";
			switch (mode)
			{
				case MoveManager.MovementMode.Free:
					outp = "FREE";
					break;
				case MoveManager.MovementMode.HorizontalNavigation:
					outp = "HORIZONTAL";
					break;
				case MoveManager.MovementMode.Teleportation:
					outp = "TELEPORTATION";
					break;
				case MoveManager.MovementMode.VerticalNavigation:
					outp = "VERTICAL";
					break;
			}
			return outp;
		}

		/// <summary>
		/// Like the other single-value loaders, it logs when there are extra values and then parses
		/// only the first.
		/// </summary>
		private void InitializeSprintMultiplier(List<string> sprintMultiplierValues)
		{
			if (!sprintMultiplierValues.IsNullOrEmpty())
			{
				if (sprintMultiplierValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Sprint multiplier Value should only contains one value but it has {sprintMultiplierValues.Count.ToString()}");
				}

				// The dot is swapped for a comma before parsing with a decimal-comma culture, so
				// "1.5" and "1,5" in the file give the same value. Int, long and double values below
				// are parsed without this swap.
				if (!float.TryParse(sprintMultiplierValues[0].Replace(".", ","), NumberStyles.Float, DecimalCommaCulture, out this.m_sprintMultiplier))
				{
					Debug.LogError($"[Configuration] Couldn't parse as float the string {sprintMultiplierValues[0]}");
				}
			}
		}

        private void InitializeExportedSpeed(List<string> exportedSpeedValues)
        {
			if (!exportedSpeedValues.IsNullOrEmpty())
			{
				if (exportedSpeedValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Exported Speed Value should only contains one value but it has {exportedSpeedValues.Count.ToString()}");
				}

				if (!float.TryParse(exportedSpeedValues[0].Replace(".", ","), NumberStyles.Float, DecimalCommaCulture, out this.m_exportedSpeed))
				{
					Debug.LogError($"[Configuration] Couldn't parse as float the string {exportedSpeedValues[0]}");
				}
			}
		}

		private void InitializeExportedSpeedVertical(List<string> exportedVerticalSpeedValues)
		{
			if (!exportedVerticalSpeedValues.IsNullOrEmpty())
			{
				if (exportedVerticalSpeedValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Exported Speed Vertical Value should only contains one value but it has {exportedVerticalSpeedValues.Count.ToString()}");
				}

				if (!float.TryParse(exportedVerticalSpeedValues[0].Replace(".", ","), NumberStyles.Float, DecimalCommaCulture, out this.m_exportedSpeedVertical))
				{
					Debug.LogError($"[Configuration] Couldn't parse as float the string {exportedVerticalSpeedValues[0]}");
				}
			}
		}

		/// <summary>
		/// Unlike the other float loaders, this one parses into a local and returns on failure, so
		/// the player's current height is kept when the text is not a number.
		/// </summary>
		private void InitializeUserHeightValues(List<string> userHeightValues)
		{
			if (!userHeightValues.IsNullOrEmpty())
			{
				if (userHeightValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Exported Speed Value should only contains one value but it has {userHeightValues.Count.ToString()}");
				}

				if (!float.TryParse(userHeightValues[0].Replace(".", ","), NumberStyles.Float, DecimalCommaCulture, out float userHeight))
				{
					Debug.LogError($"[Configuration] Couldn't parse as float the string {userHeightValues[0]}");
					return;
				}
				// Goes through the property so that VSPlayer receives the height.
				PlayerHeight = userHeight;
			}
		}

        /// <summary>
        /// Maps the file value to "ENGLISH" or "FRANCAIS". More than one value, an empty value or
        /// an unknown word all log an error and set "FRANCAIS". An absent key keeps the serialized
        /// default.
        /// </summary>
        private void InitializeLangueValues(List<string> langueValues)
        {
			if (!langueValues.IsNullOrEmpty())
			{
				if (langueValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Langue Value should only contains one value but it has {langueValues.Count}. Setting default language to FRENCH");
					this.Langue = "FRANCAIS";
					return;
				}
				
				string langue = langueValues[0];
				if (string.IsNullOrEmpty(langue))
				{
					Debug.LogError($"[Configuration] Langue value is null or empty. Setting default language to FRENCH");
					this.Langue = "FRANCAIS";
					return;
				}
				
				// Comparison is made after lowering the case, so "English", "FRANCAIS" and
				// "Français" are all accepted.
				switch (langue.ToLower())
				{
					case "english":
						this.Langue = "ENGLISH";
						break;
					case "francais":
					case "français":
						this.Langue = "FRANCAIS";
						break;
					default:
						Debug.LogError($"[Configuration] Langue value: {langue} is not recognized as a valid value. Setting default language to FRENCH");
						this.Langue = "FRANCAIS";
						break;
				}
			}
		}

		/// <summary>
		/// Several values or an empty value log an error and set a fixed fallback address. A single
		/// non-empty value is stored as it is, without checking its format.
		/// </summary>
		private void InitializeDefaultUrlValues(List<string> defaultWebUrlValues)
		{
			if (!defaultWebUrlValues.IsNullOrEmpty())
			{
				if (defaultWebUrlValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Default Web Url Value should only contains one value but it has {defaultWebUrlValues.Count}. Setting default language to https://www.google.com");
					this.DefaultWebUrl = "https://www.google.com";
					return;
				}

				string defaultWebUrl = defaultWebUrlValues[0];
				if (string.IsNullOrEmpty(defaultWebUrl))
				{
					Debug.LogError($"[Configuration] Default Web Url value is null or empty. Setting default web url to https://www.google.com");
					this.DefaultWebUrl = "https://www.google.com";
					return;
				}
				this.DefaultWebUrl = defaultWebUrl;
			}
		}
		#endregion

		#region graphics

		/// <summary>
		/// Loads the five graphics values in order. Each one is read independently, so a bad entry
		/// affects only its own field.
		/// </summary>
		private void InitializeGraphicsValues()
		{
			List<string> ramDepthValues = this.GetParameterValue("RamDepth");
			List<string> ramDurationLimitValues = this.GetParameterValue("RamDurationLimit");
			List<string> depthLimitValues = this.GetParameterValue("DepthLimit");
			List<string> frustumCoefficientValues = this.GetParameterValue("FrustumCoefficient");
			List<string> maxPointsNumberValues = this.GetParameterValue("MaxPointsNumber");
			
			this.InitializeRamDepth(ramDepthValues);
			this.InitializeRamDurationLimit(ramDurationLimitValues);
			this.InitializeDepthLimit(depthLimitValues);
			this.InitializeFrustumCoefficient(frustumCoefficientValues);
			this.InitializeMaxPoint(maxPointsNumberValues);
		}

		private void InitializeRamDepth(List<string> ramDepthValues)
		{
			if (!ramDepthValues.IsNullOrEmpty())
			{
				if (ramDepthValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Ram Depth Value should only contains one value but it has {ramDepthValues.Count.ToString()}");
				}

				// int.TryParse, double.TryParse and long.TryParse here use the current thread
				// culture.
				if (!int.TryParse(ramDepthValues[0], out this.m_ramDepth))
				{
					Debug.LogError($"[Configuration] Couldn't parse as int the string {ramDepthValues[0]}");
				}
			}
		}

		private void InitializeRamDurationLimit(List<string> ramDurationLimitValues)
		{
			if (!ramDurationLimitValues.IsNullOrEmpty())
			{
				if (ramDurationLimitValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Ram Duration Limit Value should only contains one value but it has {ramDurationLimitValues.Count.ToString()}");
				}

				if (!double.TryParse(ramDurationLimitValues[0], out this.m_ramDurationLimit))
				{
					Debug.LogError($"[Configuration] Couldn't parse as double the string {ramDurationLimitValues[0]}");
				}
			}
		}

		private void InitializeDepthLimit(List<string> depthLimitValues)
		{
			if (!depthLimitValues.IsNullOrEmpty())
			{
				if (depthLimitValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Depth Limit Value should only contains one value but it has {depthLimitValues.Count.ToString()}");
				}

				if (!float.TryParse(depthLimitValues[0].Replace(".", ","), NumberStyles.Float, DecimalCommaCulture, out this.m_depthLimit))
				{
					Debug.LogError($"[Configuration] Couldn't parse as float the string {depthLimitValues[0]}");
				}
			}
		}

		/// <summary>
		/// Accepts either an integer or a quality level name. Names are compared with the
		/// upper-cased QualityIndexValuesOrder names in a case-sensitive way, so for example
		/// "OPTIMALE" gives 3, while "Optimale" does not match.
		/// </summary>
		private void InitializeFrustumCoefficient(List<string> frustumCoefficientValues)
		{
			if (!frustumCoefficientValues.IsNullOrEmpty())
			{
				if (frustumCoefficientValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Frustum coefficient Value should only contains one value but it has {frustumCoefficientValues.Count.ToString()}");
				}

				if (!int.TryParse(frustumCoefficientValues[0], out this.m_frustumCoefficient))
				{
					// The levels map as follows: Max gives 2, Optimale gives 3, Moyenne gives 6,
					// Basse gives 10 and Min gives 100. A smaller number goes with a higher
					// quality name.
					if (frustumCoefficientValues[0] == System.Enum.GetName(typeof(QualityIndexValuesOrder),
						QualityIndexValuesOrder.Max).ToUpper())
					{
						this.m_frustumCoefficient = 2;
					}
					else if(frustumCoefficientValues[0] == System.Enum.GetName(typeof(QualityIndexValuesOrder),
						QualityIndexValuesOrder.Optimale).ToUpper())
					{
						this.m_frustumCoefficient = 3;
					}
					else if(frustumCoefficientValues[0] == System.Enum.GetName(typeof(QualityIndexValuesOrder),
						QualityIndexValuesOrder.Moyenne).ToUpper())
					{
						this.m_frustumCoefficient = 6;
					}
					else if(frustumCoefficientValues[0] == System.Enum.GetName(typeof(QualityIndexValuesOrder),
						QualityIndexValuesOrder.Basse).ToUpper())
					{
						this.m_frustumCoefficient = 10;
					}
					else if(frustumCoefficientValues[0] == System.Enum.GetName(typeof(QualityIndexValuesOrder),
							QualityIndexValuesOrder.Min).ToUpper())
					{
						this.m_frustumCoefficient = 100;
					}
					else
					{
						Debug.LogError($"[Configuration] Error in the file graphics.conf the string {frustumCoefficientValues[0]} is not valid ");
					}
				}
				// Runs whenever the key is present, so the graphics.conf snapshot is taken even
				// when the text was neither a number nor a known level.
				this.FrustumCoefficientFromGraphicsConf = this.m_frustumCoefficient;
			}
		}

		private void InitializeMaxPoint(List<string> maxPointsNumberValues)
		{
			if (!maxPointsNumberValues.IsNullOrEmpty())
			{
				if (maxPointsNumberValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Max points Value should only contains one value but it has {maxPointsNumberValues.Count.ToString()}");
				}

				if (!long.TryParse(maxPointsNumberValues[0], out this.m_maxPointsNumber))
				{
					Debug.LogError($"[Configuration] Couldn't parse as long the string {maxPointsNumberValues[0]}");
				}
			}
		}
		#endregion

		#region network
		/// <summary>
		/// Network values are written straight to the fields, which skips the setters' equality
		/// checks and events.
		/// </summary>
		private void InitializeNetworkValues()
		{
			List<string> localServerIpAddressValues = this.GetParameterValue("LocalServerIpAddress");
			List<string> networkUserNameValues = this.GetParameterValue("NetworkUserName");
			List<string> networkCompanyNameValues = this.GetParameterValue("NetworkUserCompanyName");
			List<string> addressFolderSharedAvatar = this.GetParameterValue("FolderSharedAvatars");

			this.InitializeLocalIpAddress(localServerIpAddressValues);
			this.InitializeNetworkNames(networkUserNameValues, networkCompanyNameValues);
			this.InitializeFolderSharedAvatar(addressFolderSharedAvatar);
		}

		/// <summary>
		/// Stores the first value as text without checking whether it is a valid address.
		/// </summary>
		private void InitializeLocalIpAddress(List<string> localServerIpAddressValues)
        {
			if (!localServerIpAddressValues.IsNullOrEmpty())
			{
				if (localServerIpAddressValues.Count > 1)
				{
					Debug.LogError($"[Configuration] Local Server IP Address Value should only contains one value but it has {localServerIpAddressValues.Count.ToString()}");
				}

				this.m_localServerIpAddress = localServerIpAddressValues[0];
			}
		}

		/// <summary>
		/// The user name and the company name are handled separately, so either one may be absent
		/// without affecting the other.
		/// </summary>
		private void InitializeNetworkNames(List<string> userNames, List<string> userCompanyNames)
        {
			if (!userNames.IsNullOrEmpty())
			{
				if (userNames.Count > 1)
				{
					Debug.LogError($"[Configuration] Network User Name Value should only contains one value but it has {userNames.Count.ToString()}");
				}

				this.m_networkUserName = userNames[0];
			}

			if (!userCompanyNames.IsNullOrEmpty())
			{
				if (userCompanyNames.Count > 1)
				{
					Debug.LogError($"[Configuration] Network User's Company Name Value should only contains one value but it has {userCompanyNames.Count.ToString()}");
				}

				this.m_networkUserCompanyName = userCompanyNames[0];
			}

		}

		/// <summary>
		/// Joins every value with single spaces instead of taking only the first one. For example,
		/// the values "Shared", "Avatar" and "Folder" give "Shared Avatar Folder".
		/// </summary>
		private void InitializeFolderSharedAvatar(List<string> addressFolderSharedAvatar)
        {
			if (!addressFolderSharedAvatar.IsNullOrEmpty())
			{
				string folderAddress = "";
				// Testing for "" means that an empty first value is overwritten by the next one
				// rather than followed by a leading space.
				foreach (string pathParts in addressFolderSharedAvatar)
				{
					if (folderAddress == "")
					{
						folderAddress = pathParts;
					}
					else
					{
						folderAddress += " ";
						folderAddress += pathParts;
					}
				}
				this.m_folderSharedAvatars = folderAddress;
			}
        }
		#endregion

		#region assets
		/// <summary>
		/// The model libraries are loaded between the two API paths; none of the three depends on
		/// the others.
		/// </summary>
		private void InitializeAssetsValues()
		{
			List<string> apiLibraryValues = this.GetParameterValue("ApiLibraryPath");
			List<string> apiSignalsValues = this.GetParameterValue("ApiSignalsPath");
			List<string> modelLibraryValues = this.GetParameterValue("ModelsLibraries");

			this.InitializeApiLibraryPath(apiLibraryValues);
			this.InitializeModelLibraryPath(modelLibraryValues);
			this.InitializeAPISignalsPath(apiSignalsValues);
		}

		private void InitializeApiLibraryPath(List<string> apiLibraryValues)
		{
			if (!apiLibraryValues.IsNullOrEmpty())
			{
				if (apiLibraryValues.Count > 1)
				{
					Debug.LogError($"[Configuration] API Library Value should only contains one value but it has {apiLibraryValues.Count.ToString()}");
				}

				this.m_apiLibraryPath = apiLibraryValues[0];
			}
		}

		/// <summary>
		/// Every value becomes a separate library entry after trimming the whitespace at both ends.
		/// Entries are appended to the list that already exists, so any serialized entries stay in
		/// front.
		/// </summary>
		private void InitializeModelLibraryPath(List<string> modelLibraryValues)
		{
			if (!modelLibraryValues.IsNullOrEmpty())
			{
				foreach(var modelLibraryValue in modelLibraryValues)
				{
					string libraryPath = modelLibraryValue.TrimStart();
					libraryPath = libraryPath.TrimEnd();
					this.m_modelsLibrariesPath.Add(libraryPath);
				}
			}
		}

		private void InitializeAPISignalsPath(List<string> apiSignalsValues)
		{
			if (!apiSignalsValues.IsNullOrEmpty())
			{
				if (apiSignalsValues.Count > 1)
				{
					Debug.LogError($"[Configuration] API Signals Value should only contains one value but it has {apiSignalsValues.Count.ToString()}");
				}

				this.m_apiSignalsPath = apiSignalsValues[0];
			}
		}
		#endregion

		#endregion

		#region external update handling

		/// <summary>
		/// This method are passed down from the ihm, or console command etc to execute and update after that the config and who depends of it.
		/// </summary>
		public void ExecuteActionThenUpdate(UnityAction action, bool updateUserConfig = true, bool updateGraphicsConfig = true, 
			bool updateAllConfigs = false, bool updateNetworkConfig = false, bool updateAssetsConfig = false)
		{
			// While the flag is set, every property setter called by the action stores its value
			// silently. The finally block clears the flag even if the action throws, and in that
			// case no event is raised.
			this.m_updatesWait = true;
			try { action?.Invoke(); } finally { this.m_updatesWait = false; }
			
			// With the default arguments, only the graphics and user events fire, graphics first.
			// Settings for network or assets changed inside the action raise nothing unless their
			// flags are passed.
			updateAllConfigs = updateAllConfigs || (updateGraphicsConfig && updateUserConfig && updateNetworkConfig && updateAssetsConfig);
			if (updateAllConfigs)
			{
				this.UpdateAllConfigurations();
				return;
			}
			// Each flag raises at most one event, however many setters the action called.
			if (updateGraphicsConfig)
			{
				this.UpdateGraphicsConfiguration();
			}
			if (updateUserConfig)
			{
				this.UpdateUserConfiguration();
			}
			if (updateNetworkConfig)
			{
				this.UpdateNetworkConfiguration();
			}
			if (updateAssetsConfig)
			{
				this.UpdateAssetsConfiguration();
			}
		}
		#endregion
		
		#region update methods
		/// <summary>
		/// Ignores m_updatesWait on purpose, because it is called only after the flag has been
		/// cleared. It raises graphics, user, network and assets events in that order.
		/// </summary>
		private void UpdateAllConfigurations()
		{
			if (!base.Initialized)
			{
				return;
			}
			this.UpdateGraphicsConfiguration();
			this.UpdateUserConfiguration();
			this.UpdateNetworkConfiguration();
			this.UpdateAssetsConfiguration();
		}

		/// <summary>
		/// The four single-file update methods share the same guard. They do nothing before
		/// Initialize finishes or while a batched action runs.
		/// </summary>
		private void UpdateUserConfiguration()
		{
			if (!base.Initialized || this.m_updatesWait)
			{
				return;
			}
			this.OnUserConfigurationUpdated?.Invoke(this);
		}

		private void UpdateGraphicsConfiguration()
		{
			if (!base.Initialized || this.m_updatesWait)
			{
				return;
			}
			this.OnGraphicsConfigurationUpdated?.Invoke(this);	
		}

		private void UpdateNetworkConfiguration()
        {
			if (!base.Initialized || this.m_updatesWait)
			{
				return;
			}
			this.OnNetworkConfigurationUpdated?.Invoke(this);
        }

		private void UpdateAssetsConfiguration()
		{
			if (!base.Initialized || this.m_updatesWait)
			{
				return;
			}
			this.OnAssetsConfigurationUpdated?.Invoke(this);
		}

        #endregion

        public override void Update()
		{
		}

		/// <summary>
		/// Transform a XZY position to a coordinate system where the Y axis is up and the Z axis goes forward
		/// </summary>
		public Vector3 ChangeToXYZCoordinateSystem(Vector3 xzyInitPos)
		{
			// Swaps the y and z components only. For example, (1, 2, 3) becomes (1, 3, 2), which
			// makes ChangeToXZYCoordinateSystem give the same result.
			return new Vector3
			{
				x = xzyInitPos.x,
				y = xzyInitPos.z,
				z = xzyInitPos.y
			};
		}

		/// <summary>
		/// Performs the same y and z swap, so applying either method twice gives back the input.
		/// </summary>
		public Vector3 ChangeToXZYCoordinateSystem(Vector3 xyzInitPos)
		{
			return new Vector3()
			{
				x = xyzInitPos.x,
				z = xyzInitPos.y,
				y = xyzInitPos.z
			};
		}
		#endregion
		
		#region getter using attributes
		/// <summary>
		/// Will return the first instanced config file that respects the type asked.
		/// </summary>
		public T Get<T>() where T : ConfigurationFile
		{
			// Keeps the order of m_confFiles, so when files from both folders exist, the one from
			// the override folder comes first.
			List<T> confList = this.m_confFiles.FindAll(conf => conf is T).Select(conf => conf as T).ToList();
			if(confList.Count == 0)
			{
				Debug.LogWarning($"no config file was instantiated of given type : T. returning null");
				return null;
			}
			if(confList.Count != 1)
			{
				Debug.LogWarning($"there are {confList.Count} config files of the type asked : {nameof(T)}. returning the first");
			}

			// Returned even when several files match, after the warning.
			return confList[0];
		}

		/// <summary>
		/// Returns an empty list, not null, when no file of the type was loaded.
		/// </summary>
		public List<T> GetAll<T>() where T : ConfigurationFile
		{
			return this.m_confFiles.FindAll(conf => conf is T).Select(conf => conf as T).ToList();
		}

		/// <summary>
		/// Find a value in a configuration file by his variable name in ConfigurationManager.
		/// To do this, we use the attributes around variables to know where to look for the name.
		/// If multiple attributes are present to one variable, we will use the one with the highest priority.
		/// an attribute is like this : 
		/// [ConfigReference(typeof(ClassOfConfigFile), "NameOfVariableInConfigFile")]
		/// </summary>
		private List<string> GetParameterValue(string variableName, bool logIfEqualPriority=true)
		{
            // A null or empty result means that no property has this exact name or that it has no
            // ConfigReference, and the caller then receives null.
            ConfigReferenceAttribute[] attributes = this.GetCustomAttributes(variableName);
			if (attributes.IsNullOrEmpty())
			{
				Debug.LogError($"[ConfigManager] No attributes found for variable {variableName}");
				return null;
			}
			// The attributes arrive sorted by descending Priority, so only the highest-priority
			// reference is used.
			ConfigReferenceAttribute attribute = attributes[0];
			Type typeOrigin = attribute?.TargetConfigOrigin;
			if (typeOrigin == typeof(UserConfig))
			{
				return this.GetFirstResult<UserConfig>(attribute.Name);
			}

			if (typeOrigin == typeof(GraphicsConfig))
			{
				return this.GetFirstResult<GraphicsConfig>(attribute.Name);
			}

			if (typeOrigin == typeof(NetworkConfig))
			{
				return this.GetFirstResult<NetworkConfig>(attribute.Name);
			}

			if (typeOrigin == typeof(AssetsConfig))
			{
				return this.GetFirstResult<AssetsConfig>(attribute.Name);
			}

			// A target type other than the four config classes yields null, which callers treat
			// like an absent key.
			return null;
		}

		/// <summary>
		/// Tries each file of the type in read order and returns the first non-empty value list for
		/// the key. Null means that no file holds it.
		/// </summary>
		private List<string> GetFirstResult<T>(string name) where T : ConfigurationFile
		{
			List<T> configFiles = this.GetAll<T>().ToList();
			foreach (T config in configFiles)
			{
				List<string> result = config.GetValueForParameter(name);
				if (!result.IsNullOrEmpty())
				{
					return result;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Scans the public properties through reflection on every call. It returns null when no
		/// property matches the name, and an empty array when the property has no ConfigReference.
		/// </summary>
		private ConfigReferenceAttribute[] GetCustomAttributes(string variableName)
		{
			PropertyInfo[] pis = this.GetType().GetProperties();
			ConfigReferenceAttribute[] pAtt = null;
			foreach (var p in pis)
			{
				if (variableName.Equals(p.Name))
				{
					// The loop continues after a match, so if several properties share the name,
					// the last one found decides the result.
					pAtt = Attribute.GetCustomAttributes(p,typeof(ConfigReferenceAttribute)) as ConfigReferenceAttribute[];
				}
			}
			if (pAtt == null)
			{
				return null;
			}
			// Sorting puts the highest Priority first for GetParameterValue.
			return pAtt.OrderByDescending(att => att.Priority).ToArray();
		}
		#endregion

		public override void Destroy()
		{
			
		}
	}
}
