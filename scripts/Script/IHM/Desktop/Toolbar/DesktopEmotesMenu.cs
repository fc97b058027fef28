using System.Collections.Generic;
using Script.Avatars;
using UnityEngine;

namespace Script.IHM.Desktop.Toolbar
{
    /// <summary>
    /// The desktop emotes menu: one DesktopEmoteItem button for each emote of the emotes asset.
    /// Its list is also where the clip a distant user plays is found by name.
    /// </summary>
    public class DesktopEmotesMenu : MonoBehaviour
    {
        /// <summary> The animator trigger that plays the clip put in the "Emote" slot. </summary>
        public const string Emote = "Emote";

        public static List<EmoteStruct> Emotes { get; private set; }

        [SerializeField] private EmotesResources m_emotesResources;
        [SerializeField] private DesktopEmoteItem m_emoteItemPrefab;
        [SerializeField] private Transform m_itemsHolder;

        private void Awake()
        {
            Emotes = m_emotesResources ? m_emotesResources.Emotes : new List<EmoteStruct>();
            if (!m_emoteItemPrefab)
                return;
            foreach (EmoteStruct emote in Emotes)
                Instantiate(m_emoteItemPrefab, m_itemsHolder ? m_itemsHolder : transform).Initialize(emote);
        }
    }
}
