/*
 * Represents a directory of the 3D library as a tree of items. The constructor fills the first
 * level by asking the global Library3dManager to parse the directory. Nested groups can then be
 * flattened into their leaf items or cleared recursively.
 */
using System.Collections.Generic;
using Script.IHM.WheelBrowser.NewWheel;
using Script.General.Managers;

namespace Script.Library3d
{
    public class Library3dModelItemGroup : Library3dModelItem
    {
        /// <summary>
        /// Rebuilds a new list on each access, recursing into nested groups, so group nodes
        /// themselves never appear and an empty subgroup adds nothing.
        /// </summary>
        public List<Library3dModelItem> FlatListChildren {
            get
            {
                var l = new List<Library3dModelItem>();
                foreach(var child in m_firstLevelChildren)
                {
                    var childAsGroup = child as Library3dModelItemGroup;
                    if(childAsGroup != null)
                    {
                        l.AddRange(childAsGroup.FlatListChildren);
                    }
                    else
                    {
                        l.Add(child);
                    }
                }
                return l;
            }
        }

        private List<Library3dModelItem> m_firstLevelChildren = new List<Library3dModelItem>();

        public Library3dModelItemGroup(System.IO.DirectoryInfo file)
        {
            FilePath = file.FullName;
            Name = System.IO.Path.GetFileNameWithoutExtension(file.Name);
            // Depends on GlobalManager.Instance being set up before any group is constructed.
            m_firstLevelChildren = GlobalManager.Instance.Library3dManager.ParseDirectoryFromPath(FilePath);
        }
        public void Destroy()
        {
            // Clears nested groups depth-first before clearing this level, so the whole subtree is
            // emptied.
            foreach(var child in m_firstLevelChildren)
            {
                var childAsGroup = child as Library3dModelItemGroup;
                if(childAsGroup != null)
                {
                    childAsGroup.Destroy();
                }
            }
            m_firstLevelChildren.Clear();
        }
    }
}
