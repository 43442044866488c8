using Define.RootDataClasses;
using SaveData.DataStorage;

namespace Server.Persistence
{
}
