/*
 * Builds one flat sprite per project floor as keyplans, places each in the world from the floor's
 * two calibration point pairs, and keeps one of them visible at a time. InitializePlan must run
 * first: it reads the floors from the loaded project, creates the plan objects inactive, and
 * derives scale, rotation and pivot with TransformPlan and CloneSpriteWithPivot. Update then shows
 * plan 0 whenever none is displayed. SwitchAndDisplayPlan is the single place that toggles plans
 * and raises EventChangePlan. ChangePlanFully also updates the room and tour managers and, in
 * white-room mode, sends the floor name to other Photon clients, whose ChangedPlanRPC applies the
 * same change without sending it again.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Script.General;
using Script.General.Managers;
using Script.Pov;
using Script.Pov.IO;
using Script.Util;
using Sirenix.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

namespace Script.IHM.Plan
{
    public class AnchorPlan : MonoBehaviour
    {
        /// <summary>
        /// Size argument passed to VSImageReader.ReadImageToTexture2D for every floor image.
        /// </summary>
        private const int TEXTURE_SIZE = 4096;

        /// <summary>
        /// Index of the shown plan, valid in both m_listOfPlancher and m_plans; it stays -1 until
        /// SwitchAndDisplayPlan first succeeds.
        /// </summary>
        public int FloorIndex { get; private set; } = -1;

        /// <summary>
        /// Floors of the loaded project, null when no project is loaded; m_plans is filled in the
        /// same order, so one index addresses both.
        /// </summary>
        private List<ProjectFloor> m_listOfPlancher;

        private GameObject[] m_plans;

        /// <summary>
        /// Reading this before InitializePlan, or when no project was loaded, dereferences a null
        /// floor list.
        /// </summary>
        public int NumberOfPlans
        {
            get { return m_listOfPlancher.Count; }
        }

        public GameObject DisplayedPlan
        {
            // Null while FloorIndex is -1 or out of range, which is how Update detects that no
            // plan is shown yet.
            get { return CheckBoundaries(m_plans, FloorIndex) ? m_plans[FloorIndex] : null; }
        }

        public ProjectFloor CurrentFloor
        {
            get
            {
                // Before any plan is shown, falls back to the middle floor: with 5 floors
                // FloorToInt(2.5) gives index 2; with 0 floors index 0 fails the bounds check and
                // null is returned.
                if (FloorIndex < 0 && m_listOfPlancher != null)
                {
                    var index = Mathf.FloorToInt(m_listOfPlancher.Count * 0.5f);
                    return !CheckBoundaries(m_listOfPlancher, index) ? null : m_listOfPlancher[index];
                }

                return CheckBoundaries(m_listOfPlancher, FloorIndex) ? m_listOfPlancher[FloorIndex] : null;
            }
        }

        [SerializeField] private PhotonView m_photonView;

        /// <summary>
        /// Raised by SwitchAndDisplayPlan with the newly shown plan object, after it has been
        /// activated.
        /// </summary>
        public UnityAction<GameObject> EventChangePlan;

        private List<IVSPlanEvent> m_planListeners = new List<IVSPlanEvent>();

        void Awake()
        {

        }

        /// <summary>
        /// Does nothing until InitializePlan has created m_plans; after that, any frame with no
        /// displayed plan switches to plan 0.
        /// </summary>
        void Update()
        {
            //Make sure there is always a plan
            if (DisplayedPlan)
            {
                return;
            }

            if (m_plans == null)
            {
                return;
            }

            if (m_plans.Length != 0)
            {
                SwitchAndDisplayPlan(0);
            }
        }

        public void InitializePlan()
        {
            ProjectRoot loadedProject = null;
            
            if (GlobalManager.Instance)
            {
                loadedProject = GlobalManager.Instance.GetLoadedProject();
            }

            Debug.Log("project is " + loadedProject);

            m_listOfPlancher = loadedProject?.GetAllPlanchers();
            // One slot per floor, or zero slots when there is no project, so Update stays idle in
            // that case.
            m_plans = new GameObject[m_listOfPlancher?.Count ?? 0];

            m_photonView = GetComponent<PhotonView>();

            if (m_listOfPlancher == null)
            {
                Debug.Log("No plans");
                return;
            }

            SpriteRenderer spriteRenderer = null;
            int i = 0;
            //All those plans are currently at the same place
            foreach (var plancher in m_listOfPlancher)
            {
                // Each plan object takes its floor's name; GetPlan looks plans up by this name,
                // and the network message identifies floors by it.
                var plane = new GameObject(plancher.Name);

                m_plans[i] = plane;
                ++i;

                plane.transform.SetParent(gameObject.transform);

                //Display only 1st floor, via System
                plane.SetActive(false);

                //spriteRenderer
                spriteRenderer = plane.AddComponent<SpriteRenderer>();
                spriteRenderer.spriteSortPoint = SpriteSortPoint.Center;

                var texture2D = VSImageReader.ReadImageToTexture2D(plancher.Image.FullName, TEXTURE_SIZE,
                    UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB);

                var width = texture2D.width;
                var height = texture2D.height;

                var sizePlan = new Vector2Int(width, height);

                // Pixels per unit is 1, so before scaling one texture pixel is one world unit;
                // this corner-pivot sprite is the one stored in PlanMetadata.
                var map = Sprite.Create(texture2D, new Rect(0, 0, width, height), Vector2.one, 1f);
                (Vector4 pair1, Vector4 pair2) = plancher.Calage;
                float x1 = pair1.x;
                float y1 = pair1.y;
                float x1p = pair1.z;
                float y1p = pair1.w;

                // The first pair's world point becomes the plan position on the X/Z plane, at Y
                // -10 relative to GlobalManager.ProjectOrigin.
                var position = new Vector3(x1, -10f, y1) + GlobalManager.ProjectOrigin;

                // Applies scale and rotation; the position that RotateAround changes is
                // overwritten further down, so only the orientation is kept.
                Vector4 scaleAndRotation = TransformPlan(plane, sizePlan, pair1, pair2);
                var planMetadata = plane.AddComponent<PlanMetadata>();
                planMetadata.Init(plancher, scaleAndRotation, map);

                // The renderer gets a copy pivoted on the first calibration pixel, so that pixel
                // lands exactly on the position set below and scaling and rotation happen around
                // it.
                map = CloneSpriteWithPivot(map, x1p, y1p);

                planMetadata.m_spriteRenderer = spriteRenderer;
                spriteRenderer.sprite = map;

                plane.transform.position = position;

                plane.gameObject.layer = LayerMask.NameToLayer("Keyplan");
            }
        }

        /// <summary>
        /// Ignores a listener already registered; RemovePlanListener likewise does nothing for a
        /// listener that is not registered.
        /// </summary>
        public void AddPlanListener(IVSPlanEvent listener)
        {
            if (!m_planListeners.Contains(listener))
            {
                m_planListeners.Add(listener);
            }
        }

        public void RemovePlanListener(IVSPlanEvent listener)
        {
            if (m_planListeners.Contains(listener))
            {
                m_planListeners.Remove(listener);
            }
        }

        /// <summary>
        /// Clone a sprite but with new pivot coefs.
        /// </summary>
        /// <param name="sprite">Original sprite to clone.</param>
        /// <param name="x1p">X pivot coef.</param>
        /// <param name="y1p">Y pivot coef</param>
        /// <returns>The clone sprite with the pivot.</returns>
        private static Sprite CloneSpriteWithPivot(Sprite sprite, float x1p, float y1p)
        {
            // The y coefficient is flipped with 1 - y1p because Unity sprite pivots start at the
            // bottom-left while the calibration coefficient counts from the top edge, as
            // TransformPlan's height - y1p also assumes; y1p 0.9 gives pivot y 0.1.
            return Sprite.Create(sprite.texture, sprite.rect,
                new Vector2(
                    x1p,
                    1 - y1p), 1f);
        }
        
        /// <param name="plan">Keyplan</param>
        /// <param name="originalSize">Size of the texture</param>
        /// <param name="pair1">Coordinate that describe the checkerboard in the texture. </param>
        /// <param name="pair2">Coordinate that describe the checkerboard in the BIM environment. </param>
        private Vector4 TransformPlan(GameObject plan, Vector2 originalSize, Vector4 pair1, Vector4 pair2)
        {
            //Gettin xyzw from method
            Vector4 scaleAndRotation = TransformPlan(originalSize, pair1, pair2);

            // Only scale and angle are applied here; the x and y offsets are returned so the
            // caller can pass them to PlanMetadata.Init.
            float scale = scaleAndRotation.z;
            float angle = scaleAndRotation.w;

            //Applying
            plan.transform.localScale = new Vector3(scale, scale, scale);

            //Get to normal orientation/rotation
            plan.transform.rotation = Quaternion.identity;

            //Applying rotation from pair
            plan.transform.RotateAround(Vector3.zero, Vector3.right, 90);
            // After the 90° turn about X has laid the sprite from the XY plane onto the horizontal
            // XZ plane, this yaw by the calibration angle in degrees aligns it with world axes.
            plan.transform.RotateAround(Vector3.zero, Vector3.up, angle);

            return scaleAndRotation;
        }

        /// <returns>xyzw => offsetX, offsetY, scale, angle</returns>
        public static Vector4 TransformPlan(Vector2 originalSize, Vector4 pair1, Vector4 pair2)
        {
            //Default, no scaling
            float scale = 1f;

            //Get values
            float width = originalSize.x;
            float height = originalSize.y;

            float x1 = pair1.x;
            float y1 = pair1.y;
            
            // A pair's z and w are fractions of the texture size and are converted to pixels here;
            // x and y are already world coordinates.
            float x1p = pair1.z * width;
            float y1p = pair1.w * height;
            
            float x2 = pair2.x;
            float y2 = pair2.y;
            
            float x2p = pair2.z * width;
            float y2p = pair2.w * height;


            //Math part
            float distXp = x2p - x1p;
            // Texture y grows downward, so the pixel delta is negated to point the same way as
            // world y.
            float distYp = -(y2p - y1p); //!\ Negative here
            float distX = x2 - x1;
            float distY = y2 - y1;

            Vector2 v1 = new Vector2(distX, distY);
            Vector2 v2 = new Vector2(distXp, distYp);

            //Scale
            float distV1 = Mathf.Sqrt(distX * distX + distY * distY);
            float distV2 = Mathf.Sqrt(distXp * distXp + distYp * distYp);
            // World distance per pixel distance. Example: pair1 (0, 0, 0.1, 0.9) and pair2 (10, 0,
            // 0.6, 0.9) on a 100×100 texture give pixel points (10, 90) and (60, 90), so distV2 =
            // 50, distV1 = 10 and scale = 0.2.
            scale = distV1 / distV2;

            //Angle between the two vectors
            float th1 = Mathf.Atan2(v1.y, v1.x);
            float th2 = Mathf.Atan2(v2.y, v2.x);
            // Dividing by Deg2Rad converts the radian difference to degrees; in the example both
            // vectors point along +x, so the angle is 0.
            float angle = (th2 - th1) / Mathf.Deg2Rad;

            // Offsets are the world position of the texture's bottom-left corner, ignoring
            // rotation: in the example x = 0 - 10 × 0.2 = -2 and y = 0 - (100 - 90) × 0.2 = -2.
            return new Vector4
            {
                x = x1 - (x1p * scale), y = y1 - ((height - y1p) * scale), z = scale, w = angle
            };
        }

        /// <summary>
        /// True only for a non-null list with 0 ≤ index &lt; Count; taking IList lets it check both
        /// the floor list and the plan array.
        /// </summary>
        private bool CheckBoundaries(IList array, int index)
        {
            //Check null
            if (array == null)
            {
                return false;
            }

            //Check sizes
            return array.Count > index && index > -1;
        }

        /// <summary>
        /// Returns the previous and next floor names, wrapping at both ends: with 3 floors and
        /// FloorIndex 0 it gives floors 2 and 1; with a single floor both entries name that floor.
        /// </summary>
        public List<string> GetAdjacentFloorNames()
        {
            var projectFloorsNames = new List<string>();

            var floorsCount = m_listOfPlancher.Count;
            
            //Get the body to the begining of the list
            var index = FloorIndex == 0 ? floorsCount - 1 : FloorIndex - 1;
            projectFloorsNames.Add(m_listOfPlancher[index].Name);
            //Get the head to the end of the list
            index = FloorIndex == floorsCount - 1 ? 0 : FloorIndex + 1;
            projectFloorsNames.Add(m_listOfPlancher[index].Name);

            return projectFloorsNames;

        }
        /// <summary>
        /// The only method that changes FloorIndex. An out-of-range index logs an error, while a
        /// missing plan object or the index already shown returns silently without raising
        /// EventChangePlan.
        /// </summary>
        private void SwitchAndDisplayPlan(int index)
        {
            //Bad case
            if (index < 0 || index >= m_plans.Length)
            {
                Debug.LogError(string.Format("Index sent is wrong: {0}", index));
                return;
            }

            //If no plan for the new index or if new index is new
            if (!m_plans[index] || index == FloorIndex)
            {
                return;
            }

            //Switch a plan by another
            if (DisplayedPlan)
            {
                // The old plan is hidden before FloorIndex moves, because DisplayedPlan reads
                // FloorIndex.
                DisplayedPlan.SetActive(false);
            }

            FloorIndex = index;

            if (DisplayedPlan)
            {
                DisplayedPlan.SetActive(true);
            }
            
            EventChangePlan?.Invoke(DisplayedPlan);
        }

        public void ChangePlanOnly(int index)
        {
            SwitchAndDisplayPlan(index);
        }

        /// <summary>
        /// A floor not in the list yields IndexOf -1, which SwitchAndDisplayPlan rejects with an
        /// error log.
        /// </summary>
        public void ChangePlanOnly(ProjectFloor floor)
        {
            var index = m_listOfPlancher.IndexOf(floor);
            SwitchAndDisplayPlan(index);
        }

        /// <summary>
        /// Shared by local and received changes: it switches the visible plan, asks RoomManager to
        /// show the floor's models on the keyplan, and tells TourManager the plan changed. It sends
        /// nothing over the network.
        /// </summary>
        private void ChangePlanFullyInternally(ProjectFloor floor, bool replaceCurrentFloor)
        {
            if (!floor)
            {
                DebugUtil.Log(LogType.Error, $"[AnchorPlan] Floor is null. Can't change current floor.");
                return;
            }

            ChangePlanOnly(floor);

            var globalManager = GlobalManager.Instance;

            //Display 3D models of the new plan, on the keyplan
            var roomManager = globalManager.RoomManager;
            var tourManager = globalManager.TourManager;

            if (floor)
            {
                roomManager.ShowModelsOnKeyPlanForFloor(floor, replaceCurrentFloor);
            }

            tourManager.PlanChanged(floor);
        }

        /// <summary>
        /// Validates the index against the floor list before delegating; on error it only logs, and
        /// nothing changes.
        /// </summary>
        public void ChangePlanFully(int index, bool replaceCurrentFloor)
        {
            if (m_listOfPlancher.IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error, $"[AnchorPlan] List of project's floors is null or empty");
                return;
            }

            if (index < 0 || index >= m_listOfPlancher.Count)
            {
                DebugUtil.Log(LogType.Error, $"[AnchorPlan] Index out of bounds. Couldn't find a ProjectFloor with index {index}");
                return;
            }

            var floor = m_listOfPlancher[index];
            ChangePlanFully(floor, replaceCurrentFloor);

        }

        /// <summary>
        /// The change is applied locally first, so SendChangedPlanRpc reads the new FloorIndex when
        /// it picks the floor name to send.
        /// </summary>
        public void ChangePlanFully(ProjectFloor floor, bool replaceCurrentFloor)
        {
            ChangePlanFullyInternally(floor, replaceCurrentFloor);
            SendChangedPlanRpc();
        }

        /// <summary>
        /// Returns null while no plan is displayed, even if a plan with that name exists; otherwise
        /// returns the first plan whose object name matches.
        /// </summary>
        public GameObject GetPlan(string planName)
        {
            if (!DisplayedPlan)
            {
                return null;
            }

            for (int i = 0; i < m_plans.Length; ++i)
            {
                if (m_plans[i].name == planName)
                {
                    return m_plans[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Sends only when a PhotonView is set, the client is in a room and the app mode allows it;
        /// every other client receives the message.
        /// </summary>
        private void SendChangedPlanRpc()
        {
            if (!m_photonView)
            {
                return;
            }

            if (!PhotonNetwork.InRoom)
            {
                return;
            }

            if (!AllowUserToSendChangedPlanEvent())
            {
                return;
            }

            // Floors are identified by name, so a receiver must have a floor with the same name in
            // its own list.
            m_photonView.RPC("ChangedPlanRPC", RpcTarget.Others, m_listOfPlancher[FloorIndex].Name);
        }

        /// <summary>
        /// Calls ChangePlanFullyInternally rather than ChangePlanFully so a received change is not
        /// broadcast again; a name with no matching floor is logged and ignored, and among
        /// duplicate names the first wins.
        /// </summary>
        [PunRPC]
        private void ChangedPlanRPC(string planName)
        {
            if (!AllowUserToProcessChangedPlanEvent())
            {
                return;
            }

            var floor = m_listOfPlancher.Find(projectFloor => projectFloor.Name == planName);
            if (!floor)
            {
                DebugUtil.Log(LogType.Error, $"[AnchorPlan][Multi] On receiving changed plan message : couldn't find a project floor untitled " + planName + ";");
                return;
            }

            ChangePlanFullyInternally(floor, false);
        }

        /// <summary>
        /// Only WHITE_ROOM permits it; every other mode, listed or not, leaves the result false.
        /// </summary>
        private bool AllowUserToSendChangedPlanEvent()
        {
            var allowChangePlan = false;

            switch (AppState.GetApplicationMode())
            {
                case AppState.PossibleStates.WHITE_ROOM:
                    {
                        allowChangePlan = true;
                        break;
                    }

                case AppState.PossibleStates.IDLING:
                case AppState.PossibleStates.POINT_CLOUD_MODE:
                case AppState.PossibleStates.PANORAMIC_VIEW_MODE:
                default:
                    break;
            }

            return allowChangePlan;
        }

        /// <summary>
        /// Receiving is gated by the same mode rule as sending.
        /// </summary>
        private bool AllowUserToProcessChangedPlanEvent()
        {
            return AllowUserToSendChangedPlanEvent();
        }
    }
}
