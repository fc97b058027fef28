using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Script.PointCloudDisplay
{
	/// <summary>
	/// This is the interface for regions.
	/// </summary>
	public interface IRvRegion : IEquatable<IRvRegion>
	{
		/// <summary>
		/// A static readonly representing the whole realm of the R-Tree, including outside of the R-Tree.
		/// </summary>
		public static readonly IRvRegion Everything = new EVERYTHING();
		
		/// <summary>
		/// A static readonly representing nothing, or an empty set. In no case is anything inside of this.
		/// </summary>
		public static readonly IRvRegion Nothing = new NOTHING();
		
		/// <summary>
		/// Determines the relation of this IRvRegion to the given RvBox.
		/// </summary>
		/// <param name="box">The RvBox to check against</param>
		/// <returns>An IntersectState determining the relationship.</returns>
		[NotNull]
		IntersectState Contains([NotNull] RvBox box);

		/// <summary>
		/// Performs a strict check to see if the given vector is inside this region.
		/// </summary>
		/// <param name="p">The vector to check again.</param>
		/// <returns>True if the point is inside of the region, false otherwise.</returns>
		bool Contains(Vector3 p);

		/// <summary>
		/// Converts this IRvRegion to a predicate of the given type.
		/// </summary>
		/// <returns></returns>
		sealed System.Predicate<IRvSpatialIndexingRecord> AsPredicate()
		{
			// A record counts as inside when its coordinates satisfy the point test.
			return Contains;
		}


		/// <summary>
		/// Performs a strict check to see if the given Spatial Indexing Record is inside of this region.
		/// </summary>
		/// <param name="r">The record to check with.</param>
		/// <returns>True if the record is inside the region, false otherwise.</returns>
		bool Contains (IRvSpatialIndexingRecord r)
		{
			return Contains(r.getCoords());
		}
	}

	/// <inheritdoc cref="IRvRegion"/>
	public class EVERYTHING : IRvRegion
	{
		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.RvBox)"/>
		public IntersectState Contains(RvBox box)
		{
			return IntersectState.Included;
		}

		/// <inheritdoc cref="IRvRegion.Contains(UnityEngine.Vector3)"/>
		public bool Contains(Vector3 p)
		{
			return true;
		}

		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.IRvSpatialIndexingRecord)"/>
		public bool Contains(IRvSpatialIndexingRecord r)
		{
			return true;
		}

		/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
		public bool Equals(IRvRegion other)
		{
			return other is EVERYTHING;
		}
	}

	/// <inheritdoc cref="IRvRegion"/>
	public class NOTHING : IRvRegion
	{
		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.RvBox)"/>
		public IntersectState Contains(RvBox box)
		{
			return IntersectState.Excluded;
		}

		/// <inheritdoc cref="IRvRegion.Contains(UnityEngine.Vector3)"/>
		public bool Contains(Vector3 p)
		{
			return false;
		}

		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.IRvSpatialIndexingRecord)"/>
		public bool Contains(IRvSpatialIndexingRecord r)
		{
			return false;
		}

		/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
		public bool Equals(IRvRegion other)
		{
			return other is NOTHING;
		}
	}

	/// <inheritdoc cref="IRvRegion"/>
	public class NOT : IRvRegion
	{
		/// <summary>
		/// The region being negated. Set once in the constructor.
		/// </summary>
		private IRvRegion m_in;

		/// <summary>
		/// Initialized the NOT region.
		/// </summary>
		/// <param name="inRegion">The internal region to negate.</param>
		public NOT(IRvRegion inRegion)
		{
			m_in = inRegion;
		}

		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.RvBox)"/>
		public IntersectState Contains(RvBox box)
		{
			var containsState = m_in.Contains(box);
			
			// Partially and Unknown stay the same under negation. Only the sure answers are
			// swapped.
			return containsState switch
			{
				IntersectState.Excluded => IntersectState.Included,
				IntersectState.Included => IntersectState.Excluded,
				IntersectState.Unknown => IntersectState.Unknown,
				IntersectState.Partially => IntersectState.Partially,
				_ => IntersectState.Unknown
			};
		}

		/// <inheritdoc cref="IRvRegion.Contains(UnityEngine.Vector3)"/>
		public bool Contains(Vector3 p)
		{
			return !m_in.Contains(p);
		}

		/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
		public bool Equals(IRvRegion other)
		{
			return other is NOT not && m_in.Equals(not.m_in);
		}
	}

	/// <inheritdoc cref="IRvRegion"/>
	public class AND : IRvRegion
	{
		private IRvRegion[] m_regions;

		/// <summary>
		/// Initializes the AND region as a list of subregions which all have to be true.
		/// </summary>
		/// <param name="regions">The list of subregions.</param>
		public AND(params IRvRegion[] regions)
		{
			// The array is stored as passed, not copied. With no regions, every box and point
			// counts as included.
			m_regions = regions;
		}

		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.RvBox)"/>
		public IntersectState Contains(RvBox box)
		{
			IntersectState result = IntersectState.Included;
            
			// The first Excluded short-circuits. Unknown results lower the Included result, as
			// Partially results do.
			foreach (var region in m_regions)
			{
				var state = region.Contains(box);
				switch (state)
				{
					case IntersectState.Unknown :
						result = state;
						break;

					case IntersectState.Excluded :
						return IntersectState.Excluded;
					
					case IntersectState.Partially :
						result = state;
						break;
				}
			}
            
			return result;
		}

		/// <inheritdoc cref="IRvRegion.Contains(UnityEngine.Vector3)"/>
		public bool Contains(Vector3 p)
		{
			foreach (var region in m_regions)
			{
				if (!region.Contains(p))
					return false;
			}
			return true;
		}
		
		/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
		public bool Equals(IRvRegion other)
		{
			// SequenceEqual makes the order of subregions matter, so AND(a,b) is not equal to
			// AND(b,a).
			return other is AND and && m_regions.SequenceEqual(and.m_regions);
		}
	}

	/// <inheritdoc cref="IRvRegion"/>
	public class OR : IRvRegion
	{
		private IRvRegion[] m_regions;

		/// <summary>
		/// Initializes the OR region as a list of subregions where any one of them can be true.
		/// </summary>
		/// <param name="regions">The list of subregions.</param>
		public OR(params IRvRegion[] regions)
		{
			// The array is stored as passed. With no regions, everything counts as excluded.
			m_regions = regions;
		}

		/// <inheritdoc cref="IRvRegion.Contains(Script.PointCloudDisplay.RvBox)"/>
		public IntersectState Contains(RvBox box)
		{
			IntersectState result = IntersectState.Excluded;

			// The first Included short-circuits. The answer stays Excluded unless some part is
			// Partially or Unknown.
			foreach (var region in m_regions)
			{
				var state = region.Contains(box);
				
				switch (state)
				{
					case IntersectState.Unknown :
						result = state;
						break;

					case IntersectState.Included :
						return IntersectState.Included;
					
					case IntersectState.Partially :
						result = state;
						break;
				}
			}

			return result;
		}

		/// <inheritdoc cref="IRvRegion.Contains(UnityEngine.Vector3)"/>
		public bool Contains(Vector3 p)
		{
			foreach (var region in m_regions)
			{
				if (region.Contains(p))
					return true;
			}
			return false;
		}
		
		/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
		public bool Equals(IRvRegion other)
		{
			// Like AND, equality depends on the order of subregions.
			return other is OR or && m_regions.SequenceEqual(or.m_regions);
		}
	}
}
