namespace Server.Party
{
    /// <summary>
    /// One party member's HP and MP as the client last received them.
    /// </summary>
    public readonly struct PartyMemberVitals
    {
        public readonly int CurrentHp;
        public readonly int MaximumHp;
        public readonly int CurrentMp;
        public readonly int MaximumMp;

        public PartyMemberVitals(int currentHp, int maximumHp, int currentMp, int maximumMp)
        {
            CurrentHp = currentHp;
            MaximumHp = maximumHp;
            CurrentMp = currentMp;
            MaximumMp = maximumMp;
        }
    }
}
