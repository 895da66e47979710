// Replacement for Jotunn's CustomStatusEffect: a status effect waiting to be added to ObjectDB.
namespace Jotunn.Entities
{
    public partial class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; set; }
        public bool FixReference { get; set; }

        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
            FixReference = fixReference;
        }

        public override string ToString()
        {
            return StatusEffect != null ? StatusEffect.name : "(no status effect)";
        }
    }
}
