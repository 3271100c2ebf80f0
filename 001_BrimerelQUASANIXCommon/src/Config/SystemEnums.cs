/*
 * Names the positive and negative gain parameters, A and B for each, as compile-time string
 * constants.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public class SystemEnums
    {
        public const string SysParam_PosGainA = "PosGainA";
        public const string SysParam_PosGainB = "PosGainB";
        public const string SysParam_NegGainA = "NegGainA";
        public const string SysParam_NegGainB = "NegGainB";
    }

   
}
