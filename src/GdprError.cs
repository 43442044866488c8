/// <summary>
/// GDPR error kinds with explicit codes 0 to 4; Unknown is the default value.
/// </summary>
public enum GdprError
{
    Unknown = 0,
    Ethernet = 1,
    Info = 2,
    Form = 3,
    Cmp = 4,
}
