/*
 * Shows an on-screen distance indicator toward a target point, attached to the VR world-space
 * overlay or the desktop screen-space overlay. SetTargetPosition spawns the prefab and enables
 * Update, which each frame turns the image anchor toward the target and shows the rounded distance
 * from the headset. With the debug flag and a step menu set, coming within
 * m_enteringZoneMinDistance shows a notification and destroys this component. OnDestroy then
 * starts the step and removes the spawned indicator.
 */
using TMPro;
using UnityEngine;

namespace Script.Learning.GH
{
    public class PlayerLearningPathFinder : MonoBehaviour
    {
        public GameObject m_pathFinderPrefab;

        [SerializeField] private float m_enteringZoneMinDistance = 2;
        private Vector3 m_targetPosition;
        private bool m_isInitialized;
        private GameObject m_instance;
        [SerializeField] private GameObject m_image;
        [SerializeField] private TextMeshPro m_text;
        public bool m_debugCheckForEnteringZone;
        public StepEditionMenu m_learningStepMenu;

        public static PlayerLearningPathFinder Instance;

        private void Start()
        {
            // Destroys only the earlier component, not its GameObject; Instance is not set until
            // Start runs.
            if(Instance)
            {
                Destroy(Instance);
            }
            Instance = this;
        }

        void Update()
        {
            if (m_isInitialized)
            {
                m_image.transform.LookAt(m_targetPosition);
                Vector3 playerPos = VSPlayer.Instance.hmdTransform.position;
                float distance = Vector3.Distance(m_targetPosition, playerPos);
                // Rounds to the nearest metre; for example, 3.6 shows as "4 m".
                m_text.SetText(Mathf.RoundToInt(distance) + " m");

                if (m_debugCheckForEnteringZone && m_learningStepMenu && distance <= m_enteringZoneMinDistance) 
                {
                    NotificationManager.Get().CreateNotification("Vous entrez dans la zone de l'étape sélectionnée. L'étape se lance automatiquement.");
                    // Destroys only this component; OnDestroy then starts the step.
                    Destroy(this);
                }
            }
        }

        public void SetTargetPosition(Vector3 target)
        {
            m_targetPosition = target;
            // The indicator is built before the flag is set, so Update never runs with m_image
            // unassigned.
            InitializePathFinder();
            m_isInitialized = true;
        }

        private void InitializePathFinder()
        {
            // VR attaches the indicator under VRCamera's world-space overlay. The desktop path
            // uses the fallback screen-space overlay and removes AlwaysFacePlayer from the text.
            if (InputManager.IsVRMode())
            {
                m_instance = Instantiate(m_pathFinderPrefab,
                    Valve.VR.InteractionSystem.Player.instance.rigSteamVR.transform.Find("VRCamera").Find("OverlayCameraVR(WorldSpace)"));

                m_text = m_instance.GetComponentInChildren<TextMeshPro>();
            }
            else
            {
                m_instance = Instantiate(m_pathFinderPrefab,
                    Valve.VR.InteractionSystem.Player.instance.rig2DFallback.transform.Find("FallbackObjects").Find("OverlayCameraDesktop(ScreenSpace)"));

                m_text = m_instance.GetComponentInChildren<TextMeshPro>();
                Destroy(m_text.GetComponent<AlwaysFacePlayer>());
            }

            // Places the indicator 2 units ahead and 0.75 up in its parent's local space.
            m_instance.transform.localPosition = 2 * Vector3.forward + 0.75f * Vector3.up;

            m_image = m_instance.transform.Find("ImageAnchor").gameObject;
        }

        private void OnDestroy()
        {
            // Same conditions as the zone check, so destroying this component any other way also
            // starts the step.
            if (m_debugCheckForEnteringZone && m_learningStepMenu)
            {
                m_learningStepMenu.StartPlaying();
            }
            
            if(m_instance)
            {
                Destroy(m_instance);
            }
        }
    }
}
