namespace PelroNix
{
    /// <summary>
    /// Marks the visible class passives (Brave Heart, Unwavering, Shadow Ascension, Falcon Eye,
    /// Archmage, Ineptitude). The HUD patch pins every effect carrying it to the front of the
    /// status effect list.
    /// </summary>
    public interface IRPPassiveSkillEffect
    {
    }
}
