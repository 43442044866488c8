/*
 * Marks a GameObject's name as server-side or client-side by adding a suffix, after stripping
 * carriage returns and line feeds and trimming the name.
 */
using UnityEngine;

namespace Server
{
    public static class ServerSpawnNaming
    {
        private const string ServerSuffix = "_server";
        private const string ClientSuffix = "_client";

        public static void Apply(GameObject gameObject)
        {
            ApplySuffix(gameObject, ServerSuffix);
        }

        public static void ApplyClient(GameObject gameObject)
        {
            ApplySuffix(gameObject, ClientSuffix);
        }

        private static void ApplySuffix(GameObject gameObject, string suffix)
        {
            if (gameObject == null)
                return;

            string name = gameObject.name
                .Replace("\r", string.Empty)
                .Replace("\n", string.Empty)
                .Trim();
            // A name that already ends with the suffix only gets the cleaned name written back.
            // "Rock_server" stays "Rock_server" instead of becoming "Rock_server_server", so
            // repeated calls are harmless.
            if (name.EndsWith(suffix))
            {
                gameObject.name = name;
                return;
            }

            gameObject.name = name + suffix;
        }
    }
}
