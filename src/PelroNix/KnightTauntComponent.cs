/*
 * Tracks a taunting player and the time its taunt ends.
 */
using UnityEngine;

namespace PelroNix
{
    public class KnightTauntComponent : MonoBehaviour
    {
        public Player Taunter;
        public float ExpireTime;
        
        /// <summary>
        /// Lapses when the taunter is missing, dies, or time passes ExpireTime.
        /// </summary>
        public bool IsActive => Taunter != null && !Taunter.IsDead() && Time.time < ExpireTime;
    }
}
