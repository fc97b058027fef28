// Stand-in for wyDay.TurboActivate.StatusArgs (the TurboActivate licence client is not here): the arguments of its trial callback, which this stand-in never raises.
using System;

namespace wyDay.TurboActivate
{
    public class StatusArgs : EventArgs
    {
    }
}
