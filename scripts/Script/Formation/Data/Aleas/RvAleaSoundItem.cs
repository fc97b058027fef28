/*
 * Defines a training hazard item that drives an audio source found by id in the formation's
 * workspace. Activation locks the source and applies the activation status. Deactivation and Reset
 * apply the deactivation status and unlock it. The name, Uuid, description, source id and both
 * statuses are saved in binary form; the clip indexes are not.
 */
using System;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.Interfaces;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using ViSuSerializing;

namespace Script.Formation.Data.Aleas
{
    public class RvAleaSoundItem : RvDEItem, IRvAleaItem, IItemVignettable
    {
        public const int CLASS_ID = 2015;
        private const string CURRENT_VERSION = "1.0";
        private const string TYPE_IDENTIFIER = "AleaSound";

        public RvDEItem RvItem => this;

        /// <summary>
        /// These indexes start at int.MinValue and are set only by the full constructor. They are
        /// neither written nor read, so a loaded item keeps int.MinValue.
        /// </summary>
        public int AudioClipIndexOnActivation { get; private set; } = int.MinValue;
        public int AudioClipIndexOnDeactivate { get; private set; } = int.MinValue;
        public SoundActivationStatus SoundStatusOnActivation { get; private set; } = SoundActivationStatus.PLAY;
        public SoundActivationStatus SoundStatusOnDeactivation { get; private set; } = SoundActivationStatus.STOP;
        public string Description { get; private set; }
        public string Version { get; private set; }
        public string Uuid { get; private set; }
        public FormationData FormationDataInUse { get; private set; }
        public long AudioSourceId { get; private set; }

        public static RvAleaSoundItem CreateNew()
        {
            // A new item has source id Int64.MinValue, plays on activation and stops on
            // deactivation.
            return new RvAleaSoundItem("Alea Sound", "", Int64.MinValue, SoundActivationStatus.PLAY,
                SoundActivationStatus.STOP);
        }

        /// <summary>
        /// Leaves the strings null and the source id 0 until readBinarySpecificData fills them.
        /// </summary>
        public RvAleaSoundItem()
        {
        }

        public RvAleaSoundItem(string name, string description, long audioSourceId,
            SoundActivationStatus soundStatusOnActivation, SoundActivationStatus soundStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            AudioSourceId = audioSourceId;
            Version = CURRENT_VERSION;
            Uuid = Guid.NewGuid().ToString();
            SoundStatusOnActivation = soundStatusOnActivation;
            SoundStatusOnDeactivation = soundStatusOnDeactivation;
        }

        public RvAleaSoundItem(string name, string description, string version, string uuid, long audioSourceId,
            int indexAudioClipIndexOnActivation, int indexAudioClipIndexOnDeactivate,
            SoundActivationStatus soundStatusOnActivation, SoundActivationStatus soundStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            Version = version;
            Uuid = uuid;
            AudioSourceId = audioSourceId;
            AudioClipIndexOnActivation = indexAudioClipIndexOnActivation;
            AudioClipIndexOnDeactivate = indexAudioClipIndexOnDeactivate;
            SoundStatusOnActivation = soundStatusOnActivation;
            SoundStatusOnDeactivation = soundStatusOnDeactivation;
        }

        public IRvAleaItem Duplicate()
        {
            // Keeps the Uuid and clip indexes, so the copy is identical to this item.
            return new RvAleaSoundItem(Name, Description, Version, Uuid, AudioSourceId, AudioClipIndexOnActivation,
                AudioClipIndexOnDeactivate, SoundStatusOnActivation, SoundStatusOnDeactivation);
        }

        /// <summary>
        /// Clip indexes, Version and Uuid are left unchanged.
        /// </summary>
        public void ModifyParameters(string name, string description, long audioSourceId,
            SoundActivationStatus soundStatusOnActivation, SoundActivationStatus soundStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            AudioSourceId = audioSourceId;
            SoundStatusOnActivation = soundStatusOnActivation;
            SoundStatusOnDeactivation = soundStatusOnDeactivation;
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
            // Same order as writeBinarySpecificData. Each status is read as one byte and cast back
            // to the enum.
            Version = dis.ReadString();
            Name = dis.ReadString();
            Uuid = dis.ReadString();
            Description = dis.ReadString();
            AudioSourceId = dis.ReadInt64();
            SoundStatusOnActivation = (SoundActivationStatus) dis.ReadByte();
            SoundStatusOnDeactivation = (SoundActivationStatus) dis.ReadByte();
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            int writeNum = 0;
            // The constant is written instead of the Version property. The two statuses are stored
            // as single bytes, so their enum values must fit in 0–255.
            writeNum += w.Write(CURRENT_VERSION);
            writeNum += w.Write(Name);
            writeNum += w.Write(Uuid);
            writeNum += w.Write(Description);
            writeNum += w.Write(AudioSourceId);
            writeNum += w.Write((byte) SoundStatusOnActivation);
            writeNum += w.Write((byte) SoundStatusOnDeactivation);

            return writeNum;
        }

        public void SetFormationDataInUse(FormationData formationData)
        {
            FormationDataInUse = formationData;
        }

        public void InitializeReference()
        {
        }

        /// <summary>
        /// Requires SetFormationDataInUse to have been called, since there is no null check here,
        /// unlike in Reset.
        /// </summary>
        public bool OnActivation()
        {
            if (!FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(
                    this.AudioSourceId, out APISavableObject apiSavableObject))
            {
                // An id absent from the workspace returns false without logging.
                return false;
            }

            // Logs and fails when the stored object is falsy or not an AudioSourceObjectBehaviour.
            if (
                !apiSavableObject ||
                !(apiSavableObject is AudioSourceObjectBehaviour audioSource)
            )
            {
                UnityEngine.Debug.LogError("Error");
                return false;
            }

            // The source is locked before its status is applied. OnDeactivation does the reverse
            // order: status first, then unlock.
            audioSource.LockModification(true);
            audioSource.SetActivationStatus(this.SoundStatusOnActivation, true);
            return true;
        }

        public bool OnDeactivation()
        {
            if (!FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(
                    this.AudioSourceId, out APISavableObject apiSavableObject))
            {
                return false;
            }

            if (
                !apiSavableObject ||
                !(apiSavableObject is AudioSourceObjectBehaviour audioSource)
            )
            {
                UnityEngine.Debug.LogError("Error");
                return false;
            }

            audioSource.SetActivationStatus(this.SoundStatusOnDeactivation, true);
            audioSource.LockModification(false);
            return true;
        }

        public void Reset()
        {
            // Unlike OnDeactivation, Reset tolerates a missing formation, id or object silently
            // and returns nothing.
            if (FormationDataInUse == null)
            {
                return;
            }

            if (!FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(
                    this.AudioSourceId, out APISavableObject apiSavableObject))
            {
                return;
            }

            if (
                !apiSavableObject ||
                !(apiSavableObject is AudioSourceObjectBehaviour audioSource)
            )
            {
                return;
            }

            // Leaves the source in the same state as OnDeactivation: deactivation status applied
            // and unlocked.
            audioSource.SetActivationStatus(this.SoundStatusOnDeactivation, true);
            audioSource.LockModification(false);
        }
    }
}
