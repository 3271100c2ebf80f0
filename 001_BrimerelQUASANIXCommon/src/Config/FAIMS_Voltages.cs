/*
 * A two-state switch with the explicit values Off 0 and On 1.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum FAIMS_Voltages
    {
        Off = 0,
        On = 1
    }
}
