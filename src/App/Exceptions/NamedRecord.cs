namespace App.Exceptions
{
    internal sealed class NamedRecord : EngineException
    {
        /// <summary>
        /// Passes the code and message unchanged to the EngineException base constructor.
        /// </summary>
        public NamedRecord(int code, string message) : base(code, message)
        {
        }
    }
}
