/*
 * Selects Q1MS, Q3MS or Both, numbered 0 to 2.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum Quad
    {
        Q1MS,
        Q3MS,
        Both
    }
}
