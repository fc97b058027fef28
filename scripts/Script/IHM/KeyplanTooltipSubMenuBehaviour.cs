/*
 * Turns the selection sub-menu API into a plan tooltip: the header goes to a Nova TextBlock, menu
 * actions all attach to the one teleport button, and two lists of name/value pairs become
 * collapsible sections built from m_informationListItem. An Animator folds or unfolds the panel by
 * playing states by name, and every instantiated list item is tracked in ListItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using VS.Util;
using TMPro;
using Nova;
using Script.Interaction.UI;

namespace Script.IHM
{
    public class KeyplanTooltipSubMenuBehaviour : SelectionSubMenuBehaviour
    {
        [SerializeField] private TextBlock m_novaHeader;
        [SerializeField] private TextMeshProUGUI m_novaStandardInfos;

        [SerializeField] private TextMeshProUGUI m_novaStandardAttributs;

        [SerializeField] private VRButton m_novaTeleportButton;
        
       [SerializeField] private Animator m_animator;
       
       [SerializeField] private Transform m_teleportTooltipHolder;
       
       [SerializeField] private Transform m_standardInformationContent;

       [SerializeField] private Transform m_standardAttributContent;

       [SerializeField] private GameObject m_informationListItem;

       private List<GameObject> ListItems = new List<GameObject>(); 
       
        private bool m_isFolded = true;
        
        
        // Check for Null object cause their existence in the project cause lot of bug if used post destroy
        protected override void Start()
        {
            // Start does not call the base Start; it only checks these two inherited references
            // and destroys this component when either is missing.
            if (!m_buttonPanelRectTransform)
            {
                Debug.LogError("[SelectionSubMenu] Start :: No button Panel referenced. It is mandatory to continue.");
                GameObjectUtil.Destroy(this);
            }

            if (!m_buttonPrefab)
            {
                Debug.LogError("[SelectionSubMenu] Start :: No button Prefab referenced. It is mandatory to continue.");
                GameObjectUtil.Destroy(this);
            }
        }


        /// <summary>
        /// No button is created: each call adds another listener to m_novaTeleportButton, so one
        /// click runs every action added so far, and the struct's other fields go unused.
        /// </summary>
        public override void AddButtonToList(CustomMenuableButton customMenuableButton)
        {
           UnityAction onClickAction = customMenuableButton.ActionOnClick;
           m_novaTeleportButton.onClick.AddListener(onClickAction);
        }

        //Simple header Information for TextMesh that display the Name of the desired tooltip
        public override void SetHeaderText(string text)
        {
            if (!m_novaHeader)
            {
                Debug.LogError("[Selection SubMenu] SetHeader :: Couldn't find an header.");
                return;
            }
            
            m_novaHeader.Text = text;
        }
        
        // Clone the Generic Text Prefab hierarchy to be perse there each time a tooltip is to be displayed
      public void SetStandardInfosText(List<ValueTuple<string, string>> standardInformation)
        {
            if (!m_standardInformationContent)
            {
                return;
            }
            CreateItems(standardInformation,"INFORMATIONS STANDARD",m_standardInformationContent);
        }

        public void SetStandardAttributsText(List<ValueTuple<string, string>> standardInformation)
        {
            if (!m_standardAttributContent)
            {
                return;
            }
            CreateItems(standardInformation,"ATTRIBUTS STANDARD",m_standardAttributContent);
        }

        public void CreateItems(List<ValueTuple<string, string>> information, string title, Transform content)
        {
            //doit etre pris depuis le prefab plutot que depuis la scene pour cause de probleme de premier plan
            GameObject go = Instantiate(m_informationListItem,content);
            // The first instance is the section header; each pair then gets its own hidden
            // instance, registered as one of the header's children.
            TooltipListItem headerItem = go.GetComponent<TooltipListItem>();
            ListItems.Add(go);
            
            headerItem.HasMoreInformation();
            headerItem.SetText(title);
            // Each call appends a new section, and sections from earlier calls stay under content.
            foreach (var item in information)
            {
                GameObject goChild = Instantiate(m_informationListItem,content);
                headerItem.AddItemToChildren(goChild);
                // Item1 and Item2 of each tuple are passed as the two SetText arguments.
                goChild.GetComponent<TooltipListItem>().SetText(item.Item1,item.Item2);
                goChild.SetActive(false);
                ListItems.Add(goChild);
            }

            headerItem.ExpandList();
        }
        // Permet de déplier et replier l'animator avec invisible fade in / out animation
      public void SwitchFleetingState()
        {
            if (!m_animator)
            {
                return;
            }

            // m_isFolded starts true, so the first call plays "Dépliage" and the next one plays
            // "Pliage".
            m_isFolded = !m_isFolded;
            m_animator.Play(m_isFolded ? "Pliage" : "Dépliage");
        }

      public void InitializeTeleportTooltip()
      {
          // Only activates the holder; nothing here deactivates it.
          m_teleportTooltipHolder.gameObject.SetActive(true);
      }



      private void OnDestroy()
      {
          // Only empties the tracking list; this method does not destroy the item GameObjects.
          ListItems.Clear();
      }
    }
}
