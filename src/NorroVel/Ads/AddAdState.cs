/*
 * Byte-backed ad enums for the load/show state and for the rewarded outcome passed to callers,
 * plus a platform dependency flag with the values Independent and Dependent.
 */
namespace NorroVel.Ads
{
    public enum AdState : byte
    {
        unknown,
        success,
        no_internet,
        not_loaded,
        need_cmp
    }

    public enum RewardResult  : byte
    {
        Finished,
        DisabledVideo,
        Canceled,
        NotReady,
        NoInternet,
        NoRewardNoInter
    }

    public enum AdPlatformDependencyState
    {
        Independent,
        Dependent
    }
}
