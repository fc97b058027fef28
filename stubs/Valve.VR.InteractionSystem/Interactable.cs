// Stand-in for Valve.VR.InteractionSystem.Interactable (SteamVR's Interaction System, for a VR device that is
// not here), with the ForceHighlightOn/Off members of the patched copy the code calls. An object a Hand can
// hover and hold: it keeps which hands hover it and which hand holds it, and while hovered (or forced) shows
// a highlight: copies of its meshes with the highlight material under a "Highlighter" object.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Interactable : MonoBehaviour
    {
        public bool attachEaseIn;
        [HideInInspector] public bool snapAttachEaseInCompleted;
        public SteamVR_Skeleton_Poser skeletonPoser;
        public Transform handFollowTransform;
        public bool highlightOnHover = true;
        /// <summary>Among interactables in reach, a hand hovers the one of highest priority, then the closest.</summary>
        public int hoverPriority;
        public GameObject[] hideHighlight;
        public bool useHandObjectAttachmentPoint = true;
        public bool hideHandOnAttach = true;
        public bool hideSkeletonOnAttach;
        public bool hideControllerOnAttach;
        public int handAnimationOnPickup;
        public SkeletalMotionRangeChange setRangeOfMotionOnPickup = SkeletalMotionRangeChange.None;

        [System.NonSerialized] public Hand attachedToHand;
        [System.NonSerialized] public List<Hand> hoveringHands = new List<Hand>();

        public bool isHovering { get; protected set; }

        protected Material highlightMat;
        protected GameObject highlightHolder;
        protected MeshRenderer[] existingRenderers;
        protected MeshRenderer[] highlightRenderers;
        protected SkinnedMeshRenderer[] existingSkinnedRenderers;
        protected SkinnedMeshRenderer[] highlightSkinnedRenderers;

        protected virtual void Start()
        {
            if (highlightMat == null) highlightMat = Resources.Load("SteamVR_HoverHighlight", typeof(Material)) as Material;
            if (skeletonPoser == null) skeletonPoser = GetComponent<SteamVR_Skeleton_Poser>();
        }

        protected virtual void Update()
        {
            if (!highlightOnHover) return;
            UpdateHighlightRenderers();
            if (!isHovering && highlightHolder != null) Destroy(highlightHolder);
        }

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            bool wasHovering = isHovering;
            isHovering = true;
            if (!hoveringHands.Contains(hand)) hoveringHands.Add(hand);
            if (highlightOnHover && !wasHovering)
            {
                CreateHighlightRenderers(highlightMat);
                UpdateHighlightRenderers();
            }
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            hoveringHands.Remove(hand);
            if (hoveringHands.Count > 0) return;
            isHovering = false;
            if (highlightOnHover && highlightHolder != null) Destroy(highlightHolder);
        }

        protected virtual void OnAttachedToHand(Hand hand)
        {
            // Only stores the hand. The SteamVR class also raises its onAttachedToHand event here
            // and blends the hand skeleton to skeletonPoser; this stub does neither.
            attachedToHand = hand;
        }

        protected virtual void OnDetachedFromHand(Hand hand)
        {
            // Only clears the hand. The SteamVR class also raises onDetachedFromHand here and
            // blends the hand skeleton back from skeletonPoser; this stub does neither.
            attachedToHand = null;
        }

        /// <summary>Patched copy: shows the highlight whether or not a hand hovers.</summary>
        public void ForceHighlightOn()
        {
            isHovering = true;
            CreateHighlightRenderers(highlightMat);
            UpdateHighlightRenderers();
        }

        public void ForceHighlightOff()
        {
            isHovering = hoveringHands.Count > 0;
            if (!isHovering && highlightHolder != null) Destroy(highlightHolder);
        }

        /// <summary>True for an object listed in hideHighlight: it gets no highlight copy.</summary>
        protected virtual bool ShouldIgnore(GameObject check)
        {
            if (hideHighlight == null) return false;
            foreach (GameObject hidden in hideHighlight)
                if (check == hidden) return true;
            return false;
        }

        /// <summary>Builds the highlight: one copy of each mesh of this object, drawn with the given material.</summary>
        protected void CreateHighlightRenderers(Material material)
        {
            if (highlightHolder != null) Destroy(highlightHolder);
            highlightHolder = new GameObject("Highlighter");

            existingSkinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            highlightSkinnedRenderers = new SkinnedMeshRenderer[existingSkinnedRenderers.Length];
            for (int i = 0; i < existingSkinnedRenderers.Length; i++)
            {
                SkinnedMeshRenderer existing = existingSkinnedRenderers[i];
                if (ShouldIgnore(existing.gameObject)) continue;
                var copy = new GameObject("SkinnedHolder");
                copy.transform.parent = highlightHolder.transform;
                SkinnedMeshRenderer highlight = copy.AddComponent<SkinnedMeshRenderer>();
                // Only the mesh and materials are copied. The SteamVR class also copies rootBone
                // and bones, so here a skinned copy does not follow the source's pose.
                highlight.sharedMesh = existing.sharedMesh;
                highlight.sharedMaterials = Fill(material, existing.sharedMaterials.Length);
                highlightSkinnedRenderers[i] = highlight;
            }

            existingRenderers = GetComponentsInChildren<MeshRenderer>(true);
            highlightRenderers = new MeshRenderer[existingRenderers.Length];
            for (int i = 0; i < existingRenderers.Length; i++)
            {
                MeshRenderer existing = existingRenderers[i];
                MeshFilter existingFilter = existing.GetComponent<MeshFilter>();
                if (existingFilter == null || existingFilter.sharedMesh == null || ShouldIgnore(existing.gameObject)) continue;
                var copy = new GameObject("HighlightMesh");
                copy.transform.parent = highlightHolder.transform;
                copy.AddComponent<MeshFilter>().sharedMesh = existingFilter.sharedMesh;
                MeshRenderer highlight = copy.AddComponent<MeshRenderer>();
                highlight.sharedMaterials = Fill(material, existing.sharedMaterials.Length);
                highlightRenderers[i] = highlight;
            }
        }

        private static Material[] Fill(Material material, int count)
        {
            var materials = new Material[count];
            for (int i = 0; i < count; i++) materials[i] = material;
            return materials;
        }

        /// <summary>Keeps each highlight copy on its mesh, shown while hovered and not held.</summary>
        protected virtual void UpdateHighlightRenderers()
        {
            if (highlightHolder == null) return;
            for (int i = 0; i < existingSkinnedRenderers.Length; i++)
                Follow(existingSkinnedRenderers[i], highlightSkinnedRenderers[i]);
            for (int i = 0; i < existingRenderers.Length; i++)
                Follow(existingRenderers[i], highlightRenderers[i]);
        }

        private void Follow(Renderer existing, Renderer highlight)
        {
            if (highlight == null) return;
            if (existing == null || attachedToHand != null)
            {
                highlight.enabled = false;
                return;
            }
            highlight.transform.position = existing.transform.position;
            highlight.transform.rotation = existing.transform.rotation;
            highlight.transform.localScale = existing.transform.lossyScale;
            highlight.enabled = isHovering && existing.enabled && existing.gameObject.activeInHierarchy;
        }

        protected virtual void OnDisable()
        {
            if (highlightHolder != null) Destroy(highlightHolder);
        }

        protected virtual void OnDestroy()
        {
            if (attachedToHand != null) attachedToHand.DetachObject(gameObject, false);
            if (highlightHolder != null) Destroy(highlightHolder);
        }
    }
}
