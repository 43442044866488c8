/*
 * Internal choice of inventory save destination: Runtime or Cloud.
 */
using SaveData.DataStorage;
using Server.Persistence;
using UnityEngine;

namespace Server
{
    internal enum ServerInventorySaveTarget
    {
        Runtime,
        Cloud
    }
}
