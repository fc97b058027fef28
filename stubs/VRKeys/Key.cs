// Stand-in for VRKeys.Key (the VRKeys VR keyboard asset): a key of the keyboard it sits under. A hand
// collider entering it calls HandleTriggerEnter (no physics runs here: the caller drives it); ActivateFor shows the active
// material for a while.
using System.Collections;
using TMPro;
using UnityEngine;

namespace VRKeys
{
    public abstract class Key : MonoBehaviour
    {
        public Keyboard keyboard;
        public TextMeshPro label;
        public MeshRenderer meshRenderer;
        public Material activeMat;
        public Material inactiveMat;

        protected bool isActive;

        protected virtual void Awake()
        {
            if (keyboard == null) keyboard = GetComponentInParent<Keyboard>();
            if (meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();
        }

        public abstract void HandleTriggerEnter(Collider other);

        /// <summary>Shows the active material for the given seconds, then the inactive one again.</summary>
        public void ActivateFor(float seconds)
        {
            isActive = true;
            if (meshRenderer != null) meshRenderer.material = activeMat;
            StartCoroutine(Deactivate(seconds));
        }

        private IEnumerator Deactivate(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            isActive = false;
            if (meshRenderer != null) meshRenderer.material = inactiveMat;
        }

        public virtual void Enable()
        {
            isActive = false;
            if (meshRenderer != null) meshRenderer.material = inactiveMat;
        }

        /// <summary>Relabels the key for a layout; plain letter keys keep theirs.</summary>
        public virtual void UpdateLayout(Layout translation) { }
    }
}
