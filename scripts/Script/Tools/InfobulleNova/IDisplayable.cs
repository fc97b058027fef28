/*
 * Contract for items that describe themselves as text: a name, a group name and comments as
 * strings, standard and advanced details as lists of string pairs, plus an editable flag;
 * IModelDisplayable adds a header and a description.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public interface IDisplayable
    {
        /// <summary>
        /// Get the name of this item.
        /// </summary>
        public string GetName();

        public List<(string, string)> GetStandardInfo();
        
        public List<(string, string)> GetStandardAttributes();

        public string GetAdvancedInfo();
        
        public List<(string, string)> GetAdvancedAttributes();

        public string GetComments();
        
        public string GetGroupName();

        public bool IsEditable { get; }
        /// <summary>
        /// This has the same name and type as Unity's Component.gameObject, so a MonoBehaviour that
        /// implements the interface already satisfies it.
        /// </summary>
        GameObject gameObject { get; }
    }

    public interface IModelDisplayable : IDisplayable
    {
        public string GetHeader();
        public string GetDescription();
    }
}
