/*
 * Describes one 3D library model, loaded from a file or a browsable entry, whose copies are cloned
 * from a pool reference GameObject that callers assign to m_poolReference. Instantiate makes each
 * copy. NewItemCreated counts the copies and, once the count reaches the maximum, asks the
 * Library3dPoolPreview on the reference to initialize its preview.
 */
using UnityEngine;

namespace Script.Library3d
{
    public class Library3dModelItem
    {
        public GameObject m_poolReference;
        protected Vector3 m_defaultPosition = Vector3.zero;
        protected Quaternion m_defaultRotation = Quaternion.identity;
        protected Vector3 m_defaultLocalScale = Vector3.one;
        public int m_id = -100;
        public string FilePath { get; protected set; }

        public string Name { get; protected set; }
        /// <summary>
        /// Default -1 means the first NewItemCreated call already meets the limit (1 &gt;= -1), so
        /// the preview is initialized on every call until a real maximum is set.
        /// </summary>
        public int m_maxChildrenNumber = -1;
        private int m_currentNumberOfCreatedChildren;

        public void SetMaxNumberItem(int maxNumber)
        {
            this.m_maxChildrenNumber = maxNumber;
        }

        public Library3dModelItem() { }

        public void NewItemCreated()
        {
            m_currentNumberOfCreatedChildren++;
            // With a maximum of 3, the preview is initialized on the third call and on every call
            // after it, since the counter is never reset.
            if(m_currentNumberOfCreatedChildren >= this.m_maxChildrenNumber)
            {
                Library3dPoolPreview l = m_poolReference.GetComponent<Library3dPoolPreview>();
                // The reference may have no Library3dPoolPreview component, in which case reaching
                // the limit does nothing.
                if (l)
                {
                    l.InitializePoolPreview();
                }
            }
        }
        
        public Library3dModelItem(System.IO.FileInfo file)
        {
            FilePath = file.FullName;
            // The name keeps no extension, while FilePath keeps the full path.
            Name = System.IO.Path.GetFileNameWithoutExtension(file.Name);
        }
        public Library3dModelItem(Script.IHM.WheelBrowser.NewWheel.IBrowsableItem file)
        {
            FilePath = file.BrowsablePath;
            Name = System.IO.Path.GetFileNameWithoutExtension(file.BrowsableName);
        }

        public GameObject Instantiate()
        {
            if (m_poolReference == null)
            {
                Debug.LogError("[Library3dItem] Instantiate :: No reference found. Can't instantiate model");
                return null;
            }
            // The copy is cloned with no parent and keeps its world-space transform before being
            // moved.
            GameObject o = GameObject.Instantiate(m_poolReference, null, true);
            if (o)
            {
                // Clones of an inactive pool reference start inactive, so the copy is activated
                // explicitly.
                o.SetActive(true);
                Transform tr = o.transform;
                m_defaultPosition = Vector3.zero;
                m_defaultRotation = Quaternion.identity;
                // The clone's own scale is kept as the default, while position and rotation are
                // reset to the origin.
                m_defaultLocalScale = tr.localScale;
                tr.SetPositionAndRotation(m_defaultPosition, m_defaultRotation);
                return o;
            }
            else return null;
        }
    }
}
