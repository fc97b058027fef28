/*
 * Payload for LOCATOR blocks; it reads past its own contents without keeping them and provides no
 * value.
 */
using JetBrains.Annotations;
using ViSuSerializing;
using Object = UnityEngine.Object;

using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public class PackMslPayload : ProviderMslPayload<Object>
    {
        [CanBeNull] private HeavyMslPayload m_payloadHeavy;

        public PackMslPayload(long iMin, long iMax) : base(BlockType.LOCATOR, iMin, iMax)
        {
        }

        public PackMslPayload([NotNull] PackMslPayload pSrc) : base(pSrc)
        {
            // A copy does not take over the source's heavy-payload link.
            m_payloadHeavy = null;
        }

        public override string GetType()
        {
            return "LOCPACK";
        }

        public override Object GetValue()
        {
            return null;
        }


        protected override bool SerializePayload(BinaryReaderFromJava dis)
        {
            if (!base.SerializePayload(dis)) return false;

            // An Int32 and a string follow the base content; both are read only to move the stream
            // forward.
            dis.ReadInt32();
            dis.ReadString();
            return true;
        }
    }
}
