/*
 * Sealed EngineException subtype taking a code and message, with one static Separators array
 * shared by all instances.
 */
namespace App.Exceptions
{
    internal sealed class ParseException : EngineException
    {
        internal static char[] Separators;

        internal ParseException(int code, string message) : base(code, message)
        {
        }
    }
}
