/*
 * Contract shared by every wheel node: name, path, info, sprite, parent and children. It also
 * holds a default TryToRemove that does nothing and a static helper that builds a node's path from
 * its parent chain.
 */
using System.Collections.Generic;
using Script._3DModelDisplay;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public interface IBrowsableItem
    {
        public string BrowsableName { get; }
        public List<IBrowsableItem> BrowsableChildren { get; }
        public string BrowsablePath { get; }
        public string BrowsableInformation { get; }
        public Sprite RepresentativeSprite { get; }
        public IBrowsableItem BrowsableParent { get; }

        public void ChangeImage(Image image);

        public void ChangeColorImage(Color color);
        
        public void TryToCreateInfo();

        public void InitializeSprite();

        /// <summary>
        /// Walks up the parent chain and prepends each name followed by "/". With tree null or
        /// empty, item C under B under root A gives "C", then "B/C", then "A/B/C".
        /// </summary>
        public static string GetPath(IBrowsableItem item, string tree)
        {
            if(tree.IsNullOrEmpty()) tree += item.BrowsableName;
            else tree = tree.Insert(0, item.BrowsableName);
            
            var parent = item.BrowsableParent;
            if (parent != null)
            {
                tree = tree.Insert(0, "/");
                return GetPath(parent, tree);
            }
            
            return tree;
        }
        
        /// <summary>
        /// The default does nothing; group types that support removal declare their own
        /// TryToRemove.
        /// </summary>
        public void TryToRemove(List<RvDEItemGroup> groupsToRemove)
        {
        }
    }
}
