/*
 * Shows a ring of tool miniatures around the wrist while the user looks at it, and removes them
 * when the user looks away. Each frame, Update compares the camera's and the bracelet's forward
 * directions. It calls DisplayObjects with OnActivation, or DestroyObjects with OnDeActivation,
 * only when that result changes. Select starts coroutines that pull the chosen miniature to the
 * bracelet model and rearrange the others on a circle. The model stays hidden while a selection
 * exists.
 */
using System.Collections;
using System.Collections.Generic;
using Script.General.Managers;
using Script.Interaction.Physics;
using Script.UserMovement;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using VS;
using VS.Interaction;

namespace Script.Interaction.Nav.WristBracelet
{
    public class WristBracelet : MonoBehaviour
    {
        private Camera m_mainCam;
        /// <summary>
        /// Last frame's look result, so that display and destroy happen only on transitions.
        /// </summary>
        private bool oldState = false;
        public VSHand Hand;

        [SerializeField] private GameObject m_model;
        [SerializeField] private ToolInstanciator[] m_tools;
        /// <summary>
        /// Compared with the dot product of two unit forward vectors, which is the cosine of the
        /// angle between them: 0.7 activates within about 45.6 degrees.
        /// </summary>
        [SerializeField] private float m_threshold;
        [SerializeField] private float m_radius;
        [SerializeField] private float m_angleBetweenObjects;
        [SerializeField] private float m_distanceToWrist;

        [SerializeField] private float m_scale = 1f;
        /// <summary>
        /// A selected miniature is scaled to m_scale times this factor, which is 1 × 1.5 = 1.5 with
        /// the defaults.
        /// </summary>
        [SerializeField] private float m_scaleFactorForSelection = 1.5f;
        /// <summary>
        /// Units per second a miniature moves while the player is not moving: 10 at 60 fps gives
        /// about 0.17 per frame.
        /// </summary>
        [SerializeField] private float m_speed = 10f;

        //List of instanciated miniatures of tools
        private List<GameObject> m_miniatures = new List<GameObject>();
        public UnityEvent OnActivation;
        public UnityEvent OnDeActivation;

        public bool IsAnimationPlaying { get; private set; } = false;
        private GameObject m_selectedObject;

        private Rigidbody m_playerRigidbody;

        [SerializeField] private bool m_supportPhysicsNavigation = false;

        private void Start()
        {
            m_mainCam = VSPlayer.Instance.GetMainVrCamera();
        }

        private void Update()
        {
            // Hides the model while a miniature is selected; DestroyObjects clears the selection,
            // so the model reappears.
            m_model.SetActive(!m_selectedObject);

            if (Vector3.Dot(m_mainCam.transform.forward, this.transform.forward) > m_threshold) {
                if (!oldState) {
                    DisplayObjects();
                    OnActivation.Invoke();
                }

                oldState = true;
            }
            else {
                if (oldState) {
                    DestroyObjects();
                    OnDeActivation.Invoke();
                }

                oldState = false;
            }
        }

        private void DisplayObjects()
        {
            // Blocks a second spawn while miniatures still exist.
            if (m_miniatures.Count > 0)
            {
                Debug.Log($"[Wrist] Objects are displayed already.");
                return;
            }

            var transform = this.transform;
            for (int i = 0; i < m_tools.Length; i++) {

                var source = m_tools[i]?.Object;
                // Each copy is parented to the bracelet, so the placement below is local to the
                // bracelet.
                var instantiated = Instantiate(source, transform);
                Transform instantiatedTransform = instantiated.transform;
                PlaceAroundCircle(instantiatedTransform, m_radius, m_distanceToWrist, transform, i);
                if (m_tools[i].InstanciateInUI) {
                    // Layer 5 is Unity's built-in UI layer.
                    instantiated.layer = 5;
                    instantiated.tag = "VR_IHM";
                }

                if (m_supportPhysicsNavigation) {
                    instantiated.AddComponent<LocalFixedJoint>();
                }
                
                // Wristed gives each copy a back-reference to this bracelet.
                instantiated.AddComponent<Wristed>().WristBracelet = this;
                m_miniatures.Add(instantiated);
            }
        }

        private void PlaceAroundCircle(
            Transform transform, float radius,
            float verticalDelta, Transform target, int index)
        {
            // Positions the copy from the m_radius and m_angleBetweenObjects fields, with
            // verticalDelta as the offset on local z. It then turns the copy to face the camera
            // and applies m_scale.
            transform.localPosition =
                CalculatePositionAroundCircle(this.m_radius,
                    verticalDelta,
                    m_angleBetweenObjects,
                    index);

            transform.LookAt(m_mainCam.transform.position);
            transform.localScale = Vector3.one * m_scale;
        }

        private Vector3 CalculatePositionAroundCircle(float radius,
            float verticalDelta,
            float angle,
            int index)
        {
            // Example: radius 0.1 and angle 90 give, for index 1, rad = π/2 and (0, -0.1,
            // -verticalDelta); index 2 gives (-0.1, 0, -verticalDelta). Rising indices go
            // clockwise in the local x-y plane.
            var rad = index * angle * Mathf.Deg2Rad;
            return new Vector3(
                radius * Mathf.Cos(rad),
                (-radius * Mathf.Sin(rad)),
                -verticalDelta);
        }

        private void DestroyObjects()
        {
            if (m_miniatures.IsNullOrEmpty())
            {
                return;
            }

            foreach (var miniature in m_miniatures)
            {
                VS.Util.GameObjectUtil.Destroy(miniature);
            }

            // Also forgets the selection, so the next display starts with none.
            m_miniatures.Clear();
            m_selectedObject = null;
        }

        private void UpdateAngle()
        {
            if (m_tools == null || m_tools.Length == 0)
            {
                m_angleBetweenObjects = 0;
                return;
            }

            // Spreads tools evenly: 4 tools give 90 degrees, and one tool gives 360 % 360 = 0.
            m_angleBetweenObjects = (360f / m_tools.Length) % 360;
        }

        public void Select(GameObject selectedObject)
        {
            IsAnimationPlaying = true;
            AnimateSelection(selectedObject);
            // The previous selection gets EndSelection, if it has a receiver, before it is
            // replaced. IsAnimationPlaying turns false when MoveToCenter reaches the model.
            m_selectedObject?.SendMessage("EndSelection", SendMessageOptions.DontRequireReceiver);
            m_selectedObject = selectedObject;
        }

        private void AnimateSelection(GameObject selectedObject)
        {
            // The circle holds every miniature except the selected one: 5 miniatures leave 4,
            // placed 90 degrees apart at indices 0 to 3 in list order.
            var angle = (360f / (m_miniatures.Count - 1)) % 360;
            // Stopping every running coroutine first keeps an earlier selection's movements from
            // fighting the new ones.
            StopAllCoroutines();
            StartCoroutine(MoveToCenter(selectedObject));
            int indexOf = 0;
            for (var i = 0; i < m_miniatures.Count; i++) {
                var miniature = m_miniatures[i];
                if (miniature != selectedObject) {
                    StartCoroutine(MoveToCircle(miniature, angle, indexOf));
                    indexOf += 1;
                }
            }
        }

        private IEnumerator MoveToCenter(GameObject selection)
        {
            //Get Script components
            LocalFixedJoint localFixedJoint = null;
            GlobalManager manager = GlobalManager.Instance;
            ConfigurationManager configurationManager = manager.ConfigManager;
            MoveManager moveManager = manager.MovementsManager;
            
            //Init current object related fixedjoint
            if (m_supportPhysicsNavigation) {
                localFixedJoint = selection.GetComponent<LocalFixedJoint>();
            }
            
            //animation until the current object reaches the wrist bracelet.
            while (selection){
                //compute essential parameters for the coroutine
                var distance = Vector3.Distance(selection.transform.position, m_model.transform.position);
                // Stops within 0.01 units of the model and clears IsAnimationPlaying.
                if (!selection || distance < 0.01f)
                {
                    IsAnimationPlaying = false;
                    yield break;
                }

                // While the player is moving, the step uses the configured movement speed times
                // the sprint multiplier; otherwise it uses m_speed. Both are scaled by frame time.
                var speed = moveManager.IsMoving
                                     ? (configurationManager.ExportedSpeed * configurationManager.SprintMultiplier * Time.deltaTime)
                                     : Time.deltaTime * m_speed;
                //animation
                var newPosition = Vector3.MoveTowards(selection.transform.position, m_model.transform.position, speed);
                // With physics navigation the joint is moved instead of the transform, and here it
                // takes a world position.
                if (localFixedJoint) {
                    localFixedJoint.ChangeLocalPositionFromWorldPosition(newPosition);
                }
                else {
                    selection.transform.position = newPosition;
                }

                selection.transform.localScale = Vector3.one * m_scaleFactorForSelection * m_scale;
                // Resumes once per frame, after rendering.
                yield return new WaitForEndOfFrame();
            }

            // Reached when the selection is destroyed mid-move.
            IsAnimationPlaying = false;
        }

        /**
         * This function is used to move back the old selected object to the circle
         */
        private IEnumerator MoveToCircle(GameObject oldSelected, float angle, int indexOf)
        {
            //Get Script components
            GameObject obj = oldSelected;
            LocalFixedJoint localFixedJoint = null;
            GlobalManager manager = GlobalManager.Instance;
            ConfigurationManager configurationManager = manager.ConfigManager;
            MoveManager moveManager = manager.MovementsManager;
            
            //Init current object related fixedjoint
            if (m_supportPhysicsNavigation) {
                localFixedJoint = obj.GetComponent<LocalFixedJoint>();
            }
            
            
            //animation until the current object reaches its place on the circle.
            while (obj)
            {
                //compute essential parameters for the coroutine
                var newTransformPosition =
                    CalculatePositionAroundCircle(m_radius, m_distanceToWrist, angle, indexOf);
                
                var distance = Vector3.Distance(obj.transform.localPosition, newTransformPosition);
                
                // Compares local positions, unlike MoveToCenter, and ends without touching
                // IsAnimationPlaying.
                if (!obj || distance < 0.01f)
                {
                    yield break;
                }

                var speed = moveManager.IsMoving
                                   ? (configurationManager.ExportedSpeed * configurationManager.SprintMultiplier * Time.deltaTime)
                                   : Time.deltaTime * m_speed;
                
                //animation
                var newPosition = Vector3.MoveTowards(obj.transform.localPosition,
                    newTransformPosition, speed);
                
                if (localFixedJoint) {
                    // Here the joint takes a local position directly.
                    localFixedJoint.LocalPosition = newPosition;
                }
                else {
                    obj.transform.localPosition = newPosition;
                }

                obj.transform.localScale = Vector3.one * m_scale;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Inspector entry holding the prefab to copy and whether the copy goes onto the UI layer.
        /// </summary>
        [System.Serializable]
        class ToolInstanciator
        {
            public GameObject Object;
            public bool InstanciateInUI = false;
        }
    }
}
