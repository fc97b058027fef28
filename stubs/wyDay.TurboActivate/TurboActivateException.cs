// Stand-in for wyDay.TurboActivate.TurboActivateException (the TurboActivate licence client is not here): the error a refused call raises.
using System;

namespace wyDay.TurboActivate
{
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message)
        {
        }
    }
}
