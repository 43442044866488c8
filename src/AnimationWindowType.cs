/// <summary>
/// Byte-backed window animation kinds; none sits apart at 255, the byte maximum.
/// </summary>
public enum AnimationWindowType : byte
{
    alpha,
    pos,
    none = 255,
}
