using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Script.General.Managers;
using Script.Interaction;
using Script.Network.Photon;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Script
{
    /// <summary>
    /// Drives the plan drawer unit: an Animator float loops from 0 to m_maxInterval, and each wrap
    /// rotates which plans the drawers show. State is synced over Photon while attached.
    /// </summary>
    public class PlatesSliderBehaviour : MonoBehaviour, IPhotonInteractable, IPunObservable
    {
        public float Step = 0.01f;          // Steps between floors

        private float m_previousValue = 0.0f;
        private float m_currentValue = 0.0f;
        private float m_maxInterval = 0.2f;                        // l'intervalle entre le début et la fin de l'animation de monté/descente du mobile
        private Animator m_animator;
        private static readonly int Sliding = Animator.StringToHash("Sliding");
        [FormerlySerializedAs("m_childrenPanels")] [SerializeField] private List<PlanDisplayHandler> m_drawers;
        private List<AnimatedDrawerBehaviour> m_animatedDrawerBehaviours;
        private int m_currentListIIndex;
        private List<Transform> m_plans = new();
        public GameObject plans;

        private List<Valve.VR.InteractionSystem.LinearMapping> m_linearMappings = new();

        private bool m_isInitialized;

        [SerializeField] private PhotonView m_photonView;

        // quite cursed, but gives the assurance networking is correctly taken into account for now
        public bool IsAttached { get; set; } = false;

        /// <summary>
        /// True when any drawer mapping is at least 0.4, that is, at least one drawer is pulled
        /// open.
        /// </summary>
        public bool HasAnOpenedDrawer
        {
            get
            {
                bool hasAnOpenedDrawer = false;
                foreach (var linearMapping in m_linearMappings)
                {
                    hasAnOpenedDrawer = hasAnOpenedDrawer || linearMapping.value >= 0.4f;
                }

                return hasAnOpenedDrawer;
            }
        }
        
        /// <summary>
        /// Subscribed in Awake so the app-initialized event is not missed before Start runs.
        /// </summary>
        private void Awake()
        {
            var localGlobalManager = GlobalManager.Instance;
            localGlobalManager.EventAppInitialized += Initialize;
        }

        // Start is called before the first frame update
        private void Start()
        {
            // Instanciation of our Animator
            m_animator = GetComponent<Animator>();
            if (!m_animator)
            {
                DebugUtil.Log(
                    LogType.Error,
                    $"[PlatesSlider] : Start() : no Animator Component found on this gameObject : {gameObject.name}"
                );
            }

            // Initialisation de nos variables
            m_previousValue = 0.0f;
            m_currentValue = m_previousValue;

            // initialisations reliées aux plateaux
            m_animatedDrawerBehaviours = new List<AnimatedDrawerBehaviour>(m_drawers.Count);
            if (m_drawers.Count > 0)
            {
                foreach (var planBehaviour in m_drawers)
                {
                    m_animatedDrawerBehaviours.Add(planBehaviour.gameObject.GetComponent<AnimatedDrawerBehaviour>());
                }
            }

            // Drawers without a LinearMapping are skipped and do not count toward
            // HasAnOpenedDrawer.
            foreach (var linearMapping in m_drawers.Select(displayHandler => displayHandler.gameObject.GetComponent<Valve.VR.InteractionSystem.LinearMapping>()).Where(linearMapping => linearMapping))
            {
                m_linearMappings.Add(linearMapping);
            }

            if (!m_photonView)
            {
                m_photonView = gameObject.GetComponent<PhotonView>();
            }
        }

        private void Initialize()
        {
            // Verify TourManager has been initialize. If not, fail cause we need the project
            if (!GlobalManager.Instance.TourManager.Initialized)
            {
                // Without a project m_plans stays empty, so every drawer gets disabled.
                DebugUtil.Log(LogType.Warning, "[PlatesSlider] Cannot initialize :: TourManager is not initialized. It could mean that there is no project.");
                AdjustCountOfDrawersBasedOnCountOfPlans();
                return;
            }
            
            if (!GlobalManager.Instance.GetResources().MiniaturePOIOnPlan)
            {
                DebugUtil.Log(LogType.Error, "[PlatesSlider] No POI miniature prefab. Cannot Initialize!");
            }

            //Transform back to list
            var plansTransform = plans.transform.Cast<Transform>().ToList();
            // Child order is reversed so that plan index 0 is the last child.
            plansTransform.Reverse();

            //Pour chaque floor que l'on crée 
            foreach (var floor in plansTransform)
            {
                m_plans.Add(floor.transform);
            }

            AdjustCountOfDrawersBasedOnCountOfPlans();
            UpdateDrawers(m_currentListIIndex);

            m_isInitialized = true;
        }

        private void AdjustCountOfDrawersBasedOnCountOfPlans()
        {
            // The drawer count is trimmed to the plan count; extra drawers are never added.
            int planCount = m_plans.IsNullOrEmpty() ? 0 : m_plans.Count;
            int drawerCount = m_drawers.Count;

            if (planCount >= drawerCount)
            {
                return;
            }
            
            // Drawers are removed alternately from the front and the back so the remaining ones
            // stay centred. For example, 5 drawers and 2 plans removes the first, the last, then
            // the first again.
            int drawersToDeactivate = drawerCount - planCount;
            for (var i = 0; i < drawersToDeactivate; i++)
            {
                if (i % 2 == 0)
                {
                    m_drawers[0].gameObject.SetActive(false);
                    m_drawers.RemoveAt(0);
                }
                else
                {
                    int lastDrawerIndex = m_drawers.Count - 1;
                    m_drawers[lastDrawerIndex].gameObject.SetActive(false);
                    m_drawers.RemoveAt(lastDrawerIndex);
                }
            }
        }

        /// <summary>
        /// Méthode qui met à jour les valeurs envoyées à l'Animator appelée par les méthodes Up() et Down()
        /// La méthode gère aussi directement dans le Lateupdate le changement de plans affichés
        /// </summary>
        /// <param name="previousValue">la valeur passée à l'Animator</param>
        /// <param name="currentValue">la valeur actuelle à passée à l'Animator</param>
        private void SetAnimatorParameter(float previousValue, float currentValue)
        {
            // Changement du plan au moment de la transition
            if (Mathf.Abs(currentValue - previousValue) > m_maxInterval - Step)
            {
                //Transition
                ChangeListIndex(previousValue, currentValue);
            }

            // On envoie la valeur à notre Animator
            m_animator.SetFloat(Sliding, currentValue);
        }

        /// <summary>
        /// Called only when the animator value wraps around. Going up advances the plan index and
        /// going down moves it back, cycling across m_plans.Count.
        /// </summary>
        private void ChangeListIndex(float previousValue, float currentValue)
        {
            if (currentValue > previousValue)
            {
                if (m_currentListIIndex < m_plans.Count - 1)
                {
                    ++m_currentListIIndex;
                }
                else
                {
                    m_currentListIIndex = 0;
                }
            }
            else
            {
                if (m_currentListIIndex > 0)
                {
                    --m_currentListIIndex;
                }
                else
                {
                    m_currentListIIndex = m_plans.Count - 1;
                }
            }

            UpdateDrawers(m_currentListIIndex);
        }

        /// <summary>
        /// Drawer i shows plan listIndex+i. After the end of the list is passed, later drawers
        /// restart from plan 0.
        /// </summary>
        private void UpdateDrawers(int listIndex)
        {
            if (m_plans.Count <= 0 || m_drawers.Count <= 0)
            {
                Debug.LogWarning($"PlatesSliderBehaviour: UpdateDrawers(): No plans or no drawers found");
                return;
            }

            // the plans rotate in the same way as the drawers: once the list index
            // goes past the last plan, the remaining drawers wrap around to the first plans

            bool hasOverflowed = false;
            int index = 0;
            for (var i = 0; i < m_drawers.Count; i++)
            {
                if (!hasOverflowed)
                {
                    int computedIndex = listIndex + i;
                    if (computedIndex < m_plans.Count)
                    {
                        UpdatePlan(m_drawers[i], computedIndex);
                    }
                    else
                    {
                        hasOverflowed = true;
                        index = i;
                        // Count minus computedIndex is never positive, so only computedIndex equal
                        // to Count gives plan 0; otherwise UpdatePlan ignores the index.
                        UpdatePlan(m_drawers[i], m_plans.Count - computedIndex);
                    }
                }
                else
                {
                    // Assigned relative to the first drawer that overflowed; for example, with 3
                    // plans, index 1 and 4 drawers, the drawers show 1, 2, 0, 1.
                    UpdatePlan(m_drawers[i], (i - index) % m_plans.Count);
                }
            }
        }

        public void UpdatePlan(PlanDisplayHandler displayHandler, int index)
        {
            // Out-of-range indices leave the drawer's current plan unchanged.
            if (index < 0 || index >= m_plans.Count)
            {
                return;
            }

            var planMetadata = m_plans[index].GetComponent<PlanMetadata>();
            if (!planMetadata)
            {
                DebugUtil.Log(LogType.Error, "[Meuble Plan] No plan found!");
                return;
            }
            displayHandler.UpdateDisplayedPlan(planMetadata);
        }
        // --------------------------------------------------------- //

        public void Up()
        {
            //On update notre previous value 
            m_previousValue = m_currentValue;

            // On change la currentValue dans une boucle fermée sur des floats, de 0 à 0.2 (max_Interval) et inverse

            if (m_currentValue + Step > m_maxInterval)
            {
                // Stepping past m_maxInterval wraps to 0. That jump is larger than m_maxInterval -
                // Step, so SetAnimatorParameter treats it as a plan change.
                m_currentValue = 0.0f;
            }
            else
            {
                m_currentValue += Step;
            }

            if (m_animator)
            {
                SetAnimatorParameter(m_previousValue, m_currentValue);
            }
        }

        public void Down()
        {
            //On update notre previousValue
            m_previousValue = m_currentValue;

            // On change la currentValue dans une boucle fermée
            if (m_currentValue - Step < 0.0f)
            {
                // Stepping below 0 wraps to m_maxInterval, the mirror case of Up, and triggers a
                // backward plan change.
                m_currentValue = m_maxInterval;
            }
            else
            {
                m_currentValue -= Step;
            }

            if (m_animator)
            {
                SetAnimatorParameter(m_previousValue, m_currentValue);
            }
        }

        public void ResetAllDrawersPosition()
        {
            if (m_animatedDrawerBehaviours.IsNullOrEmpty())
            {
                return;
            }
            foreach (AnimatedDrawerBehaviour drawerBehaviour in m_animatedDrawerBehaviours)
            {
                if (drawerBehaviour)
                {
                    drawerBehaviour.ResetPosition();
                }
            }
        }

        /// <summary>
        /// Runs Initialize only if it has not already run, so plans are not added twice.
        /// </summary>
        public void DebugReinitializeIfNeeded()
        {
            if (m_isInitialized)
            {
                return;
            }
            
            Initialize();
        }

        #region PhotonService

        public bool IsNetworkedAttached()
        {
            return IsAttached; 
        }

        public void NetworkAttach(bool state)
        {
            // When a remote user takes control, local drawers are closed so their positions do not
            // conflict with the synced state.
            if (state && m_photonView && !m_photonView.IsMine)
            {
                ResetAllDrawersPosition();
            }
            IsAttached = state;
        }

        public PhotonView GetPhotonView()
        {
            return m_photonView;
        }

        /// <summary>
        /// Here we send our current value as a const and the current list index
        /// As it updates the displayed plans and remaining POIs (in specific condition),
        /// this should solve the issues with the drawers contents in networking
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="info"></param>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Nothing is written or read unless attached, so both sides must agree on IsAttached
            // or the stream gets out of step.
            if (!IsAttached)
            {
                return;
            }
            
            if (stream.IsWriting)
            {
                stream.SendNext(m_currentValue);
                stream.SendNext(m_currentListIIndex);
                return;
            }

            // Read in the same order it is written: value, then index. The local value and index
            // are kept in step so that later Up and Down continue from the synced state.
            float currentValue = (float)stream.ReceiveNext();
            int currentIndex = (int)stream.ReceiveNext();
            m_currentValue = currentValue;
            m_currentListIIndex = currentIndex;
            m_animator.SetFloat(Sliding, currentValue);
            UpdateDrawers(currentIndex);
        }
        #endregion
    }
}
