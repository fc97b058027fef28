/*
 * Marks where a 3D model touches other models or the player: each touching collider gets a marker
 * sphere at its contact point, and the model shows a collision material while any contact is
 * tracked. Collision and trigger callbacks filter by layer and feed UpdateCollisionVisualisation,
 * which adds or refreshes an entry keyed by the other collider's transform. Exit callbacks remove
 * entries, and Update sweeps entries not refreshed for half a second. Attach and detach handlers
 * record the grab pose and time, so a model grabbed into too many non-player contacts is dropped
 * and put back. API models also report lasting contacts as messages.
 */
using System;
using System.Collections.Generic;
using Script.CONFIGURATION;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Util;
using UnityEngine;
using ViSuSerializing;
using Valve.VR.InteractionSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Script.Interaction.PhysicsScripts
{
    public class ModelCollisionVisualisation : MonoBehaviour
    {
        private Model3DInfo m_model3DInfo;
        [SerializeField]
        private GameObject m_collisionPrefab;
        [SerializeField]
        private GameObject m_cloneForCollisionPrefab;
        private GameObject m_cloneForCollisionInstance;
        private bool m_isApi;

        // Collisionless
        private Dictionary<Transform, (Transform transform, float lastTimeUpdate, bool isPlayer)> m_collisionDictionary = new ();
        public bool m_changeColor = true;
        public bool m_showSphere = true;
        private Collider m_initialCollision;
        private Color m_initialColor;
        private MeshFilter m_meshFilter;

        // Timers to recheck collisions
        private float m_periodOfCheck;
        private float m_currentDeltaTime;

        /// <summary>
        /// Half a second, used both as the age at which an unrefreshed contact is swept and as the
        /// window after grabbing in which too many contacts force a detach.
        /// </summary>
        private const float MAX_TIME_BETWEEN_UPDATE_BEFORE_DESTROY = 0.5f;

        // To handle HPJoints problem
        private Hand m_attachedHand;
        private bool m_isAttachedToHand;
        /// <summary>
        /// Tracked entries not on the Player layer: incremented when one is added, decremented on
        /// each removal, and compared against the configured limit.
        /// </summary>
        private int m_numberOfNonPlayerContacts;
        /// <summary>
        /// Realtime of the first attach; a second hand grabbing the model does not reset it.
        /// </summary>
        private float m_timeOfAttachment;
        private Vector3 m_positionOnAttached;
        private Quaternion m_rotationOnAttached;
        
        /// <summary>
        /// Layer captured in Start and restored on detach and on destroy.
        /// </summary>
        private int m_previousLayer;


        // Start is called before the first frame update
        private void Start()
        {
            m_model3DInfo = GetComponent<Model3DInfo>();
            GlobalResources resource = GlobalManager.Instance.GetResources();
            m_collisionPrefab = resource.SphereCollisionPrefab;

            m_cloneForCollisionPrefab = resource.CloneForCollisionPrefab;
            useGUILayout = false;
            m_meshFilter = m_model3DInfo.MeshFilter;
            // The first sweep period is drawn here; Update redraws it after every sweep.
            m_periodOfCheck = Random.Range(0.9f, 1.1f);

            // Paired with the unlock in OnDestroy, so the lock lasts for the component's lifetime.
            m_model3DInfo.LockAsMeshColliderForCollision();
            m_previousLayer = gameObject.layer;
        }


        // Update is called once per frame
        private void Update()
        {
            // While no contact is tracked, no time accumulates and nothing is swept.
            if (m_collisionDictionary.Count <= 0)
            {
                return;
            }

            m_currentDeltaTime += Time.deltaTime;
            if (m_currentDeltaTime > m_periodOfCheck)
            {
                CheckForDictionaryOfCollisions();
                // Subtracting the period instead of zeroing carries the overshoot into the next
                // interval. Example: 1.05 accumulated against a 1.0 period leaves 0.05.
                m_currentDeltaTime -= m_periodOfCheck;
                m_periodOfCheck = Random.Range(0.9f, 1.1f); //Randomize to avoid all objects checking at the same time
            }
        }

        /// <summary>
        /// Called by message name from the interaction system's Hand when the model is grabbed. The
        /// pose is overwritten on every call, but the time is kept from the first attach, so
        /// passing the model between hands does not reopen the detach window.
        /// </summary>
        private void OnAttachedToHand(Hand hand)
        {
            //Get gameobject Transform when is attached, should not change position.
            Transform gameObjectTransform = transform;
            m_positionOnAttached = gameObjectTransform.position;
            m_rotationOnAttached = gameObjectTransform.rotation;

            if (!m_isAttachedToHand)
            {
                m_timeOfAttachment = Time.realtimeSinceStartup;
            }
            m_isAttachedToHand = true;
            m_attachedHand = hand;
        }

        private void OnDetachedFromHand(Hand hand)
        {
            // When the other hand still holds the model, ownership moves to it and the model stays
            // attached; a hand with no other hand (the desktop one) lets it go.
            if (!hand.otherHand || !hand.otherHand.ObjectIsAttached(gameObject))
            {
                m_attachedHand = null;
                m_isAttachedToHand = false;
                gameObject.layer = m_previousLayer;
                return;
            }
            m_attachedHand = hand.otherHand;
        }

        public void SetIsApi(bool isApi)
        {
            m_isApi = isApi;
        }

        public bool GetIsApi()
        {
            return m_isApi;
        }

        /// <summary>
        /// Player colliders count only while the model is not held, so the holding player's own
        /// colliders do not register as hits; the four model and room layers always count, and
        /// every other layer is ignored.
        /// </summary>
        private bool CheckForLayer(GameObject go)
        {
            int layer = go.layer;
            if (layer == LayerMask.NameToLayer("Player"))
            {
                return !m_isAttachedToHand;
            }

            return layer == LayerMask.NameToLayer("3D_Models_World") ||
                   layer == LayerMask.NameToLayer("3D_Models_Keyplan") ||
                   layer == LayerMask.NameToLayer("WhiteRoom") ||
                   layer == LayerMask.NameToLayer("3D_Models_Api");
        }

        private void OnCollisionEnter(Collision other)
        {
            if (!CheckForLayer(other.collider.gameObject)) return;

            // Only the first contact point of the collision places the marker.
            Vector3 contactPoint = other.GetContact(0).point;
            UpdateCollisionVisualisation(other.collider, contactPoint);
        }

        private void OnCollisionStay(Collision other)
        {
            if (!CheckForLayer(other.collider.gameObject)) return;

            Vector3 contactPoint = other.GetContact(0).point;

            // Only Stay sends API messages, so a lasting contact is reported on every physics step
            // rather than once on Enter.
            CheckIfSendMessageApi(other.gameObject, contactPoint);
            UpdateCollisionVisualisation(other.collider, contactPoint);
        }

        private void CheckIfSendMessageApi(GameObject other, Vector3 collisionPoint)
        {

            // Sends only for API models that have a Model3DInfo, and only while the API manager's
            // collision flag is on.
            if (!m_isApi || !m_model3DInfo || !GlobalManager.Instance.APIManager.SendCollisionMsg)
            {
                return;
            }
            
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                // A Player contact is reported with target id -1. In both branches nothing is sent
                // while this model's own id is -1, and a non-player object without a Model3DInfo
                // is not reported.
                long targetId = -1;
                long modelID = m_model3DInfo.LowerId;
                if (modelID != -1)
                {
                    GlobalManager.Instance.APIManager.SocketQueueAndSendMessage(
                        new CollisionMessage(modelID, targetId, collisionPoint.ToSystem()));
                }
                return;
            }

            Model3DInfo model3DInfoTarget = other.gameObject.GetComponent<Model3DInfo>();
            if (model3DInfoTarget != null)
            {
                long targetID = model3DInfoTarget.LowerId;
                long modelId = m_model3DInfo.LowerId;
                if (modelId != -1)
                {
                    GlobalManager.Instance.APIManager.SocketQueueAndSendMessage(
                        new CollisionMessage(modelId, targetID, collisionPoint.ToSystem()));
                }
            }
        }

        private void OnCollisionExit(Collision other)
        {
            if (!CheckForLayer(other.collider.gameObject)) return;
            
            CleanCollisionVisualisation(other.collider.transform);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!CheckForLayer(other.gameObject))
            {
                return;
            }

            // The model's own position is the fallback point; ClosestPoint is used only for
            // primitive and convex mesh colliders, since Unity does not support it on concave mesh
            // colliders.
            Vector3 contactPoint = transform.position;
            if (other is MeshCollider { convex: true } or not MeshCollider)
            {
                contactPoint = other.ClosestPoint(transform.position);
            }
            UpdateCollisionVisualisation(other, contactPoint);
        }

        private void OnTriggerStay(Collider other)
        {
            if (!CheckForLayer(other.gameObject))
            {
                return;
            }

            Vector3 contactPoint = transform.position;
            if (other is MeshCollider { convex: true } or not MeshCollider)
            {
                contactPoint = other.ClosestPoint(transform.position);
            }

            CheckIfSendMessageApi(other.gameObject, contactPoint);
            UpdateCollisionVisualisation(other, contactPoint);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!CheckForLayer(other.gameObject)) return;
            
            CleanCollisionVisualisation(other.transform);
        }

        private void UpdateCollisionVisualisation(Collider otherCollider, Vector3 collisionPoint)
        {
            // The collision look is applied while the dictionary is still empty, that is, when the
            // first contact arrives.
            if (m_changeColor && m_collisionDictionary.Count == 0)
            {
                ChangeColorForCollision();
            }

            // Entries hold the marker (null when markers are off), the realtime of the last
            // refresh and a Player-layer flag. The tuple is a copy, so it must be written back
            // into the dictionary after editing.
            if (m_collisionDictionary.TryGetValue(otherCollider.transform, out (Transform transform, float lastTimeUpdate, bool isPlayer) pair))
            {
                // The refresh time is updated with markers off too, so a lasting contact is not swept.
                if (m_showSphere)
                {
                    pair.transform.position = collisionPoint;
                }
                pair.lastTimeUpdate = Time.realtimeSinceStartup;
                m_collisionDictionary[otherCollider.transform] = pair;
            }
            else
            {
                Transform sphereInstance = null;
                if (m_showSphere)
                {
                    sphereInstance = Instantiate(m_collisionPrefab).transform;
                    sphereInstance.position = collisionPoint;
                }

                bool isPlayer = otherCollider.gameObject.layer == LayerMask.NameToLayer("Player");
                // Only non-player contacts count toward the detach limit.
                if (!isPlayer)
                {
                    m_numberOfNonPlayerContacts++;
                }
                
                m_collisionDictionary.Add(otherCollider.transform, (sphereInstance, Time.realtimeSinceStartup, isPlayer));
            }

            // Example with a limit of 3: grabbing the model into four non-player colliders within
            // 0.5 seconds of the first attach detaches it. After that window, any number of
            // contacts is allowed.
            if (m_isAttachedToHand && Time.realtimeSinceStartup - m_timeOfAttachment < MAX_TIME_BETWEEN_UPDATE_BEFORE_DESTROY 
                                   && m_numberOfNonPlayerContacts > ConfigurationMenu.MAX_NUMBER_COLLISIONS_BEFORE_DETACHED)
            {
                ForceDetachObject();
            }
        }

        private void ForceDetachObject()
        {
            // Passing true to DetachObject restores the original parent; the pose recorded at the
            // last attach is then written back.
            m_attachedHand.DetachObject(gameObject, true);
            Transform gameObjectTransform = transform;
            gameObjectTransform.position = m_positionOnAttached;
            gameObjectTransform.rotation = m_rotationOnAttached;
        }

        /// <summary>
        /// Called from the exit callbacks: removes the entry if present, destroying its marker when
        /// markers are shown, and restores the original look once no contact remains, even when the
        /// exiting collider was not tracked.
        /// </summary>
        private void CleanCollisionVisualisation(Transform otherColliderTr)
        {
            if (m_collisionDictionary.TryGetValue(otherColliderTr, out (Transform transform, float lastTimeUpdate, bool isPlayer) pair))
            {
                if (m_showSphere)
                {
                    Destroy(pair.transform.gameObject);
                }
                m_collisionDictionary.Remove(otherColliderTr);
                if (!pair.isPlayer)
                {
                    m_numberOfNonPlayerContacts--;
                }
            }

            if (m_changeColor && m_collisionDictionary.Count == 0)
            {
                ResetOriginalColor();
            }
        }

        /// <summary>
        /// Run from OnDestroy: destroys every remaining marker, zeroes the contact count and
        /// restores the look, without removing dictionary entries.
        /// </summary>
        private void CleanCollisionVisualisation()
        {
            m_numberOfNonPlayerContacts = 0;
            if (m_collisionDictionary.Count <= 0)
            {
                return;
            }

            foreach (KeyValuePair<Transform, (Transform transform, float lastTime, bool isPlayer)> pair in m_collisionDictionary)
            {
                // The null check covers entries added while markers were off.
                if (pair.Value.transform)
                {
                    Destroy(pair.Value.transform.gameObject);
                }
            }

            ResetOriginalColor();
        }

        private void ChangeColorForCollision()
        {
            // Returns when a clone already exists, so repeated first contacts do not stack clones,
            // and when no clone prefab is set.
            if (m_cloneForCollisionInstance || !m_cloneForCollisionPrefab)
            {
                return;
            }

            Transform tr = transform;
            // Parented with worldPositionStays false, the clone keeps the prefab's local pose
            // under the model. Reading MeshFilter.mesh gives it the model's instanced mesh.
            m_cloneForCollisionInstance = Instantiate(m_cloneForCollisionPrefab, tr, false);
            m_cloneForCollisionInstance.GetComponent<MeshFilter>().mesh = m_meshFilter.mesh;

            m_model3DInfo.ChangeMaterialToCollisionMaterial();
        }

        private void ResetOriginalColor()
        {
            // Without a clone the collision material was never applied, so the material is left
            // alone.
            if (!m_cloneForCollisionInstance)
            {
                return;
            }

            Destroy(m_cloneForCollisionInstance);

            m_model3DInfo.SetPropertyBlockActive(true);
            m_model3DInfo.TryChangeMaterialToOriginal();
        }

        private void CheckForDictionaryOfCollisions()
        {
            // Keys are collected first and removed in a second loop, because a Dictionary cannot
            // be modified while it is being enumerated.
            List<Transform> keysToDelete = new List<Transform>();
            float seconds = Time.realtimeSinceStartup;
            foreach (KeyValuePair<Transform, (Transform transform, float lastTime, bool isPlayer)> pair in m_collisionDictionary)
            {
                // Example: with sweeps about one second apart, a contact last refreshed 0.6
                // seconds ago is removed, while one refreshed 0.4 seconds ago stays until the next
                // sweep.
                if (seconds - pair.Value.lastTime > MAX_TIME_BETWEEN_UPDATE_BEFORE_DESTROY)
                {
                    keysToDelete.Add(pair.Key);
                }
            }

            foreach (Transform key in keysToDelete)
            {
                (Transform transform, float lastTime, bool isPlayer) pair = m_collisionDictionary[key];
                if (m_showSphere)
                {
                    Destroy(pair.transform.gameObject);
                }

                if (!pair.isPlayer)
                {
                    m_numberOfNonPlayerContacts--;
                }
                
                m_collisionDictionary.Remove(key);
            }

            if (m_changeColor && m_collisionDictionary.Count == 0)
            {
                ResetOriginalColor();
            }
        }

        private void OnDestroy()
        {
            if (m_model3DInfo)
            {
                m_model3DInfo.UnlockAsMeshColliderForCollision();
            }

            // Markers are destroyed and the look restored before the layer from Start is put back.
            CleanCollisionVisualisation();
            gameObject.layer = m_previousLayer;
        }
    }
}
