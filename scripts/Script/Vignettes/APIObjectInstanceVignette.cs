/*
 * Viewport vignette bound to one GroupModel3dInfo instance in the scene. Its label shows the
 * representation's LowerId and the object name, the teleport button moves the player next to the
 * object, and confirming deletion removes the vignette and, for duplicated import items, destroys
 * the instance. A pooled copy takes its object from the vignette it mirrors.
 */
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interaction.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Vignettes
{
    public class APIObjectInstanceVignette : ViewportVignettes
    {
        // Live reference to the instance object.
        private GroupModel3dInfo m_objectInstance;
        public GroupModel3dInfo ObjectInstance{ get => m_objectInstance; }

        public override void ButtonTeleportToTarget()
        {
            // With a collider, the target position is derived from its bounds at distance 1.5 and
            // the player faces the bounds centre; without one, the player is placed 1.5 units
            // behind the object along its forward axis.
            Collider col = m_objectInstance.GetComponent<Collider>();
            if (col)
            {
                Bounds bounds = col.bounds;
                Vector3 toPos = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(bounds, bounds.center, 1.5f);
                GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(toPos, bounds.center, m_objectInstance.gameObject, m_labelVignetteNameToDisplay.text, m_objectInstance.GetAppState());
            }
            else
            {
                Vector3 pos = m_objectInstance.transform.position;
                // Example: an object at the origin facing (0,0,1) puts the player at (0,0,-1.5),
                // facing the origin.
                GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(pos - m_objectInstance.transform.forward.normalized * 1.5f, pos, m_objectInstance.gameObject, m_labelVignetteNameToDisplay.text, m_objectInstance.GetAppState());
            }
        }

        public override void ConfirmDeleteTarget()
        {
            // The vignette is removed first; CleanDestroy runs only when the import item is a
            // VsImportItemDuplicated, other objects are left in place.
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIObjectInstance(ObjectInstance);
            (ObjectInstance.ImportItem as VsImportItemDuplicated)?.CleanDestroy(ObjectInstance);
        }

        /// <summary>
        /// Set the object reference and fill the label.
        /// </summary>
        /// <param name="model3dInfo">Reference of the instance object.</param>
        public void SetObjectReference(GroupModel3dInfo model3dInfo)
        {
            // Unity's null check also rejects destroyed objects; the previous reference and label
            // are kept.
            if (!model3dInfo) { return; }
            
            m_objectInstance = model3dInfo;
            // Label format is "LowerId : name".
            SetLabelName( model3dInfo.Representation.LowerId + " : " + model3dInfo.name );
        }
        
        /// <summary>
        /// Set the pool of this vignette and the object reference.
        /// </summary>
        /// <param name="vignetteInPool">Reference of the item in the vignette pool</param>
        public void SetPoolReference(APIObjectInstanceVignette vignetteInPool)
        {
            // The object reference is copied from the pool vignette, so both show the same
            // instance.
            this.RefInPool = vignetteInPool;
            SetObjectReference(vignetteInPool.ObjectInstance);
        }

    }
}
