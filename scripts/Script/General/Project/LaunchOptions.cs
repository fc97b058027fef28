/*
 * Reads a launch.txt made of "FIELD :: value" lines into a version, a project path, a session
 * models directory and a mask of which managers to enable. It then lets command-line arguments, or
 * a project found next to the executable, replace the project path. The constructor parses the
 * file once. UpdateLaunchOptionsWithArgs reads the PathToProject that the file set, so calling it
 * after construction gives arguments and the local project priority over the file.
 * ManagersActivationBitField keeps each manager's on/off state as one bit of a ManagersFlags
 * value.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Script.General.Managers;
using Script.Util;
using UnityEngine;
using VS.Util;
using WebSocketSharp;

namespace Script.General.Project
{
	public class LaunchOptions
	{
		private const string VersionField      = "VERSION";
		private const string ProjectPathFr     = "CHEMINDUPROJET";
		private const string Model4SessionDirPathFr  = "CHEMINMODELESTEMPORAIRES";
		private const string PointCloudActivationFr  = "CHARGEMENTNUAGEDEPOINTS";
		private const string Model3DActivationFr  = "CHARGEMENTMODELES3D";
		private const string TourManagerActivationFr = "CHARGEMENTSTATIONS";
		private const string RoomManagerActivationFr = "CHARGEMENTLOCAUX";
		private const string Manager4DActivationFr   = "CHARGEMENT4D";
		public ViSuVersion          Version;
		public string               PathToProject { get; set; }
		/// <summary>
		/// Rebuilt from PathToProject on every access, and null when that path is null or empty.
		/// </summary>
		public DirectoryInfo Project => !PathToProject.IsNullOrEmpty() ? new DirectoryInfo(PathToProject) : null;
		public DirectoryInfo              ModelsForSessionPath { get; private set; }
		/// <summary>
		/// Starts with every bit cleared, so a manager whose field is absent from the file stays
		/// cleared.
		/// </summary>
		public ManagersActivationBitField ManagersActivationMask { get; } = new ManagersActivationBitField();

		/// <summary>
		/// A missing file leaves every option at its default value.
		/// </summary>
		public LaunchOptions(FileInfo file)
		{
			/*
			 * VERSION          : X.X.X (divide by points)
			 * CHEMINDUPROJET   : D:\Project\ (direct path to VISU data projects)
			 * CHEMINMODELESTEMPORAIRES : D:\MyModels\ (direct path to Dynamic Models data directory)
			 *
			 * CHARGEMENTNUAGEDEPOINTS   : true | false (enables LiDAR point clouds loading from the project/PointClouds directory)
			 * CHARGEMENTMODELES3D      : true | false (enables 3D models loading from the three project/Room and project/Tour directories)
			 * CHARGEMENTSTATIONS       : true | false (enables Tour3d loading from project xml definitions)
			 * CHARGEMENTLOCAUX         : true | false (enables Rooms loading from project xml definitions)
			 * CHARGEMENT4D             : true | false (enables 4D models loading from the three project/Room and project/Tour xml definitions)
			 *
			 * Note: the project path priority is :
			 * 1) Command line
			 * 2) EXE_PARENT_DIR\DATA
			 * 3) CHEMINDUPROJET::
			 */


			if (!file.Exists)
				return;

			Debug.Log("[Initialization] A launch.txt has been found. Parsing...");
			using (var sr = new StreamReader(file.FullName))
			{
				ParseFile(sr);
			}
		}

		private void ParseFile(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// A line starting with "*" is skipped whole, while text after "##" anywhere on
					// a line is an inline comment and is dropped below.
					if (line.StartsWith("*")) // Ignoring commented field
					{
						continue;
					}

					var beforeComment = Regex.Split(line, "##")[0];

					var splitedField = Regex.Split(beforeComment, "::");
					// Upper-casing and removing spaces make "Chemin du projet :: D:\P" match
					// CHEMINDUPROJET. A line with no "::", or with a second "::" inside the value,
					// splits into a count other than 2 and is ignored.
					var field        = splitedField[0].ToUpper().Replace(" ", "");

					if (splitedField.Length == 2)
					{
						var value = splitedField[1].Trim();

						switch (field)
						{
							case VersionField:
								var vStr = value;
								Version = ViSuVersion.ReadVersion(vStr);
								var latestLaunchFile = FileVersionning.LatestLaunchFile;
								// A negative result means the file's version is older than the
								// expected one. A mismatch in either direction returns from
								// parsing, so fields after VERSION keep their defaults, while
								// fields that came before it are already applied.
								if (Version.CompareTo(latestLaunchFile) < 0)
								{
									Debug.LogError($"[Initialization] Launch file is too old: {Version}. Thus, can't be parsed. Should be at least {latestLaunchFile}\nExiting...");
									return;
								} 
								else if (Version.CompareTo(latestLaunchFile) > 0)
								{
									Debug.LogError($"[Initialization] Launch file is unknown (probably more recent): {Version}. Thus, can't be parsed. Should be at last {latestLaunchFile}\nExiting...");
									return;
								}
								break;
							case ProjectPathFr:
								// An empty value keeps any path set by an earlier line.
								if (!string.IsNullOrEmpty(value))
									PathToProject = ProjectReader.ReplaceProjectVariable(value, false);
								break;
							case Model4SessionDirPathFr:
								if (!string.IsNullOrEmpty(value))
									ModelsForSessionPath = new DirectoryInfo(value);
								break;
							case PointCloudActivationFr:
								// Any value other than "true" in any letter case, such as "yes" or
								// "1", clears the flag.
								ManagersActivationMask.SetState(ManagersFlags.PointCloudManager, value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
								break;
							case Model3DActivationFr:
								ManagersActivationMask.SetState(ManagersFlags.Manager3D, value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
								break;
							case TourManagerActivationFr:
								ManagersActivationMask.SetState(ManagersFlags.TourManager, value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
								break;
							case RoomManagerActivationFr:
								ManagersActivationMask.SetState(ManagersFlags.RoomManager, value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
								break;
							case Manager4DActivationFr:
								ManagersActivationMask.SetState(ManagersFlags.Manager4D, value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
								break;
						}
					}
				}
			}
			catch (IOException e)
			{
				// Only IOException is caught, so other exceptions leave the constructor.
				Debug.LogError("Error During the launch.txt reading "+e);
			}
		}


		/// <summary>
		/// Update launch options with cmd args.
		/// </summary>
		/// <param name="executablePath"> Path to the executable</param>
		/// <param name="arguments"> args of cmd call</param>
		/// <param name="project"> project to select</param>
		/// <returns>Returns true if the project of the dataManager should be overwritten.</returns>
		public bool UpdateLaunchOptionsWithArgs( DirectoryInfo executablePath, string[] arguments,
												ref GlobalManager.ProjectStruct project)
		{
			string argumentList = string.Join(", ", arguments);
			// Snapshot of the file's path, used only in log messages.
			var currentPath = PathToProject;

			Debug.Log("overriding options with cmd args : " + argumentList);
			// Update value from cmd arg
			for (int i = 0; i < arguments.Length; i++)
			{
				var argument = arguments[i];
				Debug.Log(argument);
				// The flag consumes the next argument; ++i skips it so it is not reported as
				// unused. A valid directory returns at once, so later arguments are not examined.
				if (argument == "-p" || argument == "--path")
				{
					if (i + 1 >= arguments.Length)
					{
						Debug.LogError("-p was given as last arg. Ignoring.");
						continue;
					}

					var providedPath = arguments[++i];
					if (SetLaunchOptionsWithValidPath(providedPath, ref project))
						return true; //project loading is overwritten

					Debug.LogError($"-p was given but {providedPath} isn't a path. Ignoring.");
					continue;
				}

				// Args 0 :



				string         givenArg = arguments[i];
				var            isPath = givenArg.IsPath();
				// Only the first argument may be a bare path, for example a project file dropped
				// onto the executable. SetLaunchOptionsWithValidPath uses the containing directory
				// of a path that VypFile.IsVyp accepts.
				if (i == 0 && isPath)
				{
					if (SetLaunchOptionsWithValidPath(givenArg, ref project))
					{
						Debug.LogError(
							$"first argument {givenArg} is a path. Overriding current project path {currentPath}.");
						return true;
					}
				}


				// Reached by every argument that did not return, including a first argument that
				// looked like a path but was not an existing directory.
				Debug.LogWarning($"unused argument : {givenArg}");
			}

			// A null executable path or one without a parent gives "", so Path.Combine yields
			// "DATA" relative to the current working directory.
			var exeLocation = executablePath?.Parent?.FullName ?? "";
			var vypHere     = VypFile.VypExists(exeLocation);


			Debug.Log($"Exe location: {executablePath}");
			Debug.Log("Looking for project near EXE: " + exeLocation);

			DirectoryInfo    localProject = new DirectoryInfo(Path.Combine(exeLocation, "DATA"));
			bool isDataDirHere = localProject.IsDirectory() && localProject.Exists;


			// A project beside the executable outranks the launch file. PathToProject becomes the
			// executable's folder, not the DATA folder, and the caller's project struct is left
			// unchanged.
			if (vypHere || isDataDirHere)
			{
				Debug.Log("There is a local project next to the exe : " + exeLocation);

				if (Project != null && Project.Exists)
				{
					Debug.Log("Overriding launch options project to read (was " + currentPath + ")");
				}

				PathToProject = exeLocation;
				return true;
			}


			// Fallback to the path read from launch.txt.
			if (Project.IsDirectory() && Project.Exists)
			{
				PathToProject = Project.FullName;
				Debug.Log("Launch options have a project to read : " + PathToProject);
			}
			else
			{
				Debug.Log("Launch Options don't have a valid project set : " + PathToProject);
				DebugUtil.Log(LogType.Warning, "[Project] Warning :: No project found!", null);
				// False is returned only when neither the arguments, nor the executable's folder,
				// nor the launch file give a project.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accepts only a directory that exists after conversion. On success it sets both
		/// PathToProject and, through ref, the caller's project, giving it a fixed name.
		/// </summary>
		private bool SetLaunchOptionsWithValidPath(string pathToProject, ref GlobalManager.ProjectStruct project)
		{
			string objective = VypFile.IsVyp(pathToProject)
								  ? new FileInfo(pathToProject).DirectoryName
								  : pathToProject;
			objective = objective.ExtractNetworkPath();
			if (Directory.Exists(objective))
			{
				PathToProject   = objective;
				project.Path        = objective;
				project.ProjectName = "CMD_LINE_PROJECT";
				Debug.Log("using command line project path : " + objective);
				return true;
			}

			return false;
		}
	}


	/// <summary>
	/// One bit per ManagersFlags value, all cleared at first.
	/// </summary>
	public class ManagersActivationBitField
	{
		private ManagersFlags m_bitfield = 0;

		public bool GetState(ManagersFlags flag)
		{
			// True only when every bit of flag is set, so a combined flag asks whether all of its
			// managers are on.
			return (m_bitfield & flag) == flag;
		}

		public void SetState(ManagersFlags flag, bool state)
		{
			// OR sets the bits and AND NOT clears them, leaving the other bits unchanged: 0b101
			// with 0b001 cleared gives 0b100.
			if (state) m_bitfield |= flag;
			else       m_bitfield &= ~flag;
		}
	}
}
