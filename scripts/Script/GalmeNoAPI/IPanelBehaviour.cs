/*
 * Generic contract for a panel that holds a current item of type T, exposes its GameObject and
 * accepts a FormationMenu.
 */
using Script.Formation.IHM;
using UnityEngine;

namespace Script.GalmeNoAPI
{
    public interface IPanelBehaviour <T>
    {
        T CurrentItem { get; set; }
        GameObject gameObject { get; }
        public void SetFormationMenu(FormationMenu menu);
        public void SetActiveCancelButton();
    }
}
