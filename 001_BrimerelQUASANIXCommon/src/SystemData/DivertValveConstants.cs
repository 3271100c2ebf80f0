/*
 * String keys and position values for divert valves. DivertValve_A_1 and DivertValve_Inject share
 * the text "1.0", so comparisons cannot tell them apart.
 */
namespace Brimerel.QUASANIX.Common.SystemData
{
    public class DivertValveConstants
    {
        public const string Name = "name";
        public const string Value = "value";
        public const string DivertValve_A_1 = "1.0";
        public const string DivertValve_B_2 = "2.0";
        public const string DivertValve_Load = "0.0";
        public const string DivertValve_Inject = "1.0";
    }
}
