/*
 * Defines a training hazard item that sends socket signal messages. Its activation signal id is
 * sent on activation and its deactivation id on deactivation; an empty id sends nothing and
 * returns false. It is saved to and loaded from the binary format as six strings in a fixed order.
 * Copies keep the same Uuid.
 */
using System;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.Interfaces;
using ViSuSerializing;
using WebSocketSharp;

namespace Script.Formation.Data.Aleas
{
    public class RvAleaSignalItem : RvDEItem, IRvAleaItem, IItemVignettable
    {
        /// <summary>
        /// Returned by getClassId to tag this item type in the binary stream.
        /// </summary>
        public const int CLASS_ID = 2014;
        private const string CURRENT_VERSION = "1.0";
        private const string TYPE_IDENTIFIER = "AleaSignal";

        public RvDEItem RvItem => this;
        public string Description { get; private set; }
        /// <summary>
        /// Empty by default, so an item without a configured signal does nothing when activated.
        /// </summary>
        public string SignalActivationId { get; private set; } = "";
        public string SignalDeactivationId { get; private set; } = "";
        public string Version { get; private set; }
        public string Uuid { get; private set; }
        public FormationData FormationDataInUse { get; private set; }

        public static RvAleaSignalItem CreateNew()
        {
            // Passes an empty description and empty signal ids; a fresh Uuid and the current
            // version come from the constructor.
            return new RvAleaSignalItem("Alea Signal", "", "", "");
        }

        /// <summary>
        /// Leaves Version, Uuid and Description null until readBinarySpecificData fills them.
        /// </summary>
        public RvAleaSignalItem()
        {
        }

        public RvAleaSignalItem(string name, string description, string signalActivationId, string signalDeactivationId)
        {
            Name = name;
            Description = description;
            Version = CURRENT_VERSION;
            Uuid = Guid.NewGuid().ToString();
            SignalActivationId = signalActivationId;
            SignalDeactivationId = signalDeactivationId;
        }

        /// <summary>
        /// Keeps the given version and Uuid instead of generating new ones, which is what Duplicate
        /// relies on.
        /// </summary>
        public RvAleaSignalItem(string name, string description, string version, string uuid,
            String signalActivationId, string signalDeactivationId)
        {
            Name = name;
            Description = description;
            Version = version;
            Uuid = uuid;
            SignalActivationId = signalActivationId;
            SignalDeactivationId = signalDeactivationId;
        }

        public IRvAleaItem Duplicate()
        {
            // The copy shares this item's Uuid, so it is not distinguishable from the original by
            // Uuid.
            return new RvAleaSignalItem(Name, Description, Version, Uuid, SignalActivationId, SignalDeactivationId);
        }

        /// <summary>
        /// Version and Uuid are left unchanged.
        /// </summary>
        public void ModifyParameters(string name, string description, string signalBeginId, string signalEndId)
        {
            Name = name;
            Description = description;
            SignalActivationId = signalBeginId;
            SignalDeactivationId = signalEndId;
        }

        public override void FillGameObjectFor(VSDisplayContext theRepresentation, UnityEngine.GameObject toSet)
        {
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format,
            bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            // The read order must match writeBinarySpecificData exactly, since the fields are
            // plain consecutive strings.
            Version = dis.ReadString();
            Name = dis.ReadString();
            Uuid = dis.ReadString();
            Description = dis.ReadString();
            SignalActivationId = dis.ReadString();
            SignalDeactivationId = dis.ReadString();
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            int writeNum = 0;
            // The constant is written, not the Version property, so a loaded item is saved again
            // with the current version string.
            writeNum += w.Write(CURRENT_VERSION);
            writeNum += w.Write(Name);
            writeNum += w.Write(Uuid);
            writeNum += w.Write(Description);
            writeNum += w.Write(SignalActivationId);
            writeNum += w.Write(SignalDeactivationId);
            return writeNum;
        }

        public void SetFormationDataInUse(FormationData formationData)
        {
            FormationDataInUse = formationData;
        }

        public void InitializeReference()
        {
        }

        public bool OnActivation()
        {
            // Null or empty ids are both skipped, and false tells the caller nothing was sent.
            if (!SignalActivationId.IsNullOrEmpty())
            {
                Script.General.Managers.GlobalManager.Instance.APIManager.SocketSendMessage(new SignalMessage(SignalActivationId));
                return true;
            }

            return false;
        }

        public bool OnDeactivation()
        {
            if (!SignalDeactivationId.IsNullOrEmpty())
            {
                Script.General.Managers.GlobalManager.Instance.APIManager.SocketSendMessage(new SignalMessage(SignalDeactivationId));
                return true;
            }

            return false;
        }

        public void Reset()
        {
            // nothing to reset
        }
    }
}
