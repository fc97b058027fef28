/*
 * Contract for annotation objects in the scene, exposing their GameObject and app state byte,
 * collider toggling and export to an RvDEItem.
 */
using UnityEngine;
using Script._3DModelDisplay;
using static Script.General.AppState;

namespace NORRINO.Scripts
{
    // ReSharper disable once InconsistentNaming
 public interface Annotation
        {
            byte GetAppState();
            void SetAllCollidersEnabled(bool val);
            RvDEItem ToItem();
            GameObject gameObject { get; }
        
            void TryUpdateSession();
        }
}
