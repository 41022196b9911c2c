/*
 * Four exception types used to report auth, connection, response-format and API failures. Only
 * AuthFailedException can be built without a message. The other three need a message and can
 * optionally wrap an inner exception.
 */
namespace SelreLin.Servers.Types
{
    /// <summary>
    /// Authentication failures. The parameterless constructor falls back to the base Exception
    /// message.
    /// </summary>
    public class AuthFailedException : Exception
    {
        public AuthFailedException()
        {
        }

        public AuthFailedException(string message) : base(message)
        {
        }

        public AuthFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ConnectionFailedException : Exception
    {
        public ConnectionFailedException(string message) : base(message)
        {
        }

        public ConnectionFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Used when a reply cannot be read as the expected shape. It is separate from ApiException,
    /// which has no fixed meaning shown here.
    /// </summary>
    public class InvalidResponseException : Exception
    {
        public InvalidResponseException(string message) : base(message)
        {
        }

        public InvalidResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }

        public ApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
