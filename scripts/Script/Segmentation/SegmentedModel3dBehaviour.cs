/*
 * Marks a model piece that a segmentation envelope has cut. For each envelope it records the
 * piece's pose relative to that envelope and the envelope's world scale, swaps the piece to a
 * shared segmented material and tags its name. Two envelope kinds are handled by parallel
 * overloads: the older SegmentationItemBehaviour, whose recorded values the final getters return,
 * and the newer SegmentationItem. Initialize must run before the appearance methods, since it
 * loads the segmented materials and hooks the user's visibility mode, which tints the piece's own
 * material. RemoveSegmentation restores the default material and name and destroys the component.
 */
using System;
using System.Collections.Generic;
using RootMotion;
using Script.General.Managers;
using Script.Interfaces;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using Object = UnityEngine.Object;

namespace Script.Segmentation
{
    public class SegmentedModel3dBehaviour : MonoBehaviour, IItemVignettable
    {
        public SegmentationGroupItemBehaviour SegmentationGroupItem { get; private set; }
        /// <summary>
        /// False from Initialize until one of the RegisterAsSegmentation overloads runs.
        /// </summary>
        public bool isReady { get; private set; }
        // The same cut made by an envelope of the newer generation (SegmentationItem).
        public SegmentationModel3dGroupItem SegmentationModel3DGroupItem { get; private set; }

        /// <summary>
        /// Appended to the GameObject name while segmented, and stripped again when the last
        /// component of this type is removed.
        /// </summary>
        public const string SEGMENTED_PREFIX = "[_SEG_]";

        private UnityEngine.Material m_opaqueSegmentedVisibleModelMat;
        private UnityEngine.Material m_transparentSegmentedVisibleModelMat;
        private UnityEngine.Material m_opaqueSegmentedHiddenModelMat;
        private UnityEngine.Material m_transparentSegmentedHiddenModelMat;
        
        /// <summary>
        /// World scale of each older envelope's representation at registration, keyed by the
        /// envelope.
        /// </summary>
        private readonly Dictionary<SegmentationItemBehaviour, Vector3> m_segmentationScales =
            new Dictionary<SegmentationItemBehaviour, Vector3>();

        /// <summary>
        /// Model-local to envelope-local matrix for each older envelope, taken at registration.
        /// </summary>
        private readonly Dictionary<SegmentationItemBehaviour, Matrix4x4> m_relativeTransformItemToSeg =
            new Dictionary<SegmentationItemBehaviour, Matrix4x4>();

        // The pose and envelope scale of each newer envelope that cuts this model.
        private readonly Dictionary<SegmentationItem, (Matrix4x4, Vector3)> m_envelopeSegmentations =
            new Dictionary<SegmentationItem, (Matrix4x4, Vector3)>();
        
        public Material GetMaterial()
        {
            // Renderer.material returns this renderer's own material instance, not the shared
            // asset.
            return GetComponent<Renderer>().material;
        }

        private Material m_defaultMaterial;

        private UserManager m_userManager;
        
        public void Initialize()
        {
            isReady               = false;
            // Kept so that RemoveSegmentation can restore it.
            m_defaultMaterial     = GetComponent<Renderer>().material;
            var resources                   = GlobalManager.Instance.GetResources();
            m_opaqueSegmentedVisibleModelMat      = resources.visibleOpaqueSegmentedMaterial;
            m_transparentSegmentedVisibleModelMat = resources.visibleTransparentSegmentedMaterial;
            m_opaqueSegmentedHiddenModelMat       = resources.hiddenOpaqueSegmentedMaterial;
            m_transparentSegmentedHiddenModelMat  = resources.hiddenTransparentSegmentedMaterial;
            
            // These four materials come from the global resources and are shared, so each
            // Initialize overwrites their color with this model's color.
            m_transparentSegmentedVisibleModelMat.color = m_transparentSegmentedHiddenModelMat.color = m_opaqueSegmentedVisibleModelMat.color = m_opaqueSegmentedHiddenModelMat.color = m_defaultMaterial.color;
            
            m_userManager = GlobalManager.Instance.UserManager;
            m_userManager.OnVisibilityChanged.AddListener(OnVisibilityChange);
        }

        private void OnDestroy()
        {
            if (m_userManager != null)
            {
                m_userManager.OnVisibilityChanged.RemoveListener(OnVisibilityChange);
            }
        }

        private void OnVisibilityChange()
        {
            int colorId = Shader.PropertyToID("_OverrideColor");
            int intensityId = Shader.PropertyToID("_OverrideColorIntensity");
            
            var material = GetMaterial();

            var currentVisibility = m_userManager.CurrentVisibility;
            var visible = GetComponent<Interaction.UI.Model3DInfo>().Representation.IsVisible;
            
            // HiddenOnly tints only hidden pieces dark red. Both tints visible pieces dark green
            // and hidden ones dark red. Any other mode sets the intensity to 0, which turns the
            // tint off.
            if(currentVisibility == UserManager.Visibility.HiddenOnly)
            {
                if (visible == false)
                {
                    material.SetColor(colorId, new Color(0.5f,0,0,1));
                    material.SetFloat(intensityId, 1f);
                }
                else
                {
                    material.SetFloat(intensityId, 0f);
                }
            }
            else if (currentVisibility == UserManager.Visibility.Both)
            {
                var color = visible ? new Color(0,0.5f,0,1) : new Color(0.5f,0,0,1);
                material.SetColor(colorId, color);
                material.SetFloat(intensityId, 1f);
            }
            else
            {
                material.SetFloat(intensityId, 0f);
            }
        }
        
        public void RegisterAsSegmentation(SegmentationGroupItemBehaviour duplicated)
        {
            SegmentationGroupItem = duplicated;
            SegmentationManager.Instance.AddToSegmentedModel3dBehaviours(this);
            isReady = true;
        }

        public void ApplySegmentedAppearance(SegmentationItemBehaviour segmentationItem)
        {
            // Maps this model's local space into the envelope's local space: model local to world,
            // then world to envelope local.
            var rightLocalMat = segmentationItem.transform.worldToLocalMatrix * transform.localToWorldMatrix;

            var matrixPosition = rightLocalMat.ExtractPosition();
            var matrixRotation = rightLocalMat.ExtractRotation();
            var matrixScale = rightLocalMat.ExtractScale();
            
            ApplySegmentedAppearance(segmentationItem, matrixPosition, matrixRotation, matrixScale, segmentationItem.CurrentEnvelope.transform.lossyScale);
        }
        public void ApplySegmentedAppearance(SegmentationItemBehaviour segmentationItem, Vector3 matrixPosition, Quaternion matrixRotation, Vector3 matrixScale, Vector3 envelopeScale)
        {
            // Dictionary.Add throws if this envelope is already registered, so each envelope may
            // cut a given component only once.
            m_segmentationScales.Add(segmentationItem, envelopeScale);
            m_relativeTransformItemToSeg.Add(segmentationItem, Matrix4x4.TRS(matrixPosition, matrixRotation, matrixScale));
            var           model3dInfo      = GetComponent<Interaction.UI.Model3DInfo>();
            var           visible          = model3dInfo.Representation.IsVisible;
            // Visible pieces get the visible variant and hidden ones the hidden variant, each in
            // the opaque or transparent form that matches the model.
            UnityEngine.Material visibleMaterial = model3dInfo.IsTransparent() ? 
                                           m_transparentSegmentedVisibleModelMat :
                                                                     m_opaqueSegmentedVisibleModelMat;
            
            UnityEngine.Material hiddenMaterial = model3dInfo.IsTransparent() ? 
                                     m_transparentSegmentedHiddenModelMat :
                                                               m_opaqueSegmentedHiddenModelMat;



            model3dInfo.ChangeMaterialToSegmentedMaterial(visible ? visibleMaterial : hiddenMaterial);

            // Checked so that a model cut by several envelopes carries the suffix only once.
            if (name.EndsWith(SEGMENTED_PREFIX) == false)
            {
                name += SEGMENTED_PREFIX;
            }
        }

        /// <summary>
        /// The newer envelopes' cuts: their pieces clip themselves (SegmentationModel3dChildItem),
        /// so they are not handed to the manager's clip arrays, which take the older items only.
        /// </summary>
        public void RegisterAsSegmentation(SegmentationModel3dGroupItem duplicated)
        {
            SegmentationModel3DGroupItem = duplicated;
            isReady = true;
        }

        public void ApplySegmentedAppearance(SegmentationItem segmentationItem)
        {
            var rightLocalMat = segmentationItem.transform.worldToLocalMatrix * transform.localToWorldMatrix;
            ApplySegmentedAppearance(segmentationItem, rightLocalMat.ExtractPosition(), rightLocalMat.ExtractRotation(),
                rightLocalMat.ExtractScale(), segmentationItem.Envelope.Representation.transform.lossyScale);
        }

        public void ApplySegmentedAppearance(SegmentationItem segmentationItem, Vector3 matrixPosition, Quaternion matrixRotation, Vector3 matrixScale, Vector3 envelopeScale)
        {
            // One entry per newer envelope; as in the older overload, Add throws on a repeat.
            m_envelopeSegmentations.Add(segmentationItem, (Matrix4x4.TRS(matrixPosition, matrixRotation, matrixScale), envelopeScale));
            var model3dInfo = GetComponent<Interaction.UI.Model3DInfo>();
            bool transparent = model3dInfo.IsTransparent();
            model3dInfo.ChangeMaterialToSegmentedMaterial(model3dInfo.Representation.IsVisible
                ? transparent ? m_transparentSegmentedVisibleModelMat : m_opaqueSegmentedVisibleModelMat
                : transparent ? m_transparentSegmentedHiddenModelMat : m_opaqueSegmentedHiddenModelMat);
            if (name.EndsWith(SEGMENTED_PREFIX) == false)
            {
                name += SEGMENTED_PREFIX;
            }
        }

        public bool ContainsItem(SegmentationItem item) => m_envelopeSegmentations.ContainsKey(item);

        public void RemoveSegmentation()
        {
            m_relativeTransformItemToSeg.Clear();
            m_segmentationScales.Clear();
            // Other components of this type on the same object keep the segmented look. Only the
            // last one restores the default material and name, for example Part[_SEG_] back to
            // Part.
            if (gameObject.GetComponents<SegmentedModel3dBehaviour>().Length == 1)
            {
                gameObject.GetComponent<Renderer>().sharedMaterial = m_defaultMaterial;
                if (name.EndsWith(SEGMENTED_PREFIX))
                {
                    name = name.Remove(name.Length - SEGMENTED_PREFIX.Length);
                }
            }
            // Destroy takes effect after the current frame update and removes only this component.
            Destroy(this);
        }

        public bool ContainsItem(SegmentationItemBehaviour item)
        {
            return m_segmentationScales.ContainsKey(item);
        }
        public Matrix4x4 GetSegmentationMatrix(SegmentationItemBehaviour fromSegmentationItem)
        {
            if (m_relativeTransformItemToSeg.Count > 0)
            {
                // The stored matrix maps model to envelope at registration. Multiplied by the
                // current world-to-model matrix and inverted, it gives the envelope's registration
                // pose carried along by any later movement of the model, as if the envelope were
                // fixed to it. Whenever any item is registered, the requested one must be too, or
                // the lookup throws.
                return (m_relativeTransformItemToSeg[fromSegmentationItem] * transform.worldToLocalMatrix).inverse;
            }

            // With nothing registered, the result is the all-zero matrix.
            return new Matrix4x4();
        }

        public Vector4 GetSegmentationScale(SegmentationItemBehaviour fromSegmentationItem)
        {
            if (m_segmentationScales.Count > 0)
            {
                // The stored Vector3 converts to a Vector4 with w set to 0; with nothing
                // registered, the fallback is all ones.
                return m_segmentationScales[fromSegmentationItem];
            }

            return Vector4.one;
        }
    }
}
