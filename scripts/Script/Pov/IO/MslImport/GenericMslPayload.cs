/*
 * Describes one MSL data block whose block type is chosen per instance rather than fixed by the
 * class. Every constructor funnels into the start/end one, which passes the range to the base and
 * records the type. CloneSelf copies both through the copy constructor.
 */
using ViSuSerializing;
using RvBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
	public class GenericMslPayload : MslPayload
	{
		//------------- Private components.
		private RvBlockType.BlockType m_eBlock;

		//------------- Public methods.
		public GenericMslPayload(RvBlockType.BlockType eBlock)
			: this(eBlock, 0, 0)
		{}

		/// <summary>
		/// With only a type given, the range defaults to start 0 and end 0.
		/// </summary>
		public GenericMslPayload(RvBlockType.BlockType eBlock, 
		                         long iStart,
		                         long iEnd)
			: base(iStart, iEnd)
		{
			SetBlockType(eBlock);
		}
		
		/// <summary>
		/// The range's min becomes the start and its max the end, so a LongRange of 10..40 gives
		/// start 10 and end 40.
		/// </summary>
		public GenericMslPayload(RvBlockType.BlockType blockType, RvUtil.LongRange rangePayload) : this (blockType, rangePayload.min(), rangePayload.max())
		{}

		public GenericMslPayload(GenericMslPayload pSrc)
			: base(pSrc)
		{
			m_eBlock = pSrc.m_eBlock;
		}

		protected override MslPayload CloneSelf()
		{ 
			return new GenericMslPayload(this);
		}

		/// <summary>
		/// Accepts any value and always reports true.
		/// </summary>
		public bool SetBlockType(RvBlockType.BlockType eBlock)
		{
			m_eBlock = eBlock;
			return true;
		}
		public override RvBlockType.BlockType GetBlockType(){return m_eBlock;}
	} 

}
