using System.IO;
using Script._3DModelDisplay;
using Script.General;
using Script.General.Managers;
using UnityEngine;
using VS.Interaction;
using VS.Util;

namespace NORRINO.Scripts
{
    /// <summary>
    /// A vocal annotation: a tool placed in the scene that holds the path of its recorded .wav
    /// clip, saved to the session as an RvAnnotation3DItem like the other annotations.
    /// </summary>
    public class AnnotationAudioBehavior : ToolBehaviour, Annotation
    {
        public byte m_appState;

        private string m_audioClipPath;

        public RvAnnotation3DItem Item { get; set; }

        public string AudioClipPath => m_audioClipPath;

        /// <summary>A placed vocal annotation (not the palette's miniature) joins the session's annotation list.</summary>
        protected override void Start()
        {
            base.Start();
            if (!m_isMiniature)
                GlobalManager.Instance.SessionManager.AddToAnnotationList(this);
        }

        public void SetAudioClipPath(string path)
        {
            m_audioClipPath = path;
        }

        public void SetAudioClipTransform(Vector3 position)
        {
            transform.position = position;
        }

        public byte GetAppState()
        {
            return m_appState;
        }

        public void SetAllCollidersEnabled(bool val)
        {
            foreach (Collider col in GetComponentsInChildren<Collider>(true))
                col.enabled = val;
        }

        /// <summary>
        /// Creates the session item once and reuses it afterwards, updating only its position and
        /// the application mode it was saved in.
        /// </summary>
        public RvDEItem ToItem()
        {
            if (Item == null)
                Item = RvAnnotation3DItem.CreateSound(this, transform.position, Path.GetFileNameWithoutExtension(m_audioClipPath), m_audioClipPath, new FileInfo(m_audioClipPath));
            else
                Item.SetPosition(transform.position);
            m_appState = (byte)AppState.GetApplicationMode();
            Item.setMetadata("state", ((int)m_appState).ToString());
            return Item;
        }

        /// <summary>
        /// A destroyed annotation sends REMOVE instead of CHANGE, and leaves the annotation list.
        /// </summary>
        public void TryUpdateSession()
        {
            bool destroyed = m_defaultSelectionnable && m_defaultSelectionnable.IsDestroyed();
            GlobalManager.Instance.SessionManager.OnEditableUpdate(ToItem(), destroyed ? SessionManager.ActionType.REMOVE : SessionManager.ActionType.CHANGE);
            if (destroyed)
                GlobalManager.Instance.SessionManager.RemoveAnnotation(this);
        }

        public void DestroyAndRemoveFromSessionManager(bool saveSession = true)
        {
            SessionManager session = GlobalManager.Instance.SessionManager;
            if (session)
            {
                session.OnEditableUpdate(ToItem(), SessionManager.ActionType.REMOVE, saveSession);
                session.RemoveAnnotation(this);
            }
            GameObjectUtil.Destroy(gameObject);
        }
    }
}
