/*
 * Rebuilds a list of hazard buttons for one episode. SetCurrentEpisode first destroys the buttons
 * of the previous episode, then instantiates the prefab under the content once per item from
 * GetAleasItems and initializes each one with the scroll rect. The list of created objects is the
 * only record the next clear uses.
 */
using System.Collections.Generic;
using Script.Formation.Data;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;

namespace Script.Formation.IHM.Alea
{
    public class AleaDisplayerBehaviour : MonoBehaviour
    {
        [SerializeField] private ScrollRect m_scrollRect;
        [SerializeField] private RectTransform m_content;
        [SerializeField] private GameObject m_aleaPrefab;


        private List<GameObject> m_aleaObjects = new List<GameObject>();
        private FormationStep m_currentEpisode;

        public void SetCurrentEpisode(FormationStep formationStep)
        {
            Clear();
            m_currentEpisode = formationStep;
            CreateAllAleaObjects();
        }

        private void CreateAllAleaObjects()
        {
            // A null episode leaves the list empty after the clear.
            if (m_currentEpisode == null)
            {
                return;
            }

            foreach (var rvAleaItem in m_currentEpisode.GetAleasItems())
            {
                var go = Instantiate(m_aleaPrefab, m_content);
                // The prefab must carry an AleaButtonUiBehaviour; otherwise GetComponent returns
                // null and the Initialize call throws.
                var aleaButtonUi = go.GetComponent<AleaButtonUiBehaviour>();

                aleaButtonUi.Initialize(rvAleaItem, m_scrollRect);

                m_aleaObjects.Add(go);
            }
        }

        private void Clear()
        {
            foreach (var aleaObject in m_aleaObjects)
            {
                GameObjectUtil.Destroy(aleaObject);
            }

            m_aleaObjects.Clear();
        }
    }
}
