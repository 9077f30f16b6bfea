/*
 * Carries a jagged array of Vector3 positions grouped into separate sub-arrays.
 */
using Microsoft.Xna.Framework;
namespace PhysCoop
{
    public class DamageInfo
    {
        public Vector3[][] LocalDamagePosition;
    }
}
