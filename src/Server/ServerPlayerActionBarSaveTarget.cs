/*
 * Internal choice of action-bar save destination: Runtime or Cloud.
 */
using PurrNet;
using Server.Persistence;
using UnityEngine;

namespace Server
{
    internal enum ServerPlayerActionBarSaveTarget
    {
        Runtime,
        Cloud
    }
}
