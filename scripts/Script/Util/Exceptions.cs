using System;

namespace Script.Util
{
    /// <summary>
    /// Target an expedient in programming, that should not be left in a final version
    /// </summary>
    public class IllegalOperationException : Exception
    {

        public IllegalOperationException(string message) : base(message) {}
    }

    /// <summary>
    /// This exception should never happen in normal execution
    /// </summary>
    public class IllegalAccessException : Exception
    {
        public IllegalAccessException(string message) : base(message){}
    }

    /// <summary>
    /// Carries only a message, with no parameter name.
    /// </summary>
    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class WrappedException : Exception
    {
        /// <summary>
        /// The cause is kept as InnerException.
        /// </summary>
        public WrappedException(string message, System.Exception cause) : base(message, cause){ }   
    }

}
