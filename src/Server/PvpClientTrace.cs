/*
 * Writes rate-limited Unity log lines describing one PVP damage step between a source and a target
 * hero, allowing at most one line per stage per second of real time.
 */
using System;
using UnityEngine;

namespace Server
{
    /// <summary>客户端 PVP 伤害链轻量诊断，按站点 1 秒限流。</summary>
    public static class PvpClientTrace
    {
        private const float INTERVAL_SECONDS = 1f;
        /// <summary>
        /// Next allowed log time per stage, indexed by the stage's integer value, so only stages 0
        /// through 10 can ever be logged.
        /// </summary>
        private static readonly float[] NEXT_LOG_AT = new float[11];

        /// <summary>
        /// Runs at Unity subsystem registration so timestamps from an earlier play session do not
        /// suppress logging in the next one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            Array.Clear(NEXT_LOG_AT, 0, NEXT_LOG_AT.Length);
        }

        public static void Write(
            PvpClientTraceStage stage,
            HeroIdentity source,
            HeroIdentity target,
            string reason,
            bool ctrl = false,
            int skillId = 0)
        {
            int stageIndex = (int)stage;
            // The unsigned cast rejects negative stage values and values of 11 or more in a single
            // comparison.
            if ((uint)stageIndex >= (uint)NEXT_LOG_AT.Length)
            {
                return;
            }

            // Real time since startup is unaffected by time scale, so slowing or pausing the game
            // does not change the throttle.
            float now = Time.realtimeSinceStartup;
            if (now < NEXT_LOG_AT[stageIndex])
            {
                return;
            }
            // The next allowed time is stamped before logging, so a call at 2.3 s blocks that
            // stage until 3.3 s. Null heroes are logged as id 0, not spawned, and at the zero
            // position.
            NEXT_LOG_AT[stageIndex] = now + INTERVAL_SECONDS;

            Debug.Log("[PVP_CLIENT] " +
                      $"stage={stage} reason={reason} " +
                      $"sourceHeroId={source?.ServerHeroId ?? 0} targetHeroId={target?.ServerHeroId ?? 0} " +
                      $"sourceSpawned={source != null && source.isSpawned} targetSpawned={target != null && target.isSpawned} " +
                      $"isClient={source != null && source.isClient} isServer={source != null && source.isServer} " +
                      $"isOwner={source != null && source.isOwner} ctrl={ctrl} skillId={skillId} " +
                      $"targetMode={target?.PvpDisposition.ToString() ?? "none"} " +
                      $"sourcePos={(source != null ? source.transform.position : Vector3.zero)} " +
                      $"targetPos={(target != null ? target.transform.position : Vector3.zero)} " +
                      $"frame={Time.frameCount} realtime={now:F3} utc={System.DateTime.UtcNow:O}", source);
        }
    }
}
