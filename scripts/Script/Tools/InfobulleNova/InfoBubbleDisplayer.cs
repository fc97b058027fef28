using System;
using System.Collections.Generic;
using System.Linq;
using Script.Licensing.Cryptlex;
using static Script.Licensing.Cryptlex.LicenseMetrics;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Segmentation;
using Script.Serialization.Objects;
using Script.Util;
using UnityEngine;
using UnityEngine.Serialization;
using VS;
using Valve.VR.InteractionSystem;
using VS.Interaction;

namespace Script.Tools.InfobulleNova
{
    /// <summary>
    /// Script affiché lorsqu'on fait spawn une infobulle
    /// </summary>
    public class InfoBubbleDisplayer : MonoBehaviour
    {
        [SerializeField] private GrabTypes m_instantiationAction = GrabTypes.Grip;
        [SerializeField] private GameObject m_infoBubblePrefab;
        [SerializeField] private GameObject m_infoBubbleSegmentationPrefab;
        [SerializeField] private GameObject m_infoBubblePrefabSurvol;
        [SerializeField] private ToolTipModel3D m_lastInstantiated3dTooltip;
        [SerializeField] private Tooltip3DSurvol m_lastInstantiated3dTooltipSurvol;

        private static int s_overlayTooltipLayer;
        private int m_standardLayer;

        private UserManager m_userManager;

        private const float MAX_DIST_BETWEEN_USER_AND_TOOLTIP = 1f;
        private const float MIN_DIST_BETWEEN_USER_AND_TOOLTIP = 0.2f;

        private float m_mouseGrabDuration;
        private Vector3 m_mouseGrabStartPosition;
        private bool m_isMouseClickValid;

        /// <summary>
        /// Dernier objet sur lequel on a spawn une infobulle
        /// </summary>
        private IDisplayable m_lastHitObject;
        
        /// <summary>
        /// Dictionnaire qui lie le modèle 3D hit avec son infobulle associée
        /// Utilisé pour eviter de spawn une deuxième infobulle quand une est déjà
        /// dispo pour un modèle
        /// </summary>
        protected static Dictionary<GameObject, GameObject> s_objectsWithDisplayedTooltips;
        /// <summary>
        /// current hovered model from hierarchie, not updated while any infobulle is instantiated
        /// </summary>
        private ModelItemInfo m_hoveredModel;

        public ModelItemInfo HoveredModel
        {
            get
            {
                // Return null if hovered model is NULL or beeing edited
                // Check done so an info bulle isn't spawn when user is in editor selection
                if (m_hoveredModel == null || m_hoveredModel.IsBeingEdited)
                {
                    return null;
                }

                return m_hoveredModel;
            }

            set
            {
                if (value == m_hoveredModel)
                {
                    return;
                }

                m_hoveredModel = value;
            }
        }

        private void Start()
        {
            m_userManager = GlobalManager.Instance.UserManager;

            // The dictionary is static and shared by all displayers; it is created once and kept
            // across instances.
            if (s_objectsWithDisplayedTooltips == null)
            {
                s_objectsWithDisplayedTooltips = new Dictionary<GameObject, GameObject>();
            }
        }

        /// <summary>
        /// Check si il faut afficher une infobulle en fonction des boutons uppés
        /// Permet aussi de metre a jour la dernière infobulle instanciée
        /// </summary>
        /// <param name="isVr">Value of vr mode</param>
        /// <param name="attachedHand">Hand emitting the laser</param>
        /// <param name="pickedPoint3DDumInWorldCoord">Point picked in worlds object</param>
        /// <param name="hitNormal"></param>
        /// <param name="iDisplayable"></param>
        /// <param name="originPoint"></param>
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual bool CheckIfDisplayToolTip(bool isVr, VSHand attachedHand, Vector3 pickedPoint3DDumInWorldCoord,
            Vector3 hitNormal, IDisplayable iDisplayable, Vector3 originPoint)
        {
            // Level design items never get a bubble.
            if (iDisplayable is Model3DInfo model3DInfo)
            {
                var importItem = model3DInfo.ImportItem;

                if (importItem != null
                    && importItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesign)
                {
                    return false;
                }
            }

            // VR triggers on the release of the configured grab type; desktop triggers on left
            // mouse up, and only if Update judged the press a short click.
            if (
                (isVr && attachedHand
                      && attachedHand.GetGrabEnding(m_instantiationAction) == m_instantiationAction) ||
                (!isVr && InputManager.Instance.GetMouseButtonUp(0) && m_isMouseClickValid)
            )
            {
                // Can't instantiate tooltip for those models
                if (iDisplayable.gameObject.CompareTag("4DObj"))
                {
                    return false;
                }

                // Destroys any bubble already shown for this object before a new one is made,
                // keeping one bubble per model.
                CheckIfTooltipAlreadyDisplayed(iDisplayable);

                // Uses the hovered model, not iDisplayable, to choose the segmentation prefab and
                // the interactable check.
                var isSegmentation = m_hoveredModel is SegmentationModelInfo;
                if (isSegmentation)
                {
                    var segmentationItemBehaviour =
                        m_hoveredModel.gameObject.GetComponent<SegmentationItemBehaviour>();
                    if (segmentationItemBehaviour && !segmentationItemBehaviour.Interactable)
                    {
                        return false;
                    }
                }

                // tooltip image prefab
                var prefabToInstantiate = isSegmentation ? m_infoBubbleSegmentationPrefab : m_infoBubblePrefab;

                return InstantiateTooltip(
                    pickedPoint3DDumInWorldCoord,
                    hitNormal,
                    iDisplayable,
                    prefabToInstantiate);
            }

            return false;
        }

        public bool CheckIfDisplayTooltipSurvol(bool isVr, Vector3 pickedPoint3DDumInWorldCoord,
            Vector3 hitNormal, IDisplayable iDisplayable,
            Vector3 originPoint)
        {
            // verify that it is a model
            if (!(iDisplayable is Model3DInfo model3DInfo))
            {
                return false;
            }

            var importItem = model3DInfo.ImportItem;

            if (importItem != null
                && importItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesign)
            {
                return false;
            }

            // check mouse mode
            if (m_userManager.CurrentInteractionMode != UserManager.InteractionMode.Normal)
            {
                // Keeps the existing hover label following the current picked and origin points
                // each frame.
                if (m_lastInstantiated3dTooltipSurvol)
                {
                    m_lastInstantiated3dTooltipSurvol.SetLastPickedPoint(pickedPoint3DDumInWorldCoord);
                    m_lastInstantiated3dTooltipSurvol.SetCurrentOriginPoint(originPoint);
                }

                // If the model already has an entry in the shared dictionary, no new label is
                // made, so a click bubble also blocks a hover label for the same model.
                if (CheckIfTooltipSurvolAlreadyDisplayed(iDisplayable))
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            // should display
            InstantiateTooltipSurvol(
                pickedPoint3DDumInWorldCoord,
                originPoint,
                hitNormal,
                iDisplayable,
                m_infoBubblePrefabSurvol,
                isVr);

            return true;
        }


        private void Update()
        {
            // Mouse timing is tracked only in desktop mode; in VR the grab action on the hand
            // decides instead.
            if (!VSPlayer.Instance.IsVRMode())
            {
                // record tick on click down
                if (InputManager.Instance.GetMouseButtonDown(0))
                {
                    m_mouseGrabStartPosition = InputManager.Instance.MousePosition;
                    m_mouseGrabDuration = Time.time;
                }

                // compute click validity on click up
                if (InputManager.Instance.GetMouseButtonUp(0))
                {
                    Vector3 mouseGrabEndPosition = InputManager.Instance.MousePosition;
                    float mouseGrabDistance = Vector3.Distance(m_mouseGrabStartPosition, mouseGrabEndPosition);
                    // A click counts only if the mouse moved at most 15 pixels and was held under
                    // MIN_DIST_BETWEEN_USER_AND_TOOLTIP, read here as 0.2 seconds; e.g. a 10 px,
                    // 0.15 s press is valid, a 0.3 s press is not, so drags and long holds never
                    // spawn a bubble.
                    m_isMouseClickValid =
                        mouseGrabDistance <= 15f
                        && (Time.time - m_mouseGrabDuration) < MIN_DIST_BETWEEN_USER_AND_TOOLTIP;
                }
            }
        }


        /// <summary>
        /// Check si on a déjà spawn une tooltip pour l'objet hit
        /// ( si oui, duplication impossible )
        /// </summary>
        /// <param name="iDisplayable"></param>
        private static void CheckIfTooltipAlreadyDisplayed(IDisplayable iDisplayable)
        {
            var objGameObject = iDisplayable.gameObject;
            if (s_objectsWithDisplayedTooltips.ContainsKey(objGameObject))
            {
                if (s_objectsWithDisplayedTooltips.TryGetValue(objGameObject, out var go))
                {
                    Destroy(go);
                }
                else
                {
                    Debug.LogWarningFormat("The dictionary contains the modelInfo key but not the displayed " +
                                           "tooltip value");
                }

                s_objectsWithDisplayedTooltips.Remove(objGameObject);
            }
        }

        /// <summary>
        /// Check si on a déjà spawn une tooltip pour l'objet hit
        /// ( si oui, duplication impossible )
        /// </summary>
        /// <param name="iDisplayable"></param>
        private static bool CheckIfTooltipSurvolAlreadyDisplayed(IDisplayable iDisplayable)
        {
            var objGameObject = iDisplayable.gameObject;
            if (s_objectsWithDisplayedTooltips.ContainsKey(objGameObject))
            {
                if (s_objectsWithDisplayedTooltips.TryGetValue(objGameObject, out _))
                {
                    return true;
                }

                Debug.LogWarningFormat("The dictionary contains the modelInfo key but not the displayed " +
                                       "tooltip value");
            }

            return false;
        }

        // ReSharper disable once FlagArgument
        private bool InstantiateTooltip(Vector3 pickedPoint3DDumInWorldCoord, Vector3 hitNormal,
            IDisplayable modelInfo, GameObject prefab)
        {
            // instantiate tooltip
            m_lastInstantiated3dTooltip = null;
            var currentObject = modelInfo.gameObject;

            // we don't want to instantiate any tooltip to desactivated and/or not interactable segmentations
            var modelToLinkInfoTo3DModel =
                currentObject.GetComponent<Model3DInfo>();
            if (modelToLinkInfoTo3DModel != null)
            {
                var importItem = modelToLinkInfoTo3DModel.ImportItem;

                // Environment-level items never get a bubble.
                if (importItem != null
                    && importItem.CurrentInteractionLevel == VsImportItem.InteractionLevel.Environment)
                {
                    return false;
                }

                var model3DSerializableObjectBehaviour = importItem?.GetModel3DSerializable();
                // A model being edited by another user is refused with a notification; a model
                // edited by this user may still get one.
                if (model3DSerializableObjectBehaviour && model3DSerializableObjectBehaviour.IsCurrentlyEdited())
                {
                    if (!model3DSerializableObjectBehaviour.IsMine)
                    {
                        string notificationText =
                            LocalizationUtil.GetLocalizedString("Infobulle Nova", "AlreadyUsed");

                        NotificationManager.Get().CreateNotification(notificationText);

                        return false;
                    }
                }
            }

            Transform playerHmdTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            Vector3 playerForwardDirection = playerHmdTransform.forward;

            // Only the position is used; the offset direction is computed but not read by this
            // caller.
            var (pos, offsetDirection) =
                GetCorrectWorldPositionForTooltipMenuBasedOnPickedPointAndPlayer(pickedPoint3DDumInWorldCoord,
                    hitNormal, playerHmdTransform, gameObject.transform);

            // The bubble faces along the camera forward, so it is readable from where the player
            // is looking.
            m_lastInstantiated3dTooltip = Instantiate(
                prefab, pos,
                rotation: Quaternion.LookRotation(playerForwardDirection)
            ).GetComponent<ToolTipModel3D>();
            BaseFillTooltip(m_lastInstantiated3dTooltip, pickedPoint3DDumInWorldCoord, currentObject, modelInfo);

            // The licence metric counts only bubbles actually created, not refused picks.
            LicenseGlobalManager.Instance.UnitIncrementMetrics(Metrics.LaserTool);
            return true;
        }

        private void BaseFillTooltip(ToolTipModel3D toolTipModel3D, Vector3 pickedPoint3DDumInWorldCoord,
            GameObject linkedObject, IDisplayable modelInfo)
        {
            toolTipModel3D.SetModel3DInfo((ModelInfo)modelInfo, linkedObject);
            toolTipModel3D.SetHitPoint(pickedPoint3DDumInWorldCoord);
            toolTipModel3D.SetName(
                toolTipModel3D.GetModelNameAndParents(false, 30, 40, 20));
            //Ajout du go a un dictionnaire pour enmpecher les duplicata
            s_objectsWithDisplayedTooltips.Add(linkedObject, toolTipModel3D.gameObject);

            // update last hit object
            m_lastHitObject = modelInfo;
        }

        /// <summary>
        /// Instantie le prefab de l'infobulle de survol de nom
        /// Puis récupère les scripts de suivi de la souris
        /// </summary>
        /// <param name="pickedPoint3DDumInWorldCoord"></param>
        /// <param name="originPoint"></param>
        /// <param name="hitNormal"></param>
        /// <param name="modelInfo"></param>
        private void InstantiateTooltipSurvol(Vector3 pickedPoint3DDumInWorldCoord, Vector3 originPoint,
            Vector3 hitNormal,
            IDisplayable modelInfo,
            GameObject prefab, bool isVr)
        {
            // instantiate tooltip
            m_lastInstantiated3dTooltipSurvol = null;
            var currentObject = modelInfo.gameObject;

            Transform playerHmdTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            Vector3 playerForwardDirection = playerHmdTransform.forward;

            var (pos, offsetDirection) =
                GetCorrectWorldPositionForTooltipMenuBasedOnPickedPointAndPlayer(pickedPoint3DDumInWorldCoord,
                    hitNormal, playerHmdTransform, transform);


            // On desktop the label is parented to the overlay camera canvas; in VR it stays in
            // world space.
            if (!isVr)
            {
                var canvas = VSPlayer.Instance.GetOverlayCameraDesktopCanvas();

                m_lastInstantiated3dTooltipSurvol = Instantiate(
                    prefab, pos,
                    rotation: Quaternion.LookRotation(playerForwardDirection), canvas.transform
                ).GetComponent<Tooltip3DSurvol>();
            }
            else
            {
                m_lastInstantiated3dTooltipSurvol = Instantiate(
                    prefab, pos,
                    rotation: Quaternion.LookRotation(playerForwardDirection)
                ).GetComponent<Tooltip3DSurvol>();
            }

            // The hover label is also registered in the shared dictionary, so it too counts as the
            // model's one bubble.
            BaseFillTooltip(m_lastInstantiated3dTooltipSurvol, pickedPoint3DDumInWorldCoord, currentObject, modelInfo);

            // initialise tooltip Info
            m_lastInstantiated3dTooltipSurvol.Initialize(pickedPoint3DDumInWorldCoord, originPoint);
            m_lastInstantiated3dTooltipSurvol.SetInfo(this);
        }

        private static (Vector3 position, Vector3 offsetDirection)
            GetCorrectWorldPositionForTooltipMenuBasedOnPickedPointAndPlayer(
                Vector3 pickedPoint3DDumInWorldCoord, Vector3 hitNormal, Transform playerHmdTransform,
                Transform pickingTool)
        {
            var playerTransform = playerHmdTransform;
            var playerPosition = playerTransform.position;
            var playerUp = playerTransform.up;
            var pickedPointWorldPosition = pickedPoint3DDumInWorldCoord;

            //on prend le vecteur perpendiculaire au diéctionnel du player au point selecté
            var normalFromHmdToPickedPoint = Vector3.Cross(pickedPointWorldPosition - playerPosition, playerUp)
                .normalized;

            float currentDistFromPickedPt;
            //on genere une position virutelle à systematiquemetn MIN_DIST_BETWEEN_USER_AND_TOOLTIP m depuis le player
            if (hitNormal.IsValid())
            {
                currentDistFromPickedPt = MIN_DIST_BETWEEN_USER_AND_TOOLTIP *
                                          Math.Sign(Vector3.Dot(normalFromHmdToPickedPoint,
                                              hitNormal));
            }
            else
            {
                // In case we are not interacting with a physic object we use a different method
                currentDistFromPickedPt =
                    MIN_DIST_BETWEEN_USER_AND_TOOLTIP * Math.Sign(
                        Vector3.Dot(normalFromHmdToPickedPoint, -pickingTool.parent.forward)
                    );
            }

            var offsetVectorToPickedPoint = currentDistFromPickedPt * normalFromHmdToPickedPoint;
            var pickedPointOffsetFromTooltipVirtualPosition =
                pickedPointWorldPosition + offsetVectorToPickedPoint;

            // case où on est trop distant/trop proche de l'objet hit, on retombe sur nos pattes
            var playerToPickedPointDirection = playerPosition - pickedPointOffsetFromTooltipVirtualPosition;
            var playerToPickedPointDirectionNormalized = playerToPickedPointDirection.normalized;
            // Moves the offset point a quarter of the way toward the player, e.g. a point 2 m away
            // ends about 1.5 m away before clamping.
            var virtualTooltipWorldPosition = pickedPointOffsetFromTooltipVirtualPosition +
                                              playerToPickedPointDirection * 0.25f;
            var distFromPlayer = Vector3.Distance(playerPosition, virtualTooltipWorldPosition);

            // Clamps the bubble to between 0.2 m and 1 m from the player along the line to the
            // offset point, so it stays reachable and never sits inside the head.
            if (distFromPlayer > MAX_DIST_BETWEEN_USER_AND_TOOLTIP)
            {
                virtualTooltipWorldPosition =
                    playerPosition - playerToPickedPointDirectionNormalized * MAX_DIST_BETWEEN_USER_AND_TOOLTIP;
            }
            else if (distFromPlayer < MIN_DIST_BETWEEN_USER_AND_TOOLTIP)
            {
                virtualTooltipWorldPosition =
                    playerPosition - playerToPickedPointDirectionNormalized *
                    MIN_DIST_BETWEEN_USER_AND_TOOLTIP;
            }

            return (virtualTooltipWorldPosition, offsetVectorToPickedPoint);
        }

        /// <summary>
        /// Enlève l'objet du dico d'objet suivit par le tooltip
        /// Marche uniquement pour les tooltips axis
        /// </summary>
        /// <param name="linkedObject">object linked with the tooltip</param>
        /// <param name="tooltipToRemove">Tooltip to remove</param>
        public static void RemoveObjectFromFollowDictionary(GameObject linkedObject, GameObject tooltipToRemove)
        {
            if (s_objectsWithDisplayedTooltips == null)
            {
                s_objectsWithDisplayedTooltips = new Dictionary<GameObject, GameObject>();
            }

            // Returns early unless this tooltip is stored somewhere, and removes the entry only if
            // it is this object's current tooltip, so a newer bubble for the same object is left
            // alone.
            if (!s_objectsWithDisplayedTooltips.ContainsValue(tooltipToRemove))
            {
                return;
            }

            if (s_objectsWithDisplayedTooltips.TryGetValue(linkedObject, out var go))
            {
                // check if the tooltip in dico is the tooltip being destroyed
                if (go == tooltipToRemove)
                {
                    s_objectsWithDisplayedTooltips.Remove(linkedObject);
                }
            }
        }

        /// <summary>
        /// Ajoute un seul objet du dico d'objet suivit par le tooltip
        /// </summary>
        /// <param name="linkedObject">object linked with the tooltip</param>
        /// <param name="tooltipToAdd">Tooltip to add</param>
        public static void AddObjectFromFollowDictionary(GameObject linkedObject, GameObject tooltipToAdd)
        {
            if (s_objectsWithDisplayedTooltips == null)
            {
                s_objectsWithDisplayedTooltips = new Dictionary<GameObject, GameObject>();
            }

            // On supprime dans le dico ce couple object/tooltip pour en mettre un nouveau
            if (s_objectsWithDisplayedTooltips.ContainsKey(linkedObject))
            {
                Destroy(s_objectsWithDisplayedTooltips[linkedObject]);
                s_objectsWithDisplayedTooltips.Remove(linkedObject);
            }

            s_objectsWithDisplayedTooltips.Add(linkedObject, tooltipToAdd);
        }
    }
}
