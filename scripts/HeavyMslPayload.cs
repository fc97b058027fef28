/*
 * Subtype of MslPayload whose clones keep the HeavyMslPayload type through the copy constructor,
 * and which reports ALLNODE_DATA as its block type.
 */
using Script.Pov.IO.MslImport;

public class HeavyMslPayload : MslPayload
{
    public HeavyMslPayload()
    {
    }

    public HeavyMslPayload(RvUtil.LongRange rangePayload) : base(rangePayload)
    {
    }

    public HeavyMslPayload(HeavyMslPayload pSrc) : base(pSrc)
    {
    }

    protected override MslPayload CloneSelf()
    {
        return new HeavyMslPayload(this);
    }

    public override RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType GetBlockType()
    {
        return RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_DATA;
    }
}
