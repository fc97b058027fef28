/*
 * A group node that is built in two steps. The public constructor stores only the RvDEItemGroup
 * and its name, and leaves the path, info, sprite and children unset.
 * InitializeWithChildrenAndParent later supplies an existing child list and a parent before
 * running the shared initialization. The TryToCreateChildrenAndGet override never builds its own
 * children; it asks each nested group to expand and returns the list it was given.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay;
using Sirenix.Utilities;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class BrowsableGroupHolder : BrowsableGroup3dItem
    {
        public BrowsableGroupHolder(RvDEItemGroup rvDeItemGroup) : base(rvDeItemGroup)
        {
            m_rvDeItemGroup = rvDeItemGroup;
            BrowsableName   = m_rvDeItemGroup.Name;
        }
        
        private BrowsableGroupHolder(RvDEItemGroup rvDeItemGroup, IBrowsableItem browsableParent) : base(rvDeItemGroup, browsableParent)
        {
        }
        
        private BrowsableGroupHolder(RvDEItemGroup rvDeItemGroup, IBrowsableItem browsableParent, List<IBrowsableItem> browsableChildren) : base(rvDeItemGroup, browsableParent, browsableChildren)
        {
        }
        
        /// <summary>
        /// Expects BrowsableChildren to have been set by InitializeWithChildrenAndParent. The
        /// holder case must come before the BrowsableGroup3dItem case because holders derive from
        /// it.
        /// </summary>
        public override List<IBrowsableItem> TryToCreateChildrenAndGet()
        {
            foreach (IBrowsableItem browsableChild in BrowsableChildren)
            {
                switch (browsableChild)
                {
                    case Browsable3dItem:
                    case BrowsableDefaultGroup:
                    case BrowsableFile:
                    case BrowsableFolder:
                        continue; // no need to continue if we want only

                    case BrowsableGroupHolder groupHolder:
                        groupHolder.TryToCreateChildrenAndGet();
                        break;
                    case BrowsableGroup3dItem group :
                        group.TryToCreateChildrenAndGet();
                        break;
                    case IBrowsableGroup group:
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(browsableChild));
                }
            }
            
            return BrowsableChildren;
        }

        public bool InitializeWithChildrenAndParent(IBrowsableItem parent, List<IBrowsableItem> children)
        {
            // Children and parent are stored before InitializeMainValues so that the path is
            // computed from this parent. If the group is null they stay assigned, but false is
            // returned.
            BrowsableChildren = children;
            BrowsableParent = parent;
            return InitializeMainValues(m_rvDeItemGroup, parent);
        }
    }
    
    
}
