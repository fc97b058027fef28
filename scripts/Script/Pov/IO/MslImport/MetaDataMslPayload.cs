/*
 * Marks an MSL block as metadata with a fixed META_DATA type, optionally over a byte range.
 * Cloning goes through the private copy constructor.
 */
using RvBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
	public class MetaDataMslPayload : MslPayload
	{
		public MetaDataMslPayload() {}
		public MetaDataMslPayload(RvUtil.LongRange rangePayload) : base(rangePayload) {}

		MetaDataMslPayload(MetaDataMslPayload pSrc) : base(pSrc) {}

		protected override MslPayload CloneSelf()
		{
			return new MetaDataMslPayload(this);
		}

		public override RvBlockType.BlockType GetBlockType() {return RvBlockType.BlockType.META_DATA;}
	}

}
