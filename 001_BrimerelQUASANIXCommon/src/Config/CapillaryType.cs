/*
 * Capillary types numbered 0 to 4, with Unknown as the zero default.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum CapillaryType
    {
        Unknown,
        Endura,
        Quantiva,
        Lumos,
        Fortis
    }
}
