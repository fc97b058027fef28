/*
 * Session record for a light: a snapshot of an APILight's transform and settings. It writes and
 * reads the snapshot in a versioned binary layout and rebuilds the light by instantiating the
 * APILight prefab and filling it. Writing first refreshes the snapshot from the live light while
 * it still exists. Reading accepts only version "1.0". Filling a GameObject binds the component
 * and the record to each other, registers the component with the API manager, and requests a
 * vignette except for formation data.
 */
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Util;
using Valve.VR.InteractionSystem;
using UnityEngine;
using ViSuSerializing;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class RvDELightItem : RvDEItemAPI
    {
        public const int CLASS_ID = 2010;

        /// <summary>
        /// Written first by writeBinarySpecificData and compared first by readBinarySpecificData.
        /// </summary>
        private const string CURRENT_VERSION = "1.0";

        private const string TYPE_IDENTIFIER = "LightItem";
        

        private APILight m_light;

        private bool m_isMiniatureIcon;

        private Vector3 m_position;

        private Vector3 m_rotation;

        private string m_description = "";

        private LightType m_lightType;

        private Color m_lightColor;

        private float m_lightIntensity;

        private float m_lightMaxDistance;

        private float m_lightFov;

        /// <summary>
        /// The copy keeps the same light reference, uuid and original API id. The data type and
        /// whether to keep the source id come from the caller.
        /// </summary>
        public RvDELightItem(RvDELightItem originalLight, bool keepSourceApiId = true,
            Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType dataType = Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.User)
        {
            m_light = originalLight.m_light;
            Name = originalLight.Name;
            m_position = originalLight.m_position;
            m_rotation = originalLight.m_rotation;
            m_apiOriginalId = originalLight.m_apiOriginalId;
            m_appState = originalLight.m_appState;
            m_uuid = originalLight.m_uuid;
            m_description = originalLight.m_description;
            m_lightType = originalLight.m_lightType;
            m_lightColor = originalLight.m_lightColor;
            m_lightIntensity = originalLight.m_lightIntensity;
            m_lightMaxDistance = originalLight.m_lightMaxDistance;
            m_lightFov = originalLight.m_lightFov;
            m_itemDataType = dataType;
            m_keepSourceApiId = keepSourceApiId;
        }

        /// <summary>
        /// Only the name, transform, id and state are taken here; the light settings are read from
        /// the live light at write time.
        /// </summary>
        public RvDELightItem(APILight light)
        {
            m_light = light;
            Name = m_light.name;
            m_position = m_light.transform.position;
            m_rotation = m_light.transform.rotation.eulerAngles;
            m_apiOriginalId = m_light.ID;
            m_appState = (byte) m_light.GetAppState();

            CreateNewUuid();
        }

        /// <summary>
        /// Leaves every field at its default until readBinarySpecificData fills it.
        /// </summary>
        public RvDELightItem()
        {
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }
        public override string type() => TYPE_IDENTIFIER;
        
        public override APIObjectType GetApiObjectType()
        {
            return APIObjectType.Light;
        }

        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
            APILight apiComponent = toSet.GetComponent<APILight>();
            m_light = apiComponent;
            apiComponent.Item = this;
            apiComponent.Rename(Name);
            apiComponent.SetId(m_apiOriginalId);
            apiComponent.SetAppState(m_appState);
            apiComponent.Description = m_description;
            apiComponent.IsMiniatureIcon = m_isMiniatureIcon;
            apiComponent.Color = m_lightColor;
            apiComponent.LightType = m_lightType;
            apiComponent.Intensity = m_lightIntensity;
            apiComponent.MaxDistance = m_lightMaxDistance;
            apiComponent.Fov = m_lightFov;
            toSet.transform.position = m_position;
            toSet.transform.rotation = Quaternion.Euler(m_rotation);
            
            // A record that does not keep the source id is registered once as a new formation
            // object. The flag is then set, so any later fill registers as a previous object.
            if (!m_keepSourceApiId)
            {
                GlobalManager.Instance.APIManager.RegisterNewlyAddedFormationObject(this, apiComponent);
                m_keepSourceApiId = true;
            }
            else
                GlobalManager.Instance.APIManager.RegisterPreviousObject(apiComponent);
            
            // No vignette is requested for formation data.
            if(m_itemDataType != Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.Formation)
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new Vignettes.GameObjectHolderForVignette(toSet));

            OnEndFullyCreating?.Invoke();
        }
        

        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            return GameObject.Instantiate(GlobalManager.Instance.GetResources().APILight);
        }

        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, AnalyzingTools.Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            // Fields must be read in exactly the order writeBinarySpecificData writes them.
            string version = dis.ReadString();
            // For any other version only the version string is consumed, and the fields keep their
            // current values.
            if (version == CURRENT_VERSION)
            {
                m_position = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
                m_rotation = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
                m_description = dis.ReadString();
                m_apiOriginalId = dis.ReadInt64();
                m_appState = dis.ReadByte();
                m_uuid = dis.ReadString();
                m_itemDataType = (Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType)dis.ReadByte();
                m_isMiniatureIcon = dis.ReadBoolean();
                m_lightColor = dis.ReadColor().ToUnity();
                m_lightType = (LightType) dis.ReadByte();
                m_lightIntensity = dis.ReadSingle();
                m_lightMaxDistance = dis.ReadSingle();
                m_lightFov = dis.ReadSingle();
            }
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
        {
            int totalWrittenBytes = 0;
            totalWrittenBytes += w.Write(CURRENT_VERSION);
            // Unity's null check skips the refresh once the light has been destroyed, so the last
            // snapshot is written instead.
            if (m_light)
            {
                m_position = m_light.transform.position;
                m_rotation = m_light.transform.rotation.eulerAngles;
                m_description = m_light.Description;
                m_lightColor = m_light.Color;
                m_lightType = m_light.LightType;
                m_lightIntensity = m_light.Intensity;
                m_lightMaxDistance = m_light.MaxDistance;
                m_isMiniatureIcon = m_light.IsMiniatureIcon;
                // Field of view is refreshed only for spot lights; other types write the value
                // already held.
                if(m_lightType == LightType.Spot)
                    m_lightFov = m_light.Fov;
                m_appState = (byte) m_light.GetAppState();
            }
            totalWrittenBytes += w.Write(m_position.ToSystem());
            totalWrittenBytes += w.Write(m_rotation.ToSystem());
            totalWrittenBytes += w.Write(m_description);
            totalWrittenBytes += w.Write(m_apiOriginalId);
            totalWrittenBytes += w.Write(m_appState);
            totalWrittenBytes += w.Write(m_uuid);
            totalWrittenBytes += w.Write((byte) m_itemDataType);
            totalWrittenBytes += w.Write(m_isMiniatureIcon);
            totalWrittenBytes += w.Write(m_lightColor.ToSystem());
            totalWrittenBytes += w.Write((byte) m_lightType);
            totalWrittenBytes += w.Write(m_lightIntensity);
            totalWrittenBytes += w.Write(m_lightMaxDistance);
            totalWrittenBytes += w.Write(m_lightFov);

            // Returns the sum of the byte counts reported by each Write.
            return totalWrittenBytes;
        }
        
        /// <summary>
        ///     Get the gameobject associated with the light
        /// </summary>
        /// <returns></returns>
        public override GameObject GetGameObject()
        {
            // Returns null for a light Unity has destroyed as well as for a missing one.
            return m_light ? m_light?.gameObject : null;
        }
    }
}
