/*
 * Shows or hides 3D models tagged with the hovered-only behavior as they enter or leave the
 * detection bands, using the hooks inherited from DetectionSphere. SetVisibility enables each
 * matching renderer and sets an override color whose alpha comes from the object's current band.
 * SetInvisibility disables that renderer again. Both do all their work in one step and then yield
 * break, so they never spread over frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Script.Interaction.UI;
using Script.General.Project;

namespace Script.Detection
{
    public class Model3dDetectionSphere : DetectionSphere
    {
        protected override IEnumerator SetVisibility(List<DetectedObject> detectedObjectsList)
        {
            // Property IDs are looked up again on each call.
            int _PropertyColorId = Shader.PropertyToID("_Color");
            int _PropertyOutlineColorId = Shader.PropertyToID("_OverrideColor");

            foreach (var detectedObject in detectedObjectsList)
            {
                var m3dInfo = detectedObject.Item.GetComponent<Model3DInfo>();
                if (m3dInfo)
                {
                    // Only models whose item tags include BehaviorHoveredOnly are changed; other
                    // objects in range are left alone.
                    if (m3dInfo.ItemAsRvDeItem.GetTags().Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly))
                    {
                        var renderer = detectedObject.Item.GetComponent<Renderer>();

                        if (renderer)
                        {
                            renderer.enabled = true;
                            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                            renderer.GetPropertyBlock(materialPropertyBlock);
                            // RGB comes from the block's _Color value and only the alpha is
                            // replaced by the band's clamped TransparencyAlpha; for example, 1.4
                            // becomes 1 and -0.2 becomes 0.
                            var color = materialPropertyBlock.GetColor(_PropertyColorId);
                            color.a = Mathf.Clamp(detectedObject.Current.TransparencyAlpha, 0, 1);

                            // Set through the renderer's property block so renderers sharing
                            // the material keep their own color.
                            materialPropertyBlock.SetColor(_PropertyOutlineColorId, color);
                            renderer.SetPropertyBlock(materialPropertyBlock);
                        }
                    }

                }
            }
            yield break;
        }

        /// <summary>
        /// Hide the hovered-only models again
        /// </summary>
        /// <param name="goList"></param>
        /// <returns></returns>
        protected override IEnumerator SetInvisibility(List<DetectedObject> goList)
        {
            foreach (var detectedObject in goList)
            {
                var m3dInfo = detectedObject.Item.GetComponent<Model3DInfo>();
                if (m3dInfo)
                {
                    if (m3dInfo.ItemAsRvDeItem.GetTags().Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly))
                    {
                        // Only the renderer is disabled; the override color stays in the property
                        // block until a later visibility pass rewrites it.
                        detectedObject.Item.GetComponent<Renderer>().enabled = false;
                    }

                }
            }
            yield break;
        }

    }
}
