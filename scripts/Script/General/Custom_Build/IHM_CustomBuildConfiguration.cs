/*
 * An asset listing the product configurations available for custom builds, plus a runtime reader
 * for the selected product. At runtime the selection is read as a JSON TextAsset from Resources
 * and deserialised with JsonUtility into one CustomProductConfiguration. A missing or empty asset
 * is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using WebSocketSharp;


namespace Script.General.Custom_Build
{
    [CreateAssetMenu(fileName = "BuildConfiguration", menuName = "ScriptableObjects/CustomBuildConfiguration", order = 6)]
    public class CustomBuildConfiguration : ScriptableObject
    {
        [SerializeField] private List<CustomProductConfiguration> m_products;

        public List<CustomProductConfiguration> Products => m_products;

        public CustomProductConfiguration GetProductByIndex(int i)
        {
            // Indexes the list directly, so an out-of-range index throws.
            return m_products[i];
        }

        /// <summary>
        /// The saving path starts with "/Resources/" and includes ".json". The loading path is
        /// relative to Resources and has no extension, as Resources.Load expects.
        /// </summary>
        public static readonly string SAVING_USED_CONFIGURATION_PATH = "/Resources/BuildConfiguration/SelectedConfiguration.json";
        public static readonly string LOADING_USED_CONFIGURATION_PATH = "BuildConfiguration/SelectedConfiguration";

        public static CustomProductConfiguration GetSelectedProductConfigurationRuntime()
        {
            TextAsset loadedData =  Resources.Load<TextAsset>(LOADING_USED_CONFIGURATION_PATH);

            if (!loadedData || loadedData.text.IsNullOrEmpty())
            {
                Debug.LogError("CustomBuildConfiguration :: Error while trying to read from resources as TextAsset.");
                return null;
            }
            
            // JsonUtility matches JSON keys to the serialized field names, such as m_name and
            // m_scenesToBuild.
            return  JsonUtility.FromJson<CustomProductConfiguration>(loadedData.text);
        }
    }

    [System.Serializable]
    public class CustomProductConfiguration
    {
        [SerializeField] private string m_name;
        [SerializeField] private List<string> m_scenesToBuild;
        [SerializeField] private string m_mainScene;
        [SerializeField] private bool m_hasTrialPolicy;
        [SerializeField] private string m_licenseProductId;
        [SerializeField] private string m_licenseProductData;

        public string Name => m_name;
        public List<string> Scenes => m_scenesToBuild;

        public string MainScene => m_mainScene;
        public string LicenseProductData => m_licenseProductData;

        public string LicenseProductId => m_licenseProductId;

        public bool HasTrialPolicy => m_hasTrialPolicy;
        
        public string GetSceneAtIndex(int i)
        {
            return m_scenesToBuild[i];
        }

        /// <summary>
        /// Returns the product name, which is null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }
    }
}
