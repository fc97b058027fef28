/*
 * Casts a laser from a settable origin along a settable direction and picks 3D models
 * asynchronously. Callers set origin and direction, then call Pick. Pick places the line start and
 * keeps at most one picking task in flight. A finished task's result is applied only on a later
 * Pick, and a new task is launched at the same moment, so the shown hit trails the current ray.
 * ExecutePicking moves the line end and hit sphere and records LastHit with any ModelItemInfo
 * found on the hit collider or its parent. The same LineRenderer is handed to the detection base
 * class.
 */
using Script.Detection;
using Script.Interaction.Tools;
using Script.Interaction.UI;
using Script.Util;
using System.Threading.Tasks;
using UnityEngine;


namespace Script.Tools.Laser
{
    /// <summary>
    /// Script de base pour les pointeurs lasers. Basique.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class BaseLaserPointer :  DetectionMeshLineRenderer
    {
        #region Fields
        /// <summary>
        /// Optional; shown and moved only when a pick hits.
        /// </summary>
        [SerializeField] protected GameObject m_hitSpherePointer = null;
        [SerializeField] protected float m_maxDistance = 50;
        protected LineRenderer m_lineRenderer = null;
        protected PickingMask m_pickMask = null;
        protected Vector3 m_direction = new Vector3();
        protected Vector3 m_origin = new Vector3();
        /// <summary>
        /// Null until the first Pick, and never cleared afterwards, so there is always one task
        /// pending or finished.
        /// </summary>
        protected Task<(Vector3 pickedPosition, Vector3 normal, Collider collider)> m_currentPickingTask;
        /// <summary>
        /// positiveInfinity for position and normal, with a null info, marks "no hit". It is both
        /// the initial value and the value set on a miss.
        /// </summary>
        public (Vector3 position, Vector3 normal, ModelItemInfo foundModelInfo) LastHit { get; protected set; } = (Vector3.positiveInfinity, Vector3.positiveInfinity, null);
        #endregion

        #region Unity Methods
        protected override void Start()
        {
            m_lineRenderer = GetComponent<LineRenderer>();
            // Picking is restricted to Model3D targets.
            m_pickMask = new PickingMask(new PickingMask.PickingMode[] { PickingMask.PickingMode.Model3D });
            m_lineRendererUsedForDetection = m_lineRenderer;
            base.Start();
        }

        protected override void OnEnable()
        {
            // Unity runs OnEnable before Start, so the renderer is fetched here too and the
            // detection base has it on first enable.
            if (!m_lineRenderer)
            {
                m_lineRenderer = GetComponent<LineRenderer>();
                m_lineRendererUsedForDetection = m_lineRenderer;
            }

            base.OnEnable();
        }
        #endregion

        #region Laser
        /// <summary>
        /// Definit le point de départ un rayon
        /// </summary>
        /// <param name="newOrigin">Origine du Rayon</param>
        public virtual void SetOrigin(Vector3 newOrigin)
        { m_origin = newOrigin; }

        /// <summary>
        /// Renvoi l'origine du rayon du laser
        /// </summary>
        /// <returns></returns>
        protected virtual Vector3 GetOrigin()
        { return m_origin; }

        /// <summary>
        /// Définit la direction d'un rayon
        /// </summary>
        public virtual void SetDirection(Vector3 newDirection)
        {
            m_direction = newDirection;
        }

        protected virtual Vector3 GetDirection()
        {
            return m_direction;
        }

        protected virtual void Update()
        {
        }

        public virtual void Pick()
        {
            Vector3 origin = GetOrigin();
            // Both line and sphere updates are skipped when the component is missing.
            if (m_lineRenderer)
            {
                m_lineRenderer.SetPosition(0, origin);
            }

            Vector3 direction = GetDirection();

            LaunchNewPickingIfNeeded(direction, origin);
        }

        protected void LaunchNewPickingIfNeeded(Vector3 direction, Vector3 transformPosition)
        {
            // On the first call a task is only launched, and no result is applied yet. Later calls
            // made while the task is pending do nothing.
            if (m_currentPickingTask == null)
            {
                m_currentPickingTask = Picking.GetPickedPoint(transformPosition, direction, m_pickMask, m_maxDistance);
            }
            else if (m_currentPickingTask.IsCompleted)
            {
                // The result comes from the ray of an earlier call, but the miss branch draws the
                // line with the current direction.
                ExecutePicking(direction, m_currentPickingTask.Result);
                m_currentPickingTask = Picking.GetPickedPoint(transformPosition, direction, m_pickMask, m_maxDistance);
            }
        }
        
        protected virtual void ExecutePicking(Vector3 direction, (Vector3 pickedPosition, Vector3 normal, Collider collider) pickingResult)
        {
            // An invalid picked position is treated as a miss. The line is drawn to origin plus
            // 5000 times the direction, the sphere is hidden and LastHit is reset.
            if (!pickingResult.pickedPosition.IsValid())
            {
                if (m_lineRenderer)
                {
                    m_lineRenderer.SetPosition(1, GetOrigin() + (direction * 5000));
                }

                if (m_hitSpherePointer)
                {
                    m_hitSpherePointer.SetActive(false);
                }

                LastHit = (Vector3.positiveInfinity, Vector3.positiveInfinity, null);
            }
            else
            {
                if (m_hitSpherePointer)
                {
                    m_hitSpherePointer.SetActive(true);
                    m_hitSpherePointer.transform.position = pickingResult.pickedPosition;
                }

                if (m_lineRenderer)
                {
                    m_lineRenderer.SetPosition(1, pickingResult.pickedPosition);
                }

                ModelItemInfo newItemInfo = null;
                if (pickingResult.collider)
                {
                    newItemInfo = pickingResult.collider.GetComponent<ModelItemInfo>();
                }

                // The fallback looks only at the immediate parent; a ModelItemInfo higher up is
                // not found, leaving the info null.
                if (newItemInfo == null && pickingResult.collider && pickingResult.collider.transform.parent)
                {
                    newItemInfo = pickingResult.collider.transform.parent.gameObject.GetComponent<ModelItemInfo>();
                }

                LastHit = (pickingResult.pickedPosition, pickingResult.normal, newItemInfo);
            }
        }

        public virtual void SetLineRendererStatus(bool isOn)
        {
            // Requires m_lineRenderer, which is set in Start or OnEnable.
            m_lineRenderer.enabled = isOn;
        }
        #endregion
    }
}
