using UnityEngine;

namespace PelroNix
{
    public class SE_RPUltimateDefense : StatusEffect
    {
        /// <summary>
        /// Multiplies incoming armor by three, e.g. 40 becomes 120.
        /// </summary>
        public override void ModifyArmorMods(ref float armor)
        {
            // Using a high multiplicative buff:
            armor = armor * 3.0f;
        }
    }
}
