/*
 * Pairs a node index with a float value; both fields are assembly-internal.
 */
namespace Script.PointCloudDisplay
{
	public struct Score
	{
		internal int nodeIndex;
		internal float value;
	}
}
