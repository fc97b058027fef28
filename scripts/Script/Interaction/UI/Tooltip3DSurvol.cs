/*
 * Hover tooltip for a 3D model that follows the VR laser or the desktop mouse each frame and
 * destroys itself once its InfoBubbleDisplayer no longer hovers the model it describes. Callers
 * are expected to call Initialize, SetModel3DInfo and SetInfo right after creating it. Start needs
 * the model info to be a Model3DInfo, and the first Update destroys the tooltip if no displayer
 * has been set. In manipulation mode it adds a FreeModeShortcut to user or formation items, which
 * OnDestroy removes again unless a hand is holding it. The abstract tooltip operations are left
 * empty.
 */
using Script.Tools.InfobulleNova;
using UnityEngine;
using VS.Util;

namespace Script.Interaction.UI
{
    [RequireComponent(typeof(LineRenderer))]
    public class Tooltip3DSurvol : ToolTipModel3D
    {
        private Vector3 m_lastPickedPoint;
        private Vector3 m_currentOriginPoint;
        private InfoBubbleDisplayer m_infoBubbleDisplayer;
        private FreeModeShortcut m_freeModeShortcut;

        /// <summary>
        /// Distance in world units from the laser origin at which the VR tooltip sits.
        /// </summary>
        private float m_distanceToLaser = 0.2f;

        public void Initialize(Vector3 pickedPoint, Vector3 originPoint)
        {
            SetCurrentOriginPoint(originPoint);
            SetLastPickedPoint(pickedPoint);
            SetPosition();
        }

        public void SetLastPickedPoint(Vector3 newLastPickedPoint)
        {
            m_lastPickedPoint = newLastPickedPoint;
        }

        public void SetCurrentOriginPoint(Vector3 newCurrentOriginPoint)
        {
            m_currentOriginPoint = newCurrentOriginPoint;
        }


        // Start is called before the first frame update
        void Start()
        {
            var movementsManager = Script.General.Managers.GlobalManager.Instance.MovementsManager;
            var model = m_modelInfo as Model3DInfo;
            if(model ==null)
            {
                Debug.LogError("[GroupOperation] (Tooltip3dSurvol) m_modelInfo is not Model3dInfo");
                return;
            }
            // The model is the first and only entry this method adds to the browsing list.
            m_browsingListOfDisplayableAllStackLevel.Add(model);

            if (Script.General.Managers.GlobalManager.Instance.UserManager.CurrentInteractionMode ==
                UserManager.InteractionMode.Manipulation)
            {
                if (m_modelInfo.ImportItem != null
                    &&
                    (m_modelInfo.ImportItem.ItemDataType ==
                     Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.User
                     || m_modelInfo.ImportItem.ItemDataType ==
                     Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.Formation))
                {
                    if (!m_freeModeShortcut)
                    {
                        // Items using gravity get the shortcut on their holder object, others on
                        // the model's own GameObject.
                        GameObject modelParent = m_modelInfo.ImportItem.UseGravity
                            ? m_modelInfo.ImportItem.Holder
                            : m_modelInfo.gameObject;
                        m_freeModeShortcut = modelParent.AddComponent<FreeModeShortcut>();
                    }
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            SetPosition();
            Destroy();
        }

        private void SetPosition()
        {
            // A zero origin is treated as not yet initialised and leaves the position unchanged.
            if (m_currentOriginPoint != default(Vector3))
            {
                if (VSPlayer.Instance.IsVRMode())
                {
                    // The Lerp factor turns a fixed distance into a fraction of the ray. With
                    // origin and picked point 2 units apart, t is 0.1 and the tooltip sits 0.2
                    // units from the origin, then is raised 0.1 units.
                    var transformedPosition = Vector3.Lerp(m_currentOriginPoint, m_lastPickedPoint,
                        m_distanceToLaser / Vector3.Distance(m_currentOriginPoint, m_lastPickedPoint));
                    transformedPosition.y += 0.1f;
    
                    gameObject.transform.position = transformedPosition;
                }
                else
                {
                    // On desktop the tooltip goes at the mouse, raised by a twenty-fifth of the
                    // screen width in pixels (about 77 on a 1920-pixel-wide screen), at the
                    // overlay canvas plane distance from the overlay camera.
                    gameObject.transform.position = VSPlayer.Instance.GetDesktopOverlayCamera()
                        .ScreenToWorldPoint(new Vector3(InputManager.Instance.MousePosition.x, InputManager.Instance.MousePosition.y + Screen.width / 25f,
                            VSPlayer.Instance.GetOverlayCameraDesktopCanvas().GetComponent<Canvas>().planeDistance));
                    transform.localRotation = Quaternion.identity;
                }

            }
        }

        private void Destroy()
        {
            // This also catches a displayer that was never set through SetInfo.
            if (m_infoBubbleDisplayer == null ||
                m_infoBubbleDisplayer.HoveredModel != m_modelInfo)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // The shortcut is kept while either hand holds its object, so a grab in progress is
            // not interrupted.
            if (m_freeModeShortcut && !VSPlayer.Instance.leftHand.ObjectIsAttached(m_freeModeShortcut.gameObject) && !VSPlayer.Instance.rightHand.ObjectIsAttached(m_freeModeShortcut.gameObject))
            {
                Destroy(m_freeModeShortcut);
                m_freeModeShortcut = null;
            }

            if (m_goTransparentBoundingBox != null)
            {
                GameObjectUtil.Destroy(m_goTransparentBoundingBox);
            }

            // Unregisters this tooltip from the displayer's follow dictionary for its linked
            // object.
            InfoBubbleDisplayer.RemoveObjectFromFollowDictionary(m_linkedObject, gameObject);
        }

        public void SetInfo(InfoBubbleDisplayer infoBubbleDisplayer)
        {
            m_infoBubbleDisplayer = infoBubbleDisplayer;
        }

        public override GameObject GetChapeau()
        {
            return null;
        }

        public override void InitializeButtons()
        {
        }

        public override void SetNewLocationAppState(Script.General.AppState.PossibleStates appState)
        {
        }

        public override void SaveCurrentState(Tooltip3D.SpecificOperation operation)
        {
        }

        public override void RefreshInformation()
        {
        }

        public override void OnClickInitialStateButton()
        {
        }

        public override void OnClickBuildStateButton()
        {
        }

        public override void InitialStateMode()
        {
        }

        public override void BuildStateMode()
        {
        }

        public override void DestroyMessage()
        {
        }

        public override void AnchorAndUnfold()
        {
        }

        public override void TeleportToItem()
        {
        }
    }
}
