/*
 * While active, raises a player's speed if they hold the Thief node "relic2": by a quarter of base
 * speed on land, an eighth when swimming.
 */
using UnityEngine;

namespace PelroNix;

public class SE_RPUltimateEvasion : StatusEffect
{
	public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
	{
		Player player = character as Player;
		if (!(player == null) && RPClassEvolutionManager.HasThiefNode(player, "relic2"))
		{
			if (character.IsSwimming())
			{
				// With a base speed of 4, for example, swimming adds 0.5 and land movement adds 1.
				speed += baseSpeed * 0.125f;
			}
			else
			{
				speed += baseSpeed * 0.25f;
			}
		}
	}
}
