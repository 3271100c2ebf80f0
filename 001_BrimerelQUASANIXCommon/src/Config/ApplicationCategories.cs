/*
 * Application categories with display text, numbered 3 to 11. No member is 0, so
 * default(ApplicationCategories) is an unnamed value.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum ApplicationCategories
    {
        /// <summary>
        /// GetDescription returns this text, so StandardDefault reads "Standard (default)" and
        /// DrugsofAbuse reads "Drugs of Abuse".
        /// </summary>
        [Description("Standard (default)")]
        StandardDefault = 3,
        [Description("Environmental Analysis")]
        EnvironmentalAnalysis = 4,
        [Description("Food Safety Analysis")]
        FoodSafetyAnalysis = 5,
        [Description("Pharmaceuticals")]
        Pharmaceuticals = 6,
        [Description("Clinical Research")]
        ClinicalResearch = 7,
        [Description("Drugs of Abuse")]
        DrugsofAbuse = 8,
        [Description("Sports Anti-Doping")]
        SportsAntiDoping = 9,
        [Description("Forensic Toxicology")]
        ForensicToxicology = 10,
        [Description("Metabolomics")]
        Metabolomics = 11,
    }
}
