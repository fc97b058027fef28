/*
 * Declares application state bit flags that can be combined, such as Editor with Testing, and an
 * interface for managers that can be launched, stopped and asked whether they are initialized.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using Script.Avatars;
using Script.General.Project;
using Script.IHM.WheelBrowser;
using UnityEngine;

namespace Script.General.Managers
{
    /// <summary>
    /// Bit flags that combine: Playing | Testing is 6.
    /// </summary>
    [Flags]
    public enum ApplicationStateFlags { Editor = 1, Playing = 2, Testing = 4, IgnoreErrorsWhileTesting = 8}

    public interface IManagerScriptable
    {
        bool IsInitialized();
        void Launch();
        void Stop();
    }
}
