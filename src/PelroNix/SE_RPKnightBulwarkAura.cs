/*
 * Status effect raising armor by fifteen percent, so 100 becomes 115.
 */
using UnityEngine;


namespace PelroNix
{
    public class SE_RPKnightBulwarkAura : StatusEffect
    {

        public override void ModifyArmorMods(ref float armor)
        {
            armor = armor * 1.15f;
        }

    }
}
