/*
 * Holds one integer constant, 20, named as the maximum status value length.
 */
namespace Brimerel.QUASANIX.Common.SystemData
{
    public class PeriperalStatusConst
    {
        public const int MAX_STATUS_VALUE_LENGTH = 20;
    }
}
