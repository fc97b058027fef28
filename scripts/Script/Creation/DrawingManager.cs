using System.Collections.Generic;
using Script.General.Managers;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.Creation
{
    /// <summary>
    /// Static registry of all strokes and drawings on this client.
    /// </summary>
    public class DrawingManager
    {
        private static List<Stroke> m_allStroke = new List<Stroke>();
        private static List<RvDEStrokeItem> m_allStrokeItems = new List<RvDEStrokeItem>();  //THIS IS THE LIST OF ALL ITEMS

        /// <summary>
        /// Get all registered stroke items
        /// </summary>
        public static List<RvDEStrokeItem> AllStrokesItems => m_allStrokeItems;
        
        /// <summary>
        /// Register a new item and request its vignette
        /// </summary>
        /// <param name="strokeItem"></param>
        public static void RegisterItem(RvDEStrokeItem strokeItem)
        {
            m_allStrokeItems.Add(strokeItem);
            // Count is taken after the add, so the first drawing is named "Drawing 1". The count
            // drops after removals, so default names can repeat.
            if (strokeItem.Name.IsNullOrWhitespace())
            {
                strokeItem.SetName("Drawing " + m_allStrokeItems.Count);
            }
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.CreationObject, null, strokeItem);
        }
        
        /// <summary>
        /// Destroys the most recently added stroke
        /// </summary>
        public static void Undo()
        {
            // Does nothing when no stroke is registered.
            if (m_allStroke.Count > 0)
            {
                var stroke = m_allStroke[m_allStroke.Count - 1];
                // Taken out of its drawing and the session like an erased stroke, line included.
                RemoveStrokeFromSession(stroke);
                Object.Destroy(stroke.gameObject);
            }
        }
        
        /// <summary>
        /// Add a newly created stroke to the session, 
        /// </summary>
        /// <param name="newStroke"></param>
        public static void AddStroke(Stroke newStroke)
        {
            m_allStroke.Add(newStroke);
        }

        /// <summary>
        /// When a stroke is modified, apply it to the session
        /// </summary>
        /// <param name="stroke"></param>
        public static void EditStroke(Stroke stroke)
        {
            GlobalManager.Instance.SessionManager.OnEditableUpdate(stroke.ToItem(), SessionManager.ActionType.CHANGE);
        }
        
        /// <summary>
        /// Completely remove (or delete) a stroke, only when it is registered on a session
        /// </summary>
        /// <param name="stroke"></param>
        public static void RemoveStrokeFromSession(Stroke stroke)
        {
            stroke.ToItem().StrokesInstance.Remove(stroke);
            GlobalManager.Instance.SessionManager.OnEditableUpdate(stroke.ToItem(), SessionManager.ActionType.CHANGE);
            m_allStroke.Remove(stroke);
        }

        /// <summary>
        /// Completely remove (or delete) a drawing (a group of strokes), only when it is registered on a session
        /// </summary>
        /// <param name="strokeItem"></param>
        public static void RemoveDrawingFromSession(RvDEStrokeItem strokeItem)
        {
            foreach(Stroke strokeInDrawing in strokeItem.StrokesInstance)
                m_allStroke.Remove(strokeInDrawing);
            m_allStrokeItems.Remove(strokeItem);
            
        }
    }
    
}
