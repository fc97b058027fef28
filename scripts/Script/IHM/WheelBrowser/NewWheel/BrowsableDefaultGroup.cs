/*
 * Represents a folder-like group on the browsing wheel, built from a SimpleBrowsingGroup whose
 * children become wheel entries on first request. The constructor sets the name, parent, path,
 * info text and sprite, with the path before the info because the info includes it.
 * TryToCreateChildrenAndGet builds the child list lazily and caches it. CreateChildren maps each
 * child element, by runtime type, to a group entry, an item entry or a nested default group, and
 * unwraps delegates one level. Children of any other type are logged and skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay;
using Script.BrowsingWheel;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser.NewWheel
{
    /// <summary>
    /// Class to represent a basic group from local menu (constructed from incoming input)
    /// </summary>
    public class BrowsableDefaultGroup : IBrowsableGroup
    {
        public string BrowsableName { get; private set; }
        public List<IBrowsableItem> BrowsableChildren { get; private set; }
        public string BrowsablePath { get; private set; }
        public string BrowsableInformation { get; private set; }
        public Sprite RepresentativeSprite { get; private set; }
        public IBrowsableItem BrowsableParent { get; private set; }

        private SimpleBrowsingGroup m_browsingGroup;

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
            throw new System.NotImplementedException();
        }

        public void TryToCreateInfo()
        {
            if (m_browsingGroup != null)
            {
                CreateInfoBasedOnGroup(m_browsingGroup);
                return;
            }

            Debug.LogError("BrowsableGroup3dItem :: On creating info :: RvDEItemGroup is null");
        }

        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }

        public List<IBrowsableItem> TryToCreateChildrenAndGet()
        {
            // Returns null rather than an empty list when no source group was stored, so callers
            // must check for null.
            if (m_browsingGroup == null)
            {
                Debug.LogError("Trying to create children :: RvDeItemGroup is null");
                return null;
            }

            // Children are rebuilt only while the cache is null or empty. A group with no children
            // is therefore scanned again on every call.
            if (BrowsableChildren.IsNullOrEmpty())
                BrowsableChildren = CreateChildren(m_browsingGroup);

            return BrowsableChildren;
        }

        /// <summary>
        /// On null input InitializeMainValues logs an error and returns early, so every property
        /// stays unset.
        /// </summary>
        public BrowsableDefaultGroup(SimpleBrowsingGroup browsingGroup, IBrowsableItem browsableParent)
        {
            InitializeMainValues(browsingGroup, browsableParent);
        }

        private bool InitializeMainValues(SimpleBrowsingGroup browsingGroup, IBrowsableItem browsableParent)
        {
            if (browsingGroup == null)
            {
                Debug.LogError("On Creation of a BrowsableItemGroup :: input RvDEItemGroup is null");
                return false;
            }

            m_browsingGroup = browsingGroup;
            BrowsableName = browsingGroup.Name;
            BrowsableParent = browsableParent;
            // The path is set before TryToCreateInfo because the info text includes it.
            BrowsablePath = IBrowsableItem.GetPath(this, BrowsablePath);
            TryToCreateInfo();
            InitializeSprite();
            Debug.Log("[DEBUG][NEW WHEEL] Creating BrowsingDefaultGroup with name : " + BrowsableName);

            return true;
        }

        private void CreateInfoBasedOnGroup(SimpleBrowsingGroup group)
        {
            // Rich-text info with underlined headings, showing the local path and the folder name.
            BrowsableInformation = "<u>Chemin local :</u> \n" + BrowsablePath +
                "\n\n<u>Nom du dossier :</u> \n" + BrowsableName;
        }

        private List<IBrowsableItem> CreateChildren(SimpleBrowsingGroup browsingGroup)
        {
            List<IBrowsableItem> _childItems = new List<IBrowsableItem>();
            // Every entry built here gets this group as its parent.
            foreach (IVSBrowsingElement item in browsingGroup.Children)
            {
                // RvDEItem is tested before VsBaseItem because it can be passed where a VsBaseItem
                // is expected. With VsBaseItem first, the RvDEItem case would be unreachable,
                // which C# rejects. This order also routes RvDE items to the constructor overload
                // that sets the RvDE flag.
                switch (item)
                {
                    case RvDEItemGroup _rvGroup:
                        _childItems.Add(
                            new BrowsableGroup3dItem(
                                _rvGroup, this
                            )
                        );
                        break;

                    case RvDEItem _rvItem:
                        _childItems.Add(
                            new Browsable3dItem(
                                _rvItem, this
                            )
                        );
                        break;

                    case VsBaseItem _vsItem:
                        _childItems.Add(
                            new Browsable3dItem(
                                _vsItem, this
                            )
                        );
                        break;

                    case SimpleBrowsingGroup _browsingGroup:
                        _childItems.Add(
                            new BrowsableDefaultGroup(
                                _browsingGroup, this
                            )
                        );
                        break;

                    // A delegate stands for another element. Its target is classified once, using
                    // the item cases only, so a target that is a SimpleBrowsingGroup or another
                    // delegate falls to the default case and is logged.
                    case VSBrowsingDelegate _delegate:

                        IVSBrowsingElement _delegateItem = _delegate.GetDelegate();
                        switch (_delegateItem)
                        {
                            case RvDEItemGroup _rvGroup:
                                _childItems.Add(
                                    new BrowsableGroup3dItem(
                                        _rvGroup, this
                                    )
                                );
                                break;

                            case RvDEItem _rvItem:
                                _childItems.Add(
                                    new Browsable3dItem(
                                        _rvItem, this
                                    )
                                );
                                break;

                            case VsBaseItem _vsItem:
                                _childItems.Add(
                                    new Browsable3dItem(
                                        _vsItem, this
                                    )
                                );
                                break;

                            default:
                                Debug.LogError("While parsing SimpleBrowsingGroup children :: No defined class for : " + _delegateItem.Name);
                                break;
                        }

                        break;

                    default :
                        // Elements of an unknown type are logged by name and left out, and the
                        // rest of the list is still built.
                        Debug.LogError("While parsing SimpleBrowsingGroup children :: No defined class for : " + item.Name);
                        break;
                }
            }

            // The list may be empty if the group has no children or none of them matched.
            return _childItems;
        }
    }
}
