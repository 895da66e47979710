/*
 * Per-object markers for sorcerer combat state; time-limited states hold an end time compared
 * against Time.time.
 */
using UnityEngine;

namespace PelroNix
{
    public class SorcererElementalBreachComponent : MonoBehaviour
    {
        public float ExpireTime;

        /// <summary>
        /// Active only strictly before ExpireTime; the default of 0 reads as inactive.
        /// </summary>
        public bool IsActive => Time.time < ExpireTime;
    }

    public class SorcererSkeletonEmpowerComponent : MonoBehaviour
    {
        public bool MaxHpBoosted;
        public float CovenWardUntil;
        public bool HasSpeedBoost;

        /// <summary>
        /// Strictly before CovenWardUntil; the default 0 means no ward.
        /// </summary>
        public bool HasCovenWard => Time.time < CovenWardUntil;
    }
}
