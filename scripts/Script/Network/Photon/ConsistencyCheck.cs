/*
 * Compares a master list of data entries, read from room properties, with the local list and shows
 * the outcome as text. SetRoomConsistencyValues splits the local list by data type into a Photon
 * Hashtable under the keys "cad", "pc", "rm" and "loc". GetRoomConsistencyValuesAndCompare reads
 * those keys back into one master list and compares it with the local list in both directions, so
 * each entry becomes VALID, INCONSISTANT, MISSING or SUPERFLUOUS. The results are grouped by data
 * type in m_DataConsistencyResultList and written per type into m_consistencyText. The state
 * labels are static strings set in Start, so text built before Start runs shows them empty.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Script.General.Managers;
using TMPro;
using UnityEngine;

namespace Script.Network.Photon
{
    public class ConsistencyCheck : MonoBehaviour
    {
        /// <summary>
        /// Section headers in the displayed text, one per data type, each followed by OK, KO or NO
        /// Datas.
        /// </summary>
        private const string PointCloudDataName = "[PointCloud Data]:";

        private const string CadModelDataName = "[3DModels Data]:";

        private const string LocatorPlanDataName = "[LocatorPlan Data]:";

        private const string RoomDataName = "[Room Data]:";

        [SerializeField]
        private TextMeshProUGUI m_consistencyText;

        private Language m_language;

        /// <summary>
        /// Comparison results from the last GetRoomConsistencyValuesAndCompare call, keyed by data
        /// type. It is cleared and rebuilt on every call.
        /// </summary>
        public Dictionary<ConsistencyDataType, List<DataConsistencyStruct>> m_DataConsistencyResultList =
            new Dictionary<ConsistencyDataType, List<DataConsistencyStruct>>();

        /// <summary>
        /// Labels for the KO sub-sections, filled by LanguageInitialization. Because they are
        /// static, every instance shares the last language set.
        /// </summary>
        private static string s_missingString;
        private static string s_inconsistentString;
        private static string s_superfluousString;

        // Name of properties that are only available in rooms
        private string[] m_customPropertiesAvailableOnlyInRoom =
        {
            "cad",
            "pc",
            "rm",
            "loc"
        };

        private void Start()
        {
            // The labels must be set before any result is displayed, or the KO headings print with
            // empty labels.
            LanguageInitialization();
        }

        private void Update()
        {
        }

        private void LanguageInitialization()
        {
            // The shown code never assigns m_language, so it keeps its default enum value, French,
            // and the French labels are chosen.
            switch (m_language)
            {
                case Language.French:
                    s_missingString = "MANQUANT";
                    s_superfluousString = "SUPPLEMENTAIRE";
                    s_inconsistentString = "DIFFERENT";

                    break;
                case Language.English:
                    s_missingString = "MISSING";
                    s_superfluousString = "SUPERFLUOUS";
                    s_inconsistentString = "INCONSISTENT";
                    break;
                // Reached only if m_language holds a value outside the two enum members.
                default: throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Writes one list per property key into the caller's Hashtable, each list filtered from
        /// the local data list. Hashtable.Add throws if the table already holds one of the four
        /// keys, so the table passed in must not contain them yet. Entries of DATA_UNDEFINED or any
        /// other type are not written.
        /// </summary>
        public void SetRoomConsistencyValues(Hashtable set)
        {
            List<DataConsistencyStruct> data_consistency_list_ =
                GlobalManager.Instance.DataConsistanceManager.m_dataConsistencyList;

            foreach (string name in m_customPropertiesAvailableOnlyInRoom)
            {
                switch (name)
                {
                    case "cad":
                        // "pc" holds DATA_SIOC entries, which the display lists under the point
                        // cloud header.
                        set.Add(name, data_consistency_list_.FindAll(dataStruct =>
                            dataStruct.dataType == ConsistencyDataType.DATA_CAD));
                        break;
                    case "pc":
                        set.Add(name, data_consistency_list_.FindAll(dataStruct =>
                            dataStruct.dataType == ConsistencyDataType.DATA_SIOC));
                        break;
                    case "rm":
                        set.Add(name, data_consistency_list_.FindAll(dataStruct =>
                            dataStruct.dataType == ConsistencyDataType.DATA_ROOM));
                        break;
                    case "loc":
                        set.Add(name, data_consistency_list_.FindAll(dataStruct =>
                            dataStruct.dataType == ConsistencyDataType.DATA_LOCATOR));
                        break;
                }
            }
        }

        /// <summary>
        /// Shows OK for all four types without running any comparison.
        /// </summary>
        public void SetDataConsistencyTextAsHost()
        {
            var stringBuilder = new System.Text.StringBuilder();

            stringBuilder.Append($"{PointCloudDataName} OK\n");
            stringBuilder.Append($"{CadModelDataName} OK\n");
            stringBuilder.Append($"{LocatorPlanDataName} OK\n");
            stringBuilder.Append($"{RoomDataName} OK\n");
            m_consistencyText.SetText(stringBuilder);
        }

        /// <summary>
        /// Only the four known keys are read, and other room properties are ignored. The cast
        /// requires each of these values to be a List&lt;DataConsistencyStruct&gt;, or an
        /// InvalidCastException is thrown.
        /// </summary>
        public void GetRoomConsistencyValuesAndCompare(Hashtable roomProperties) {
            List<DataConsistencyStruct> data_consistency_list_ =
                GlobalManager.Instance.DataConsistanceManager.m_dataConsistencyList;
            var result_from_master = new List<DataConsistencyStruct>();
            // Clears earlier results, so a type absent from both lists shows NO Datas rather than
            // a stale result.
            m_DataConsistencyResultList.Clear();

            foreach (var key in roomProperties.Keys) {
                switch (key.ToString())
                {
                    case "cad":
                    case "pc":
                    case "rm":
                    case "loc":
                        var consistency_datas = (List<DataConsistencyStruct>) roomProperties[key];
                        result_from_master.AddRange(consistency_datas);
                        break;
                }
            }

            // Groups the two-way comparison results by type. VALID entries are stored too, and the
            // display ignores them.
            foreach (var consistency in CheckConsistencyDatas(result_from_master, data_consistency_list_))
            {
                if (!m_DataConsistencyResultList.ContainsKey(consistency.dataType))
                {
                    m_DataConsistencyResultList.Add(consistency.dataType, new List<DataConsistencyStruct>());
                }

                m_DataConsistencyResultList[consistency.dataType].Add(consistency);
            }

            DisplayConsistencyResult();
        }

        private void DisplayConsistencyResult()
        {
            var stringBuilder = new System.Text.StringBuilder();

            stringBuilder.Append($"{PointCloudDataName}");
            fillConsistencyResultInfos(m_DataConsistencyResultList, ConsistencyDataType.DATA_SIOC,
                stringBuilder);

            stringBuilder.Append($"{CadModelDataName}");
            fillConsistencyResultInfos(m_DataConsistencyResultList, ConsistencyDataType.DATA_CAD,
                stringBuilder);

            stringBuilder.Append($"{LocatorPlanDataName}");
            fillConsistencyResultInfos(m_DataConsistencyResultList, ConsistencyDataType.DATA_LOCATOR,
                stringBuilder);

            stringBuilder.Append($"{RoomDataName}");
            fillConsistencyResultInfos(m_DataConsistencyResultList, ConsistencyDataType.DATA_ROOM,
                stringBuilder);

            m_consistencyText.SetText(stringBuilder);
        }

        /// <summary>
        /// Writes one type's status after its header. If the type has no key, it writes NO Datas.
        /// If the type has only VALID or undefined entries, it writes OK. Otherwise it writes KO,
        /// then the missing, superfluous and inconsistent names in that order, each group only when
        /// it has entries.
        /// </summary>
        private static void fillConsistencyResultInfos(
            Dictionary<ConsistencyDataType, List<DataConsistencyStruct>> consistencyDictionnary,
            ConsistencyDataType dataType, System.Text.StringBuilder content) {
            List<DataConsistencyStruct> pointCloudConsistency = null;
            if (consistencyDictionnary.ContainsKey(dataType))
            {
                pointCloudConsistency = consistencyDictionnary[dataType];
            }

            if (pointCloudConsistency == null)
            {
                content.Append(" NO Datas\n");
                return;
            }

            var pointCloudMissingException =
                pointCloudConsistency.FindAll(elt => elt.dataState == ConsistencyDataState.STATE_MISSING);

            var pointCloudSuperfluousException =
                pointCloudConsistency.FindAll(elt => elt.dataState == ConsistencyDataState.STATE_SUPERFLUOUS);

            var pointCloudInconsistanceyException =
                pointCloudConsistency.FindAll(elt => elt.dataState == ConsistencyDataState.STATE_INCONSISTANT);

            if (pointCloudMissingException.Count == 0 && pointCloudSuperfluousException.Count == 0 &&
                pointCloudInconsistanceyException.Count == 0)
            {
                content.Append(" OK\n");
                return;
            }

            content.Append(" KO\n");
            if (pointCloudMissingException.Count > 0)
            {
                content.Append("  >" + s_missingString + ":\n");
                foreach (var consistency in pointCloudMissingException) {
                    // The "-Nom :" prefix is written as is, whatever the chosen language.
                    content.Append("    -Nom :" + consistency.name + "\n");
                }
            }

            if (pointCloudSuperfluousException.Count > 0)
            {
                content.Append("  >" + s_superfluousString + ":\n");
                foreach (var consistency in pointCloudSuperfluousException)
                {
                    content.Append("    -Nom :" + consistency.name + "\n");
                }
            }

            if (pointCloudInconsistanceyException.Count > 0)
            {
                content.Append("  >" + s_inconsistentString + ":\n");
                foreach (var consistency in pointCloudInconsistanceyException)
                {
                    content.Append("    -Nom :" + consistency.name + "\n");
                }
            }
        }

        /// <summary>
        /// Runs two passes into one shared result list. The master→local pass marks master entries
        /// with no local match as MISSING. The local→master pass marks local entries with no master
        /// match as SUPERFLUOUS. Example: the master has CAD "A" of size 10 and CAD "C", and the
        /// local list has CAD "A" of size 12 and CAD "B". The result is A INCONSISTANT, C MISSING
        /// and B SUPERFLUOUS.
        /// </summary>
        public static List<DataConsistencyStruct> CheckConsistencyDatas(List<DataConsistencyStruct> MasterList,
            List<DataConsistencyStruct> LocalList)
        {
            var consistencyResultList = new List<DataConsistencyStruct>();
            CheckConsistencyDatas(MasterList, LocalList, consistencyResultList,
                CheckConsistencyDirection.MasterCompareToLocal);
            // Entries found in both lists are produced again in this pass. They are added only if
            // no existing result passes CompareTo with them.
            CheckConsistencyDatas(LocalList, MasterList, consistencyResultList,
                CheckConsistencyDirection.LocalCompareToMaster);
            return consistencyResultList;
        }

        /// <summary>
        /// For each entry, scans the other list for an entry of the same dataType whose check
        /// returns a defined state, meaning the names are equal. The first such match decides
        /// between VALID and INCONSISTANT. If nothing matches, the direction decides between
        /// MISSING and SUPERFLUOUS. A null result list makes the method compute results and discard
        /// them.
        /// </summary>
        private static void CheckConsistencyDatas(List<DataConsistencyStruct> ListToCompare, List<DataConsistencyStruct> ListCompared,
            List<DataConsistencyStruct> dataConsistencyResultList, CheckConsistencyDirection direction) {
            foreach (var currentConsistency in ListToCompare)
            {
                var dataType = currentConsistency.dataType;
                var consistencyFound = false;
                var consistencyResult = new DataConsistencyStruct(currentConsistency);
                foreach (var consistency2 in ListCompared)
                {
                    if (consistency2.dataType == dataType)
                    {
                        // A later entry with the same name in ListCompared is never examined,
                        // because the loop breaks on the first name match.
                        consistencyResult = CheckTwoConsistencyDatas(currentConsistency, consistency2);
                        if (consistencyResult.dataState != ConsistencyDataState.STATE_UNDEFINED)
                        {
                            consistencyFound = true;
                            break;
                        }
                    }
                }

                if (!consistencyFound)
                {
                    // DATA_UNDEFINED entries never match, so they always end up MISSING or
                    // SUPERFLUOUS. The display does not read that type.
                    consistencyResult.dataState = direction == CheckConsistencyDirection.MasterCompareToLocal
                        ? ConsistencyDataState.STATE_MISSING
                        : ConsistencyDataState.STATE_SUPERFLUOUS;
                }

                if (dataConsistencyResultList == null)
                {
                    continue;
                }

                if (!dataConsistencyResultList.Exists(
                        dataConsistencyStruct => dataConsistencyStruct.CompareTo(consistencyResult)))
                {
                    dataConsistencyResultList.Add(consistencyResult);
                }
            }
        }

        /// <summary>
        /// Picks the comparison for the entry's type. All four known types share the generic
        /// name-and-size check. Any other type returns a copy marked STATE_UNDEFINED.
        /// </summary>
        private static DataConsistencyStruct CheckTwoConsistencyDatas(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            var consistencyResult = new DataConsistencyStruct(consistency) {
                dataState = ConsistencyDataState.STATE_UNDEFINED
            };
            switch (consistency.dataType)
            {
                case ConsistencyDataType.DATA_SIOC:
                    return CheckConsistencyPointCloudData(consistency, consistency2);
                case ConsistencyDataType.DATA_CAD:
                    return CheckConsistencyCADData(consistency, consistency2);
                case ConsistencyDataType.DATA_LOCATOR:
                    return CheckConsistencyLocatorData(consistency, consistency2);
                case ConsistencyDataType.DATA_ROOM:
                    return CheckConsistencyRoomData(consistency, consistency2);
                case ConsistencyDataType.DATA_UNDEFINED:
                default:
                    return consistencyResult;
            }
        }

        private static DataConsistencyStruct CheckConsistencyPointCloudData(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            return CheckConsistencyGenericData(consistency, consistency2);
        }

        private static DataConsistencyStruct CheckConsistencyRoomData(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            return CheckConsistencyGenericData(consistency, consistency2);
        }

        private static DataConsistencyStruct CheckConsistencyCADData(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            return CheckConsistencyGenericData(consistency, consistency2);
        }

        private static DataConsistencyStruct CheckConsistencyLocatorData(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            return CheckConsistencyGenericData(consistency, consistency2);
        }

        /// <summary>
        /// Equal names with equal sizes give VALID, and equal names with different sizes give
        /// INCONSISTANT. Different names give UNDEFINED, which the caller reads as no match. The
        /// name is compared with Equals, so a null name on the first entry throws.
        /// </summary>
        private static DataConsistencyStruct CheckConsistencyGenericData(DataConsistencyStruct consistency,
            DataConsistencyStruct consistency2) {
            var name = consistency.name;
            var name_2 = consistency2.name;

            var size = consistency.size;
            var size_2 = consistency2.size;

            var consistencyResult = new DataConsistencyStruct(consistency);
            if (name.Equals(name_2)) {
                consistencyResult.dataState = size.Equals(size_2)
                    ? ConsistencyDataState.STATE_VALID
                    : ConsistencyDataState.STATE_INCONSISTANT;
            }
            else
            {
                consistencyResult.dataState = ConsistencyDataState.STATE_UNDEFINED;
            }

            return consistencyResult;
        }

        private enum Language
        {
            French,
            English
        }

        /// <summary>
        /// Chooses which label an unmatched entry receives: MISSING when master entries are checked
        /// against local ones, SUPERFLUOUS the other way round.
        /// </summary>
        private enum CheckConsistencyDirection
        {
            MasterCompareToLocal,
            LocalCompareToMaster
        };
    }
}
