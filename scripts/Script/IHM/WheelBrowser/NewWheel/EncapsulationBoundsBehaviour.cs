/*
 * Accumulates two independent bounding boxes, one real and one fake. Each box starts from the
 * first bounds passed in and grows through Encapsulate with every later one. The shared
 * initialized flag turns true only when a second bounds is merged into either box.
 */
using UnityEngine;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class EncapsulationBoundsBehaviour : MonoBehaviour
    {
        private bool  m_isInitialized;
        private bool  m_isRealEmpty = true;
        private bool  m_isFakeEmpty = true;
        
        private Bounds m_worldBounds;
        private Bounds m_fakeBounds;
        
        private void Awake()
        {
        }

        public void EncapsulateRealBounds(Bounds bounds)
        {
            Bounds boundsCopy = new Bounds(bounds.center, bounds.size);
            
            if (m_isRealEmpty)
            {
                m_worldBounds = boundsCopy;
                m_isRealEmpty = false;
            }
            else
            {
                m_worldBounds.Encapsulate(boundsCopy);
                if (!m_isInitialized)
                    m_isInitialized = true;
            }
        }

        public void EncapsulateFakeBounds(Bounds bounds)
        {
            Bounds boundsCopy = new Bounds(bounds.center, bounds.size);
            
            if (m_isFakeEmpty)
            {
                m_fakeBounds = boundsCopy;
                m_isFakeEmpty = false;
            }
            else
            {
                m_fakeBounds.Encapsulate(boundsCopy);
                if (!m_isInitialized)
                    m_isInitialized = true;
            }
        }

        /// <summary>
        /// After a single fake call the tuple is (false, false, bounds); after a second call of
        /// either kind the middle value becomes true.
        /// </summary>
        public (bool, bool, Bounds) GetResultingFakeBounds()
        {
            return (m_isFakeEmpty, m_isInitialized, m_fakeBounds);
        }

        /// <summary>
        /// Clears only the flags, so the old boxes remain until the next call overwrites them, and
        /// GetWorldBounds still returns the old real box in the meantime. Unity also calls a method
        /// named Reset in the editor when the component is added or reset.
        /// </summary>
        public void Reset()
        {
            m_isFakeEmpty   = true;
            m_isRealEmpty   = true;
            m_isInitialized = false;
            

            transform.localScale = Vector3.one;
        }
        
        public Bounds GetWorldBounds()
        {
            return m_worldBounds;
        }
    }
}
