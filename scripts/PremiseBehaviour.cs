/*
 * Base for a room-like object that groups POIs and 3D model items. Add and Remove route each item
 * by its type. POIs go in one list with a back-reference to this room, and model items go in
 * another list plus a browsing group named after the GameObject. Start takes the room manager and
 * the renderer's bounds.
 */
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.BrowsingWheel;
using Script.General.Managers;
using Script.POI;
using Script.Pov.IO;
using UnityEngine;
using VS.Interaction.SelectionSystem;

/// <summary>
///     An object stored in the 3D world
///     <see cref="Script.POI.VsPOI" />
/// </summary>
public abstract class PremiseBehaviour : MonoBehaviour
{
    [Tooltip("The 3D place where the selected premise will appear in \"big\"")]
    protected RoomManager m_roomManager;

    public List<ProjectFloor> ProjectFloors = new List<ProjectFloor>();


    public List<VsBaseItem> m_3DModelList { get; } = new List<VsBaseItem>();
    public List<VsPOI> m_POIList { get; } = new List<VsPOI>();

    public Bounds bounds;
    public SimpleBrowsingGroup group = new SimpleBrowsingGroup(null, "");

    public virtual void Start()
    {   
        //We get the room manager
        var instance = GlobalManager.Instance;
        m_roomManager = instance.RoomManager;

        group.SetName(name);
        
        var render = GetComponent<Renderer>();
        if (render)
        {
            //The collider should be attached to the room
            bounds = render.bounds;
        }
    }

    public bool Add(VsBaseItem item)
    {
        // A POI is first removed from the room it points to, then pointed at this one, so it ends
        // up listed in the new room.
        if (item is VsPOI poi)
        {
            //We transfer the POI to the room
            if (poi.Room)
                poi.Room.Remove(poi);
            poi.Room = this;

            m_POIList.Add(poi);
            return true;
        }

        // Model items are wrapped in a browsing delegate added to the group; any other item type
        // is rejected by returning false.
        if (item is RvDEItem rvde)
        {
            var browsingType = new VSBrowsingDelegate(group, item);
            group.AddChild(browsingType);
            m_3DModelList.Add(rvde);

            rvde.addRoom(this);
            return true;
        }

        return false;
    }

    public bool Remove(VsBaseItem item)
    {
        if (item is VsPOI poi)
        {
            // Returns true for any POI, even one not in this list, but clears its Room only when
            // it was actually listed.
            if (m_POIList.Remove(poi)) poi.Room = null;
            return true;
        }

        if (item is RvDEItem rvde)
        {
            var browsingTypingGroup = group.Children;
            VSBrowsingDelegate browsingDelegate = null;
            // The scan does not stop at a match, so if the item was wrapped more than once, only
            // the last matching delegate is removed.
            foreach (IVSBrowsingElement browsingElement in browsingTypingGroup)
            {
                // Browsing delegates and groups are always reference-equal, so ...
                if (browsingElement is VSBrowsingDelegate dele && dele.GetDelegate() == item)
                {
                    browsingDelegate = dele;
                }
            }

            if (browsingDelegate != null) browsingTypingGroup.Remove(browsingDelegate);

            rvde.removeRoom(this);
            return true;
        }

        return false;
    }

    //First list item is the floor that will be selected to be shown
    public ProjectFloor GetBestProjectFloor()
    {
        // An empty list yields null, so callers must handle a premise with no floor.
        if (ProjectFloors.Count > 0)
        {
            return ProjectFloors[0];
        }

        return null;
    }
}
