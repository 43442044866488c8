/*
 * Byte-backed reasons for denying a session authentication: a plain rejection or a client version
 * mismatch.
 */
namespace Authentication
{
    public enum SessionAuthenticationDenial : byte
    {
        Rejected = 0,
        ClientVersionMismatch = 1
    }
}
