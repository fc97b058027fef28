using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;

namespace Script.Avatars.SteamVrOverride
{
    /// <summary>
    /// We use a custom skeleton poser, because we don't always want to use SteamVR. We must use a custom implementation. Also
    /// for now it won't move at all. We can address this concern in the future.
    /// In addition to that, we need to be able to access the avatar's game object, in order to access the avatars based on
    /// the user's avatar game object.
    /// </summary>
    public class VsSteamVrSkeletonPoser : SteamVR_Skeleton_Poser {

        /// <summary>
        /// All paths are relative from the StreamingAsset's path. For example Images/MyImage.png
        /// </summary>
        public string AvatarPath => m_avatarPath;
        
        /// <summary>
        /// Relative to StreamingAssets.
        /// </summary>
        [SerializeField] 
        private string m_avatarPath = "";

        [SerializeField]
        private List<string> m_predefinedAvatarsPaths = new();

        /// <summary>
        /// This should be always just a reference to an already existing game object.
        /// </summary>
        public GameObject CurrentAvatar => m_currentAvatar;
        
        /// <summary>
        /// Refers to an existing avatar object. This poser does not create or destroy it.
        /// </summary>
        [SerializeField]
        private GameObject m_currentAvatar;

        private UnityAction m_actionOnAvatarLoaded;
        
        public Vector3 test;
        
        
        protected override void Awake() {
            base.Awake();
        }
    }
}
