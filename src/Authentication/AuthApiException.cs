/*
 * Wraps a failed account-service call. The message names the HTTP status and body when the status
 * is positive; otherwise it gives the transport error, or "no response" when that is null.
 */
using System;

namespace Authentication
{
    /// <summary>
    /// Represents authentication API and transport failures.
    /// </summary>
    internal sealed class AuthApiException : Exception
    {
        public AuthApiException(long statusCode, string response, string transportError = null)
            : base(statusCode > 0
                ? $"Auth API returned HTTP {statusCode}: {response}"
                : "Auth API transport error: " + (transportError ?? "no response"))
        {
            StatusCode = statusCode;
            Response = response;
        }

        public long StatusCode { get; }
        public string Response { get; }

        /// <summary>
        /// Does a case-insensitive substring search anywhere in the raw body. Returns false when
        /// either the code or the body is blank.
        /// </summary>
        public bool HasErrorCode(string errorCode)
        {
            return !string.IsNullOrWhiteSpace(errorCode)
                && !string.IsNullOrWhiteSpace(Response)
                && Response.IndexOf(errorCode, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
