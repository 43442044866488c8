/*
 * Maps teleport points to their location group, locations to a default arrival point, and teleport
 * points to fixed English display names, with scene transforms resolved through
 * EnviromentManager.Instance. Every switch throws ArgumentOutOfRangeException for values it does
 * not list.
 */
using System;
using Assets.Script.Environment;
using UnityEngine;

namespace Game.Locations
{
    public static class TeleportManager
    {
        /// <summary>
        /// Returns null for None rather than throwing; any other value goes to the location
        /// overload, which still throws for unlisted locations.
        /// </summary>
        public static Transform IsValidLocation(LocationsType locationsType)
        {
            return locationsType != LocationsType.None ? TeleportPosition(locationsType) : null;
        }

        /// <summary>
        /// Several points share one location, e.g. TalkingIslandVolcano maps to TalkingIsland.
        /// GludinDandeon belongs to GludinIsland, while GludinDandeonLocation alone maps to
        /// GludinDandeon.
        /// </summary>
        public static LocationsType GetCurrentLocationType(TeleportType type)
        {
            switch (type)
            {
                case TeleportType.TalkingIslandVillage:
                case TeleportType.TalkingIslandSeaPort:
                case TeleportType.TalkingIslandVolcano:
                    return LocationsType.TalkingIsland;
                case TeleportType.GludinIslandSeaPort:
                case TeleportType.GludinSouthernEntranceWastelands:
                case TeleportType.GludinDandeon:
                    return LocationsType.GludinIsland;
                case TeleportType.GludinDandeonLocation:
                    return LocationsType.GludinDandeon;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static Transform TeleportPosition(TeleportType type)
        {
            return EnviromentManager.Instance.TeleportPosition(type);
        }

        /// <summary>
        /// Each location resolves to a single default point, so a round trip does not preserve the
        /// original point: TalkingIslandVolcano gives TalkingIsland, which gives
        /// TalkingIslandVillage.
        /// </summary>
        public static Transform TeleportPosition(LocationsType type)
        {
            switch (type)
            {
                case LocationsType.TalkingIsland:
                    return TeleportPosition(TeleportType.TalkingIslandVillage);
                case LocationsType.GludinIsland:
                    return TeleportPosition(TeleportType.GludinIslandSeaPort);
                case LocationsType.GludinDandeon:
                    return TeleportPosition(TeleportType.GludinDandeonLocation);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The names are fixed English strings and do not pass through localization.
        /// </summary>
        public static string TeleportName(TeleportType type)
        {
            switch (type)
            {
                case TeleportType.TalkingIslandVillage:
                    return "Talking Island";
                case TeleportType.TalkingIslandSeaPort:
                    return "Talking Island Harbor";
                case TeleportType.TalkingIslandVolcano:
                    return "Talking Island Volcano";
                case TeleportType.GludinIslandSeaPort:
                    return "Gludin Harbor";
                case TeleportType.GludinSouthernEntranceWastelands:
                    return "Southern entrance of Wastelands";
                case TeleportType.GludinDandeon:
                    return "Gludin Dandeon";
                case TeleportType.GludinDandeonLocation:
                    return "Forgotten Temple";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
