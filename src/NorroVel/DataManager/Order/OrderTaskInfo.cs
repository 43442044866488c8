/*
 * Byte-backed task enums for the source provider (Files 0 to ServersAll 4) and the result data
 * format (Json 0 to ProtoBuf 4).
 */
namespace NorroVel.DataManager.Order
{
    public enum OrderTaskProvider : byte
    {
        Files = 0,
        Server = 1,
        Resources = 2,
        StreamingAssets = 3,
        ServersAll = 4,
    }

    public enum OrderTaskResultDataType : byte
    {
        Json = 0,
        Binary = 1,
        Bytes = 2,
        String = 3,
        ProtoBuf = 4
    }
}
