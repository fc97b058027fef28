// Stand-in for ExitGames.Client.Photon.SupportClass (the Photon client library is not here): the tick clock packets are stamped with.
using System;

namespace ExitGames.Client.Photon
{
    public static class SupportClass
    {
        public static int GetTickCount() => Environment.TickCount;
    }
}
