/*
 * Shows exactly one of two UI containers, the read-only panel or the write-rights panel, depending
 * on which method is called last.
 */
using UnityEngine;

namespace Script.IHM.SharedFolders
{
    public class ContainerSharedFolderReadWriteRights : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_containerReadRights;
        [SerializeField]
        private GameObject m_containerWriteRights;

        public void HaveReadOnlyRights()
        {
            m_containerReadRights.SetActive(true);
            m_containerWriteRights.SetActive(false);
        }
        public void HaveWriteRights()
        {
            m_containerReadRights.SetActive(false);
            m_containerWriteRights.SetActive(true);
        }
    }
}
