/*
 * Marked obsolete; both the enable and disable methods throw NotImplementedException, so any call
 * to them fails at run time.
 */
using System;
using UnityEngine;

namespace Script.Dosimetry.Devices
{
    [Obsolete]
    public class DosimeterToolBehaviour : MonoBehaviour
    {
        private void Awake()
        {
        }

        public void DisableDosimeter()
        {
            throw new NotImplementedException("To be Rethinked");
        }

        public void EnableDosimeter()
        {
            throw new NotImplementedException("To be Rethinked");
        }
    }
}
