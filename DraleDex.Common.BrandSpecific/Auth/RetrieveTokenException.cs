namespace Galvavio.Auth.Exception
{
    /// <summary>
    /// The account service refused or could not give a token, so the session can't be kept.
    /// </summary>
    public class RetrieveTokenException : System.Exception
    {
        public RetrieveTokenException(string message, System.Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}
