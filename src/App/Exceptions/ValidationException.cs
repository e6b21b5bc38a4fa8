/*
 * Sealed EngineException subtype that forwards a code and message to its base.
 */
namespace App.Exceptions
{
    using System;

    internal sealed class ValidationException : EngineException
    {
        internal ValidationException(int code, string message) : base(code, message)
        {
        }

        /// <summary>
        /// The inner exception goes first here, ahead of the code and message.
        /// </summary>
        internal ValidationException(Exception inner, int code, string message) : base(inner, code, message)
        {
        }
    }
}
