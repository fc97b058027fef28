/*
 * Enums for save and import targets; in TypeImportTo several names are aliases sharing values 2
 * and 3.
 */
using UnityEngine;


namespace Script.General.Managers
{
    public enum TypeSaveTo { UserLocal = 0, UserNetwork = 1, SharedNetwork = 2 }
    public enum TypeImportTo { Scene = 0, SceneZIsUp, FrontOfUser, FrontOfUserZIsUp, FrontOfEyes = FrontOfUser, FrontOfUserVolume = FrontOfUserZIsUp, FrontOfEyesVolume = FrontOfUserZIsUp}
}
