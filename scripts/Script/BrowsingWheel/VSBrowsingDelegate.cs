using Script.Pov.IO;

namespace Script.BrowsingWheel
{
    /// <summary>
    /// VSBrowsingDelegate is a delegate/wrapper for an IVSBrowsingElement containing a parent
    /// This is intended for IVSBrowsingElement which can use more than one parent (e.g. ProjectNode for example which can stand inside a workspace or inside a collection)
    /// </summary>
    public class VSBrowsingDelegate : IVSBrowsingElement
    {
        private IVSBrowsingElement m_delegate;
        

        public string Name => GetDelegate().Name;
        public IVSBrowsingGroup Parent { get; }
        public int Depth { get; }
        

        /// <summary>
        /// Depth is copied once when the wrapper is built. Name is read from the wrapped element
        /// every time.
        /// </summary>
        public VSBrowsingDelegate(IVSBrowsingGroup parent, IVSBrowsingElement element)
        {
            Parent = parent;
            m_delegate = element;
            Depth = element.Depth;
        }
        
        public IVSBrowsingElement GetDelegate()
        {
            return m_delegate;
        }
    }
}
