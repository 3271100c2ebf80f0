/*
 * Fixed counts: five turbos, two divert valves and one syringe.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public struct PeripheralConsts
    {
        public const int TOTAL_TURBOS = 5;
        public const int TOTAL_DIVERT_VAVLES = 2;
        public const int TOTAL_SYRINGE = 1;
    }
}
