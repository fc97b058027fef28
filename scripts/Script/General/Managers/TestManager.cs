/*
 * Flags the manager as initialized and logs its launch once; any later initialization only logs
 * that it is already running.
 */
using UnityEngine;

namespace Script.General.Managers
{
    public class TestManager : IManager
    {

        protected override void Initialize()
        {
            if (!Initialized)
            {
                Initialized = true;
                Debug.Log(GetName() + " has been launched!");
            }
            else
                Debug.Log(GetName() + " is already running!");
        }

        public override void Destroy()
        {
            // Clearing the flag lets a later Initialize log a fresh launch.
            Initialized = false;
            Debug.Log("Stopped...");
        }
    }
}
