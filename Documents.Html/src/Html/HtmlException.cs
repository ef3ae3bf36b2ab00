using System;

namespace GrapeCity.Documents.Html
{
    /// <summary>
    /// The exception that is thrown when an exception occurs during renderer operation.
    /// </summary>
    [Serializable]
    public class HtmlException : Exception
    {
        /// <inheritdoc />
        public HtmlException()
        {
        }

        /// <inheritdoc />
        public HtmlException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public HtmlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected HtmlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
