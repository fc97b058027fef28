/*
 * Loads the project's dosimetry data files and turns them into scene objects under the global
 * dosimetry root. A dose map text file becomes one DoseEmitter object per point, scaled by a pitch
 * taken from its first two points. A mean-dose-per-room CSV attaches a RoomMeanDoseEmitter to each
 * known premise and tracks the highest mean rate. Hotspot and ALARA zone CSVs instantiate prefabs
 * under dedicated child objects. Initialize loads everything first and colors the rooms last, so
 * each color is scaled against the final maximum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script.General.Managers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.IO;
using Script.General.Project;
using Script.Premises;
using Sirenix.Utilities;

namespace Script.Dosimetry.Radiations
{
    [Serializable]
    public class RadiationManager
    {
        [SerializeField] private GameObject m_doseRateUnitVolumePrefab;
        [SerializeField] private GameObject m_punctualDosePrefab;
        [SerializeField] private GameObject m_hotSpotPrefab;
        [SerializeField] private GameObject m_alaraZonePrefab;

        /// <summary>
        /// Set by LoadMeanDosePerRoomData; Initialize iterates it, so that loader must run before
        /// the coloring loop.
        /// </summary>
        public List<RoomMeanDoseEmitter> RoomMeanDoseEmitters { get; private set; }
        /// <summary>
        /// Only ever raised, never reset, so a repeated load keeps the earlier maximum if it was
        /// higher.
        /// </summary>
        public float MaxMeanDoseRate{ get; private set; }

        private string GetRadiationDataPath(string fileName)
        {
            // Every data file is looked up in the first dosimetry folder registered in the
            // project; with no such folder the property is null and this throws.
            return Path.Combine(PathToProjectDosimetry[0].GetPath(), fileName);
        }
        
        private const string MEAN_DOSE_PER_ROOM_FILE_NAME = "meanDosePerRoom.csv";
        private const string HOTSPOTS_FILE_NAME = "hotspots.csv";
        private const string ALARA_ZONES_FILE_NAME = "alaraZones.csv";
        private const string CARTO_DOSE_FILE_NAME = "cartoDose.txt";
        private List<HotspotBehaviour> m_hotspots;
        private List<AlaraZoneBehaviour> m_alaraZones;
        private List<int> m_cartoDoseRates;
        private bool m_cartoDoseDataHasLoaded;

        public List<ProjectReader.ProjectFileInfo> PathToProjectDosimetry
        {
            get
            {
                GlobalManager globalManager = GlobalManager.Instance;
                // Returns null when the global manager, its project reader or a dosimetry entry is
                // missing.
                if (!globalManager || !globalManager.ProjectReader) return null;

                if (!globalManager.ProjectReader.Paths.TryGetValue(ProjectReader.ProjectFileNames.Dosimetry, out List<ProjectReader.ProjectFileInfo> path))
                    return null;
                return path;
            }
        }

        public bool CartoDoseDataHasLoaded => m_cartoDoseDataHasLoaded;

        public void Initialize()
        {
            LoadCartoDoseData();
            LoadMeanDosePerRoomData();
            LoadHotspotData();
            LoadAlaraZoneData();
            // Coloring runs after all rooms are loaded because each room's color is its rate
            // divided by MaxMeanDoseRate.
            foreach (var meanDoseEmitter in RoomMeanDoseEmitters)
            {
                meanDoseEmitter.SetRoom2DColors(MaxMeanDoseRate);
            }
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// Loads the room's DoseEmitter with the dose data per room -> meanDosePerRoom.csv.
        /// </summary>
        /// <param name="path">The path of the mean dose per room file.</param>
        private List<RoomMeanDoseEmitter> LoadMeanDosePerRoomData(string path = "")
        {
            if (path == "")
                path = GetRadiationDataPath(MEAN_DOSE_PER_ROOM_FILE_NAME);

            // A new list on each call; emitters added by earlier calls stay on their premises.
            RoomMeanDoseEmitters = new List<RoomMeanDoseEmitter>();
            
            if(!File.Exists(path))
            {
                Debug.LogWarning("[DOSIMETRY] No Mean Dose Per Room file at " + path);
                return RoomMeanDoseEmitters;
            }

            string cr = "";
            RealPremiseBehaviour rp = null;
            RoomMeanDoseEmitter re = null;
            try
            {
                StreamReader inp_stm = new StreamReader(path);
                // The first line is a header and is skipped.
                inp_stm.ReadLine();
                while (!inp_stm.EndOfStream)
                {
                    string inp_ln = inp_stm.ReadLine();
                    if (inp_ln != null)
                    {
                        // Column 0 is the room name matched against the project premises; column 1
                        // is the mean dose rate, e.g. "R101;2,5" gives 2.5.
                        cr = inp_ln.Split(";")[0];
                        // A decimal comma is read as a point, so the file reads the same whatever
                        // the machine's culture.
                        float meanDoseRate = float.Parse(inp_ln.Split(";")[1].Replace(',', '.'), CultureInfo.InvariantCulture);

                        //Get the corresponding Premise with dosimetry computed
                        rp = GlobalManager.Instance.RoomManager.FindPremiseFromPremiseName(cr);

                        if (!rp)
                        {
                            Debug.LogError("[Dosimetry] Le local " + cr + " n'est pas dans les données du projet");
                            // Rooms unknown to the project are logged and skipped, so the list can
                            // be shorter than the file.
                            continue;
                        }

                        // Initialize the Premises
                        re = rp.gameObject.AddComponent<RoomMeanDoseEmitter>();
                        RoomMeanDoseEmitters.Add(re);
                        re.Initialize(meanDoseRate);

                        // The maximum only counts rooms that were found in the project.
                        if(meanDoseRate > MaxMeanDoseRate)
                        {
                            MaxMeanDoseRate = meanDoseRate;
                        }
                    }
                }
                
                inp_stm.Close();
            }
            catch (Exception e)
            {
                // Any exception stops reading the rest of the file; emitters added before it are
                // kept and returned.
                Debug.LogError($"[Dosimetry] Erreur sur le local {cr}, rp : {rp} \n re : {re} \n{e}");
            }
            
            return RoomMeanDoseEmitters;
        }

        /// <summary>
        /// Load the file of carto dose data that contains rows of the position and the associated dose rate separated by ";"
        /// </summary>
        /// <param name="path">The path of the carto dose file.</param>
        public void LoadCartoDoseData(string path = "")
        {
            if (path == "")
                path = GetRadiationDataPath(CARTO_DOSE_FILE_NAME);

            if(!File.Exists(path))
            {
                Debug.LogWarning("[DOSIMETRY] No Carto Dose file at " + path);
            }

            try
            {
                StreamReader cartoDoseFileStream = new StreamReader(path);

                (Vector3, double)[] punctualDosePair = ComputePitchWithTwoFirstLine(cartoDoseFileStream, out float pitch);
                while (!cartoDoseFileStream.EndOfStream)
                    CreateUnitVolumeGameObject(ReadCartoDoseFileLine(cartoDoseFileStream), pitch);
                
                cartoDoseFileStream.Close();

                // Set only when the whole file was read without an exception.
                m_cartoDoseDataHasLoaded = true;
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
        
        /// <summary>
        /// Load the file of carto dose data that contains rows of the position and the associated dose rate separated by ";"
        /// </summary>
        /// <param name="path">The path of the carto dose file.</param>
        public List<double> LoadCartoDoseDataToComputeGrid(string path = "")
        {
            var doseRates = new List<double>();
            if (path == "")
                path = GetRadiationDataPath(CARTO_DOSE_FILE_NAME);

            if(!File.Exists(path))
            {
                Debug.LogWarning("[DOSIMETRY] No Carto Dose file at " + path);
            }

            try
            {
                // Same reading as LoadCartoDoseData, additionally collecting every dose rate in
                // file order.
                StreamReader cartoDoseFileStream = new StreamReader(path);
                
                (Vector3, double)[] punctualDosePair = ComputePitchWithTwoFirstLine(cartoDoseFileStream,out float pitch);
                // The first two rates come from the points ComputePitchWithTwoFirstLine already
                // read.
                doseRates.Add(punctualDosePair[0].Item2);
                doseRates.Add(punctualDosePair[1].Item2);


                while (!cartoDoseFileStream.EndOfStream)
                {
                    (Vector3, double) punctualDoseValues = ReadCartoDoseFileLine(cartoDoseFileStream);
                    doseRates.Add(punctualDoseValues.Item2);
                    CreateUnitVolumeGameObject(punctualDoseValues, pitch);
                }
                                                            
                cartoDoseFileStream.Close();
                        
                m_cartoDoseDataHasLoaded = true;
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            
            // After an exception the rates read so far are still returned.
            return doseRates;
        }

        private (Vector3, double)[] ComputePitchWithTwoFirstLine(StreamReader cartoDoseFileStream, out float pitch)
        {
            // On compute le pitch et synchronise le streamReader
            var punctualDoseValues = ReadCartoDoseFileLine(cartoDoseFileStream);
            var punctualDoseValues2 = ReadCartoDoseFileLine(cartoDoseFileStream);
            // Pitch is the distance between the first two points rounded to one decimal, e.g.
            // (0,0,0) and (0.33,0,0) give 0.3; the cubes match the grid spacing only when those
            // two points are neighbours.
            pitch = Vector3.Distance(punctualDoseValues.Item1, punctualDoseValues2.Item1);
            pitch = (float) Math.Round(pitch, 1);

            CreateUnitVolumeGameObject(punctualDoseValues, pitch);
            CreateUnitVolumeGameObject(punctualDoseValues2, pitch);
            
            return new[] {punctualDoseValues, punctualDoseValues2};
        }

        private void CreateUnitVolumeGameObject((Vector3, double) punctualDoseValues, float pitch)
        {
            // Without a prefab, an empty object is instantiated instead, so a DoseEmitter is still
            // created for every point.
            GameObject punctualDose = m_punctualDosePrefab 
                ? UnityEngine.Object.Instantiate(m_punctualDosePrefab, GlobalManager.Instance.DosimetryMainGo.transform)
                : UnityEngine.Object.Instantiate(new GameObject(), GlobalManager.Instance.DosimetryMainGo.transform);

            punctualDose.transform.position = punctualDoseValues.Item1;
            // Each point becomes a cube of side pitch centred on its position, carrying its dose
            // rate as a float.
            punctualDose.transform.localScale = new Vector3(pitch, pitch, pitch);
            punctualDose.AddComponent<DoseEmitter>().DoseRate = (float) punctualDoseValues.Item2;
        }

        /// <summary>
        /// Returns (Vector3.negativeInfinity, -1) at end of stream. Fields that fail to parse
        /// become 0 through TryParse, and the row is logged. A row with fewer than four fields
        /// throws IndexOutOfRange, which is logged and rethrown.
        /// </summary>
        private static (Vector3, double) ReadCartoDoseFileLine(StreamReader cartoDoseFileStream)
        {
            string cartoDoseFileLineRead = cartoDoseFileStream.ReadLine();

            if (cartoDoseFileLineRead == null)
            {
                return (Vector3.negativeInfinity, -1);
            }

            try
            {
                // A decimal comma is read as a point, so the file reads the same on any machine.
                cartoDoseFileLineRead = cartoDoseFileLineRead.Replace(',', '.');
                bool parsed = float.TryParse(cartoDoseFileLineRead.Split(';')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                parsed &= float.TryParse(cartoDoseFileLineRead.Split(';')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                parsed &= float.TryParse(cartoDoseFileLineRead.Split(';')[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z);
                parsed &= double.TryParse(cartoDoseFileLineRead.Split(';')[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double doseRateValue);
                if (!parsed)
                    Debug.LogWarning("[DOSIMETRY] Unreadable Carto Dose line: " + cartoDoseFileLineRead);

                return (new Vector3(x, y, z), doseRateValue);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }



        public List<HotspotBehaviour> LoadHotspotData()
        {
            // Get the Hotspot parent game object for new hotspot to become children of.
            var hotspotParentGo = GlobalManager.Instance.DosimetryMainGo.transform.Find("Hotspot").gameObject;
            
            var path = GetRadiationDataPath(HOTSPOTS_FILE_NAME);
            
            m_hotspots = new List<HotspotBehaviour>();
            
            if(!File.Exists(path))
            {
                Debug.LogWarning("[DOSIMETRY] No Hotspot data at " + path);
                return m_hotspots;
            }

            try
            {
                StreamReader inp_stm = new StreamReader(path);
                // Header line skipped; rows are name;x;y;z with decimal commas accepted.
                inp_stm.ReadLine();

                while (!inp_stm.EndOfStream)
                {
                    string inp_ln = inp_stm.ReadLine();
                    if (inp_ln != null)
                    {
                        string hotspotName = inp_ln.Split(";")[0];
                        float x = float.Parse(inp_ln.Split(";")[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                        float y = float.Parse(inp_ln.Split(";")[2].Replace(',', '.'), CultureInfo.InvariantCulture);
                        float z = float.Parse(inp_ln.Split(";")[3].Replace(',', '.'), CultureInfo.InvariantCulture);
                        Vector3 position = new Vector3(x, y, z);
                        // The hotspot prefab must carry a HotspotBehaviour, since Initialize is
                        // called on the component found.
                        var hotspot = UnityEngine.Object.Instantiate(m_hotSpotPrefab, hotspotParentGo.transform).GetComponent<HotspotBehaviour>();
                        hotspot.Initialize(hotspotName, position);
                        m_hotspots.Add(hotspot);
                    }
                }
                inp_stm.Close();
            }
            catch (Exception e)
            {
                // A bad row stops the load; hotspots created before it stay in the scene and in
                // the list.
                Debug.LogError(e);
            }
            
            return m_hotspots;
        }

        public List<AlaraZoneBehaviour> LoadAlaraZoneData()
        {
            // Get the AlaraZone parent game object for new alara zones to become children of.
            var alaraZoneParentGo = GlobalManager.Instance.DosimetryMainGo.transform.Find("AlaraZone").gameObject;
            
            var path = GetRadiationDataPath(ALARA_ZONES_FILE_NAME);
            
            m_alaraZones = new List<AlaraZoneBehaviour>();
            
            if(!File.Exists(path))
            {
                Debug.LogWarning("[DOSIMETRY] No Alara zone data at " + path);
                return m_alaraZones;
            }

            try
            {
                StreamReader inp_stm = new StreamReader(path);
                // Same layout as the hotspot file: a header, then name;x;y;z rows.
                inp_stm.ReadLine();
                while (!inp_stm.EndOfStream)
                {
                    string inp_ln = inp_stm.ReadLine();
                    if (inp_ln != null)
                    {
                        string alaraZoneName = inp_ln.Split(";")[0];
                        float x = float.Parse(inp_ln.Split(";")[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                        float y = float.Parse(inp_ln.Split(";")[2].Replace(',', '.'), CultureInfo.InvariantCulture);
                        float z = float.Parse(inp_ln.Split(";")[3].Replace(',', '.'), CultureInfo.InvariantCulture);
                        Vector3 position = new Vector3(x, y, z);
                        // The zone prefab must carry an AlaraZoneBehaviour.
                        var AlaraZone = UnityEngine.Object.Instantiate(m_alaraZonePrefab, alaraZoneParentGo.transform).GetComponent<AlaraZoneBehaviour>();
                        AlaraZone.Initialize(alaraZoneName, position);
                        m_alaraZones.Add(AlaraZone);
                    }
                }
                inp_stm.Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            return m_alaraZones;
        }

        public void GetPointsForTrilinearInterpolation(List<double> doseRates, Vector3 dosimeterPos, float pitch, Vector3 gridOrigin, Vector3 gridDimensions)
        {
            var xVoxel = Math.Floor(dosimeterPos.x / gridDimensions.x);
        }
        
        private void GetIndexC010()
        {
        }
        
        
    }
}
