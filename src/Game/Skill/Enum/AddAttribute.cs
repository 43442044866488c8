namespace Game.Skill.Enum
{
    /// <summary>
    /// Тип атрибута дабафф и баффа
    /// </summary>
    public enum AddAttribute
    {
        /// <summary>
        /// none is 9999 and hp is 0, so the stats count up from 0 and can be used as indices while
        /// none stays out of that range.
        /// </summary>
        none = 9999,
        hp = 0,
        mp,
        atk,
        def,
        accuracy,
        evasion,
        criticalRate,
        atkSpd,
        atkRange,
        moveSpd,
        expRate,
        exp,
        sp
    }
}
