/*
 * Byte-backed outcomes of a data request (None through Success), plus server path modes: clear,
 * current host or all hosts.
 */
namespace NorroVel.DataManager.Provider
{
    public enum ResponseStatus : byte
    {
        None,
        LastUpdateCanceled,
        ClientCanceled,
        NotStarted,
        Error,
        Timeout,
        Success
    }

    public enum ServerPathType : byte
    {
        Clear,
        CurrentHost,
        AllHosts
    }
}
