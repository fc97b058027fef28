/*
 * Rewrites the option labels of a dropdown with localized strings, using the TextMeshPro dropdown
 * if one is assigned and otherwise the legacy UI one. Each option is looked up by its position in
 * a key list from one configured table. The labels are refreshed on enable and on every locale
 * change unless specific-key mode is on; in that mode, callers set single labels through the
 * public method instead. After relabeling, the caption is copied from the selected option so the
 * visible text matches.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.Util;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using System.Collections.Generic;

public class LocalizeScrollbarOptions : MonoBehaviour
{
    /// <summary>
    /// Checked first, so when both dropdowns are assigned the legacy one is ignored.
    /// </summary>
    [SerializeField]
    private TMPro.TMP_Dropdown m_tmpDropDown = null;
    [SerializeField]
    private Dropdown m_dropDown = null;
    /// <summary>
    /// Paired by index with the dropdown options: key i labels option i, and the count must equal
    /// the option count.
    /// </summary>
    [SerializeField]
    private List<string> m_optionKeys = new List<string>();
    [SerializeField]
    private string m_localizationTable;
    /// <summary>
    /// When true, nothing is relabeled on enable or on a locale change.
    /// </summary>
    [SerializeField]
    private bool m_setSpecificKey = false;

    /// <summary>
    /// Subscribed once and removed only on destroy, so a locale change also reaches this component while it
    /// is disabled.
    /// </summary>
    private void Start()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale obj)
    {
        if( !m_setSpecificKey )
        {
            ChangeOptionLocal();
        }
    }

    private void OnEnable()
    {
        if( !m_setSpecificKey )
        {
            ChangeOptionLocal();
        }
    }

    /// <summary>
    /// A count mismatch logs an error and returns before any label is written. For example, 3 keys
    /// against 4 options leaves all 4 labels as they were.
    /// </summary>
    private void ChangeOptionLocal()
    {
        if(m_tmpDropDown)
        {
            if (m_optionKeys.Count != m_tmpDropDown.options.Count) { Debug.LogError("OptionsKeys is different from dropdown options number."); return; }
            for (int i = 0; i < m_optionKeys.Count; i++)
            {
                m_tmpDropDown.options[i].text = LocalizationUtil.GetLocalizedString(m_localizationTable, m_optionKeys[i]);
            }
            // The selected index indexes the options list, so it has to fall within that list.
            m_tmpDropDown.captionText.text = m_tmpDropDown.options[m_tmpDropDown.value].text;
        }
        else if(m_dropDown)
        {
            if (m_optionKeys.Count != m_dropDown.options.Count) { Debug.LogError("OptionsKeys is different from dropdown options number."); return; }
            for (int i = 0; i < m_optionKeys.Count; i++)
            {
                m_dropDown.options[i].text = LocalizationUtil.GetLocalizedString(m_localizationTable, m_optionKeys[i]);
            }
            m_dropDown.captionText.text = m_dropDown.options[m_dropDown.value].text;
        }
    }

    /// <summary>
    /// Uses the table passed in, not m_localizationTable. The loop visits every index but writes
    /// only the one equal to id. If id is outside the list, no label changes, but the caption is
    /// still refreshed.
    /// </summary>
    public void ChangeSpecificOptionLocal(string localizationTable, string key, int id)
    {
        if(m_tmpDropDown)
        {
            for (int i = 0; i < m_tmpDropDown.options.Count; i++)
            {
                if(i == id)
                {
                    m_tmpDropDown.options[i].text = LocalizationUtil.GetLocalizedString(localizationTable, key);
                }
            }
            m_tmpDropDown.captionText.text = m_tmpDropDown.options[m_tmpDropDown.value].text;
        }
        else if(m_dropDown)
        {
            for (int i = 0; i < m_dropDown.options.Count; i++)
            {
                if(i == id)
                {
                    m_dropDown.options[i].text = LocalizationUtil.GetLocalizedString(localizationTable, key);
                }
            }
            m_dropDown.captionText.text = m_dropDown.options[m_dropDown.value].text;
        }
    }
}
