/*
 * Shows or hides a wrist-mounted hand menu depending on the view direction, and keeps a clock text
 * updated. Each frame, Update compares the camera's forward with the menu's forward against a
 * threshold and acts only when that result changes, calling DisplayObjects or HideObjects. Other
 * components supply buttons, the hand and the active category. ForceHideShowMontre resets the
 * remembered state so the next change is handled again.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Script.General.Managers;
using Script.Tools;
using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Vector3 = UnityEngine.Vector3;

namespace Script.Nova
{
    public partial class NovaHandMenuController : MonoBehaviour
    {
        [SerializeField] private List<GameObject> m_objectsToShow = new List<GameObject>();
        [SerializeField] private List<GameObject> m_categories = new List<GameObject>();

        [SerializeField] private float m_threshold;

        [SerializeField] private GameObject m_centralObject;

        private DateTime m_previousTime = DateTime.Now;

        [SerializeField] private global::Nova.TMP.TextMeshProTextBlock m_textBlock;

        [SerializeField] private float m_angleBetweenButtons = 22f; // Angle entre chaque bouton

        [SerializeField] private float m_angleBetweenCategories = 50f; // Angle entre chaque catégorie

        [SerializeField] private float m_circleRadius = 0.1f; // Rayon du cercle

        [SerializeField] private float m_categoryCircleRadius = 0.1f; // Rayon du cercle pour les catégories

        private Camera m_mainCam;

        [SerializeField] private HandMenuCategory m_currentActiveCategory;
        private VSHand m_hand;
        private HandMenuButtonWithSubButtons.Direction m_direction = HandMenuButtonWithSubButtons.Direction.LeftToRight;
        private bool m_oldState = false;

        private void Start()
        {
            // Takes the SteamVR Player's HMD camera. Update reads it every frame once both hands
            // exist.
            m_mainCam = Player.instance?.hmdTransform?.GetComponent<Camera>();
        }

        private void Update()
        {
            if (!VSPlayer.Instance.leftHand || !VSPlayer.Instance.rightHand)
                return;
            // The dot product of two unit forward vectors is the cosine of the angle between them,
            // so a threshold of 0.5 triggers within about 60 degrees.
            var state = Vector3.Dot(m_mainCam.transform.forward, transform.forward) > m_threshold;
            SetWatchTime();
            if (state == m_oldState)
                return;
            m_oldState = state;
            if (state)
            {
                DisplayObjects();
            }
            else if (!(InputManager.IsPowerWallMode() && InputManager.IsNovaWatchIsInFrontOfUserPowerWall()))
            {
                HideObjects();
            }
        }

        /// <summary>
        /// i take the previous state of the watchin between the two.
        /// </summary>
        /// <param name="showMontre"></param>
        public void ForceHideShowMontre(bool showMontre)
        {
            // Stores the opposite of the request. The next Update then shows or hides the menu if
            // the real state matches the request; otherwise nothing happens until the state
            // changes.
            if (showMontre)
            {
                m_oldState = false;
            }
            else
            {
                m_oldState = true;
            }
        }
        

        public void AddToGameObjectsToShow(GameObject newGo)
        {
            m_objectsToShow.Add(newGo);
        }

        public void RemoveAndDestroyAllGameObjectsToShow(HandMenuCategory category)
        {
            foreach (var menuButton in m_objectsToShow)
            {
                Destroy(menuButton);
            }

            m_objectsToShow.Clear();
        }

        private void SetWatchTime()
        {
            var newTime = DateTime.Now;
            // DateTime equality includes sub-second ticks, so the 24-hour text is rewritten on
            // nearly every frame.
            if (m_previousTime == newTime)
                return;
            m_textBlock.text = newTime.ToString("HH:mm:ss");
            m_previousTime = newTime;
        }

        public void SetHand(VSHand newHand)
        {
            m_hand = newHand;
            // Only a right hand switches the direction to RightToLeft; any other hand type keeps
            // the current direction.
            if (m_hand.handType == Valve.VR.SteamVR_Input_Sources.RightHand)
            {
                m_direction = HandMenuButtonWithSubButtons.Direction.RightToLeft;
            }

            foreach (var cats in m_categories)
            {
                cats.GetComponent<HandMenuCategory>()?.SetHand(newHand);
            }
        }

        public void OnEnable()
        {
            PositionCategoriesInCircle();
        }

        private void DisplayObjects()
        {
            // Falls back to the first category, so m_categories must not be empty when no category
            // has been set.
            if (!m_currentActiveCategory)
                m_currentActiveCategory = m_categories[0].GetComponent<HandMenuCategory>();

            m_currentActiveCategory.ActivateCategory(false);
            foreach (var go in m_objectsToShow)
            {
                go.SetActive(true);
            }

            foreach (var cat in m_categories)
            {
                cat.SetActive(true);
            }

            m_centralObject.SetActive(true);
        }


        // Désactiver tous les objets
        private void HideObjects()
        {
            foreach (var go in m_objectsToShow)
            {
                go.SetActive(false);
                // Every object and category must carry a HandMenuVisual, or this call throws.
                go.GetComponent<HandMenuVisual>().DeactivateRaycastActivation();
            }

            foreach (var cat in m_categories)
            {
                cat.SetActive(false);
                cat.GetComponent<HandMenuVisual>().DeactivateRaycastActivation();
            }

            m_centralObject.SetActive(false);
        }

        public void SetCurrentActiveCategory(HandMenuCategory newCategory)
        {
            m_currentActiveCategory = newCategory;
        }
        
        public HandMenuCategory GetCurrentCategory()
        {
            return m_currentActiveCategory;
        }
    }
}
