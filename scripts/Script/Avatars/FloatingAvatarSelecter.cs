/*
 * Main-menu avatar preview that checks every frame how far the player's headset is. It destroys
 * its own GameObject once that distance is greater than the set limit, and clears the shown
 * preview when an avatar is instantiated.
 */
using UnityEngine;
using VS.Util;

namespace Script.Avatars
{
    public class FloatingAvatarSelecter : AvatarReadyPlayerMeMainMenuBehaviour
    {
        [SerializeField] private float m_maxDistanceWithPlayerBeforeDestroying = 4f;

        public void Destroy()
        {
            GameObjectUtil.Destroy(gameObject);
        }

        private void Update()
        {
            // With the default of 4 units, a headset 4.5 units away removes the preview in the
            // same frame.
            if (Vector3.Distance(transform.position, VSPlayer.Instance.hmdTransform.position) >
                m_maxDistanceWithPlayerBeforeDestroying) Destroy();
        }

        protected override void OnAvatarInstantiation(GameObject avatarGo, ReadyPlayerMe.AvatarMetadata metaData)
        {
            ClearDisplayedPreview();
        }
    }
}
