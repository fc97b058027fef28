/*
 * Builds a box from the world bounds of every MeshRenderer under m_objectList and shows each box
 * in the scene on an instance of the prefab. A copy of each box mirrored across X goes into a
 * list, and the list is exported as one group file in a folder under the user profile's Documents.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Script._3DModelDisplay;
using System;
using UnityEngine.Serialization;

namespace Script.Tools
{
    public class BoundingBoxGenerator : MonoBehaviour
    {
        #region _SERIALIZE FIELDS_

        [FormerlySerializedAs("ObjectList")]
        [SerializeField]
        private GameObject m_objectList;

        [FormerlySerializedAs("objectPrefab")]
        [SerializeField]
        private GameObject m_objectPrefab;

        [FormerlySerializedAs("name")]
        [SerializeField]
        private string m_name = ("ExportNORRINO_BB.msz");

        #endregion _SERIALIZE FIELDS_

        #region _PRIVATE FIELDS_

        /// <summary>
        /// Collects only the mirrored boxes, and this list is the one that gets exported.
        /// </summary>
        private List<RvDEItem> m_bbList = new List<RvDEItem>();

        #endregion _PRIVATE FIELDS_

        #region _METHODS_

        private void Start()
        {
            RvGenericBoxItem box;
            RvGenericBoxItem boxMirore;

            // Includes renderers that are inactive only if GetComponentsInChildren reaches them,
            // which by default it does not.
            foreach (MeshRenderer m in m_objectList.GetComponentsInChildren<MeshRenderer>())
            {         
                Bounds bounds = m.bounds;
                // Boxes are positioned by their centre.
                Vector3 center = bounds.center;
                // Extents are half-sizes, so doubling them gives the full size. For example,
                // extents (1, 0.5, 2) give a size of (2, 1, 4).
                Vector3 size = bounds.extents * 2;

                // Size components are passed in x, z, y order.
                box = new RvGenericBoxItem(size.x, size.z, size.y);
                box.Name = "boundingbox";
                box.SetPosition(center);

                // Mirroring negates the X size and the centre's X. For example, a centre of (3, 1,
                // 2) becomes (-3, 1, 2). The mirrored box takes the renderer's name, unlike the
                // displayed box.
                boxMirore = new RvGenericBoxItem(-size.x, size.z, size.y);
                boxMirore.Name = m.name;
                boxMirore.SetPosition(new Vector3(-center.x, center.y, center.z));

                GameObject go = Instantiate(m_objectPrefab);
                go.name = box.Name;
                go.transform.position = center;
                // Parenting after the world position is set keeps the marker at the bounds centre.
                go.transform.parent = m.transform;
                box.DisplayImmediate(VSDisplayContext.DisplayType.DEFAULT, go);

                m_bbList.Add(boxMirore);
            }

            // The folder is built from the USERPROFILE environment variable, so on a system where
            // it is not set the path cannot be formed.
            string ExportFolder = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "Documents", "Galmeno", "BBGeneration");
            
            string file = m_name;
            DirectoryInfo currentDE = new DirectoryInfo(ExportFolder);


            // CreateDirectory succeeds when the folder already exists.
            Directory.CreateDirectory(ExportFolder);
            ExportMSZ(m_bbList, currentDE, file);
        }

        /// <summary>
        /// Wraps the items in one named group and writes it to groupName inside currentDE, so
        /// groupName is both the group's name and its file name. It returns the exporter's save
        /// result.
        /// </summary>
        internal static bool ExportMSZ(List<RvDEItem> itemList, DirectoryInfo currentDE, string groupName)
        {
            RvDEItemGroup DEitemGroup = new RvDEItemGroup();
            DEitemGroup.Name = groupName;

            itemList.ForEach(DEitemGroup.addChild);
            FileInfo outputFile = new FileInfo(Path.Combine(currentDE.FullName, groupName));

            VSExportMSZ exporter = new VSExportMSZ(DEitemGroup);
            return exporter.SaveToFile(outputFile);
        }

        #endregion _METHODS_
    }
}
