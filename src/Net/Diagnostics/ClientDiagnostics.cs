using UnityEngine;

namespace Net.Diagnostics
{
    /// <summary>
    /// Client-side counterpart of the server's authority log: one console line for each stage a
    /// client flow reaches, naming the stage, what it concerns and its details.
    /// </summary>
    public static class ClientDiagnostics
    {
        public const string Prefix = "[CLIENTFLOW]";

        public static void Stage(string stage, string subject, string details)
        {
            Debug.Log($"{Prefix} stage={stage} {subject} {details}");
        }
    }
}
