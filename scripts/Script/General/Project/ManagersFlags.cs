/*
 * A [Flags] enum giving each manager its own bit, 0 through 17, so any set of managers fits in one
 * int and combines with bitwise OR.
 */
using System;

namespace Script.General.Project
{
    /// <summary>
    /// No member is zero, so default(ManagersFlags) selects no manager; for example Manager3D |
    /// RoomManager is 2 | 16 = 18.
    /// </summary>
    [Flags]
    public enum ManagersFlags
    {
        PointCloudManager=1 <<0,
        Manager3D=1 << 1,
        Manager4D= 1<< 2,
        TourManager=1<<3,
        RoomManager =1 << 4,
        SessionManager = 1<<5,
        ClashManager =1 << 6,
        LearningManager =1 << 7,
        DisplayManager = 1 << 8,
        InteractivityManager = 1 << 9,
        PhotonNetworkManager = 1 << 10,
        AvatarManager= 1 << 11,
        Library3dManager = 1<<12,
        DosimetryModuleManager = 1 << 13,
        VignetteGestionManager = 1 << 14,
        LevelDesignManager = 1 <<15,
        APIManager = 1 <<16,
        PowerWallManager = 1 << 17
    }
}
