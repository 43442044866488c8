using SaveData.DataStorage;

namespace Server.Persistence
{
}
