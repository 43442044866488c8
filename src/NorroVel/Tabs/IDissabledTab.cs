/*
 * Lockable tab contract: it reports whether it is active and handles clicks made while it is
 * disabled.
 */
namespace NorroVel.Tabs
{
    public interface IDissabledTab
    {
        bool IsActive { get; }

        void OnDisabledClicked();

        void SetLockTabButton(bool locked);
    }
}
