/*
 * Keys that name remote configuration values: vibration, music, sounds and cmp_tcf_days.
 */
namespace Assets.Script.RemoteConfig
{
    public enum RemoteKey
    {
        vibration,
        music,
        sounds,
        cmp_tcf_days
    }
}
