using System.Collections.Generic;
using Script.Serialization.Objects;
using UnityEngine;
using Script._3DModelDisplay.VsImportItem;
using TMPro;
using UnityEngine.Events;
using VS;

using Valve.VR.InteractionSystem;

namespace Script.Tools.InfobulleNova
{
    /// <summary>
    /// Classe gérant les instances présentent dans la liste d'état de l'item 3D
    /// </summary>
    public class ItemStateInstance : MonoBehaviour
    {
        /// <summary>
        /// Exposes the saved state's list directly, so callers see later changes to it.
        /// </summary>
        public List<(int index, VsImportItem.VsItemState state)> ItemStates => m_itemStates.States;

        [SerializeField]
        private TextMeshProUGUI m_textMeshProUGUI;

        private IVSBrowsingElement m_element;
        
        private VsImportItem.SavedState m_itemStates;
        
        private VsImportItem m_importItem;

        private ItemStatesDisplayer m_itemStatesDisplayer;

        public UnityEvent<ItemStateInstance> OnDestroy;
        public UnityEvent<ItemStateInstance> OnApply;

        /// <summary>
        /// Nom associé à l'instance
        /// </summary>
        public string StateName { get; private set; }

        /// <summary>
        /// Initialisation de l'instance
        /// </summary>
        /// <param name="itemStatesDisplayer"></param>
        /// <param name="itemStates"></param>
        /// <param name="element"></param>
        /// <param name="importItem"></param>
        public void Initialize(ItemStatesDisplayer itemStatesDisplayer,
            VsImportItem.SavedState itemStates, IVSBrowsingElement element,
            VsImportItem importItem)
        {
            m_itemStatesDisplayer = itemStatesDisplayer;
            m_importItem = importItem;
            m_element = element;
            m_itemStates = itemStates;
        }

        /// <summary>
        /// Set le nom associé à l'instance automatiquement
        /// </summary>
        /// <param name="savedStateName"></param>
        public void SetName(string savedStateName)
        {
            StateName = savedStateName;
            m_textMeshProUGUI.SetText(savedStateName);
            // The text, the StateName and the GameObject name are kept equal.
            name = savedStateName;
        }

        /// <summary>
        /// Set le nom associé à l'instance par défaut
        /// </summary>
        /// <param name="i"></param>
        public void SetDefaultNameIndex(int i)
        {
            // Default names come from the state's index, e.g. index 3 gives whatever
            // GetDefaultName returns for 3.
            var defaultName = VsImportItem.SavedState.GetDefaultName(i);
            StateName = defaultName;

            SetName(defaultName);
        }

        //// Evenement InfoBulle (ces méthodes sont appellées par un appui sur un bouton)

        public void AskDestroyState()
        {
            m_itemStatesDisplayer.OnClickDestroyState(this);
        }

        public void AskApplyState()
        {
            m_itemStatesDisplayer.OnClickApplyState(this);
        }

        /// <summary>
        /// Supprime l'état et l'instance
        /// </summary>
        public void DestroyState()
        {
            // Removes the saved state from the item before raising OnDestroy, so listeners see the
            // state already gone.
            m_importItem.RemoveSavedState(m_element, m_itemStates);
            
            OnDestroy?.Invoke(this);
        }

        /// <summary>
        /// Applique l'état aux objets ciblés
        /// </summary>
        public void ApplyState()
        {
            // Applies the saved state to the targeted objects before raising OnApply.
            m_importItem.ApplySavedState(m_element, m_itemStates);
            
            OnApply?.Invoke(this);
        }

        public void AskEditSavedState()
        {
            m_itemStatesDisplayer.OnClickEditState(this);
        }
    }
}
