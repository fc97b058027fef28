// Stand-in for Cryptlex.LexActivatorException (the LexActivator licence client is not here): the error a refused call raises, with its status code.
using System;

namespace Cryptlex
{
    public class LexActivatorException : Exception
    {
        public int Code { get; }

        public LexActivatorException(int code) : base("LexActivator status " + code)
        {
            Code = code;
        }
    }
}
