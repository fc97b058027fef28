/*
 * Exposes a POI's details through the IDisplayable contract. VsPOI.CreateGameObjectFor
 * instantiates this component from the sphere prefab and assigns poi right after. Only the name
 * and the room/floor pair carry data; every other getter returns an empty string or an empty list.
 */
using System.Collections.Generic;
using ReadyPlayerMe;
using Script.IHM.Premises;
using Script.Pov.IO;
using Script.Tools.InfobulleNova;
using TMPro;
using UnityEngine;

namespace Script.POI
{
    public class POIBehaviour : MonoBehaviour, IDisplayable
    {
        public VsPOI poi;

        /// <summary>
        /// A null poi yields an empty string, just as GetStandardInfo returns an empty list in that
        /// case.
        /// </summary>
        public string GetName() => poi == null ? string.Empty : poi.Name;

        public List<(string, string)> GetStandardInfo()
        {
            var list = new List<(string, string)>();
            if (poi == null) return list;
            // Room and Floor may be unassigned or destroyed (Unity null check), in which case a
            // localized placeholder is shown as the value.
            var salle = poi.Room
                ? poi.Room.name
                : LocalizationUtil.GetLocalizedString("Basique", "no_room_detected");
            var niveau =
                poi.Floor
                    ? poi.Floor.name
                    : LocalizationUtil.GetLocalizedString("Basique", "no_floor_detected");
            
            list.Add(("Locaux", salle));
            list.Add(("Planchers", niveau));
            return list;       
        }

        public List<(string, string)> GetStandardAttributes()
        {
            return new List<(string, string)>();
        }

        public string GetAdvancedInfo()
        {
            return string.Empty;
        }

        public List<(string, string)> GetAdvancedAttributes()
        {
            return new List<(string, string)>();
        }

        public string GetComments()
        {
            return string.Empty;
        }

        public string GetGroupName()
        {
            return string.Empty;
        }

        public bool IsEditable { get; }
        /// <summary>
        /// Explicit interface member that maps to this component's own GameObject.
        /// </summary>
        GameObject IDisplayable.gameObject => base.gameObject;
    }
}
