using Script.General.Managers;
using Script.PointCloudDisplay.Context;
using Script.Pov.IO;
using System.Linq;
using UnityEngine;

public class WhiteRoomCloudMiniature : MonoBehaviour
{
	private void Start()
	{
		// Without a loaded project there is no cloud or tour to place, so nothing is created.
		if (!GlobalManager.Instance.GetLoadedProject()) return;
		var context = GlobalManager.Instance.PointcloudManager.CreateOctreeContext(null, ScoringContext.ScoringContextType.Miniature);
		var holder = context.Holder.Main;
		holder.parent = transform;
		// First() throws if the project has no floors.
		var floor = GlobalManager.Instance.TourManager.ProjectPovRoot.GetAllPlanchers().First();
		var cloudBounds = context.OctreeContext.GetOctree().getOctreeBoundingBox().ToBounds(false);
		// Place the floor 0 at y = 0.
		var floorOffset = (cloudBounds.center.y - floor.AltitudeRange.Item2) * Vector3.up;
		// The cloud's bounding box is centred on the holder's origin across, and the first floor's
		// lowest altitude ends up at local y = 0.
		holder.localPosition = -(cloudBounds.center - floorOffset);
		holder.localRotation = Quaternion.identity;
		holder.localScale = Vector3.one;
	}
}
