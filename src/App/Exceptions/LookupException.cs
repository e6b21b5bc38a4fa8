/*
 * Sealed EngineException subtype forwarding a numeric code, a message and an optional inner
 * exception to its base.
 */
namespace App.Exceptions
{
    using System;

    internal sealed class LookupException : EngineException
    {
        internal LookupException(int code, string message) : base(code, message)
        {
        }

        internal LookupException(Exception inner, int code, string message) : base(inner, code, message)
        {
        }
    }
}
