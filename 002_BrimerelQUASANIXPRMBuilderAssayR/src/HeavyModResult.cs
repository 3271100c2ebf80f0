/*
 * Finds heavy-isotope labelled R and K residues in a precursor's compound name. A shared table
 * pairs a pattern for each residue letter with its mass offset, its bracketed label and its
 * letter. GetHeavyMod picks the entry for the last matching residue. GetHeavyName appends a label
 * to a name that ends in one of these letters. HasMultipleMods counts these letters in the name. A
 * precursor not flagged as heavy gets null, its unchanged name or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class HeavyModResult
    {
        public HeavyModResult(double modificationMass, string heavyModStr, Char heavyModAA)
        {
            ModificationMass = modificationMass;
            HeavyModStr = heavyModStr;
            HeavyModAA = heavyModAA;
        }

        public double ModificationMass { get; }

        public string HeavyModStr { get; }

        public Char HeavyModAA { get; }
    }
	public class AbsQuanModifier
	{
		/// <summary>
		/// Each pattern also matches the bare letter, so every R or K in a name counts, with or
		/// without its bracketed label.
		/// </summary>
		private static Dictionary<Regex, HeavyModResult> HEAVY_AA_TO_OFFSET =
			new Dictionary<Regex, HeavyModResult>()
			{
				{new Regex(@"R(?:\[\+10\])?", RegexOptions.Compiled), new HeavyModResult(10.008269,"[+10]", 'R')},
				{new Regex(@"K(?:\[\+8\])?", RegexOptions.Compiled), new HeavyModResult(8.014199,"[+8]", 'K')}
			};

		/// <summary>
		/// Constructor for Heavy Mod helper. 
		/// </summary>
		public AbsQuanModifier()
		{
		}

		/// <summary>
		/// Gets the heavy modification from the precursor.
		/// </summary>
		/// <returns>The heavy modification.</returns>
		/// <param name="precursor">Precursor.</param>
		public HeavyModResult GetHeavyMod(IPrecursorMod precursor)
		{
			if (!precursor.IsHeavyIsotope)
				return null;

			// Collects the start index of every match of every pattern, so a name such as
			// PEPTIDEKAR gives K at 7 and R at 9.
			var regexIndexMatches = new List<Tuple<int, HeavyModResult>>();
			foreach (var reg_mod in HEAVY_AA_TO_OFFSET)
			{
				Regex regEx = reg_mod.Key;
				var matches = regEx.Matches(precursor.CompoundName);
				foreach (Match match in matches)
				{
					regexIndexMatches.Add(new Tuple<int, HeavyModResult>(match.Index, reg_mod.Value));
				}
			}

			if (regexIndexMatches.Count == 0)
			{
				return null;
			}

			// The match with the highest index wins, which is the residue nearest the end of the
			// name. For PEPTIDEKAR that is R, with mass 10.008269.
			var ordered_matches = regexIndexMatches.OrderByDescending(x => x.Item1);
			return ordered_matches.First().Item2;
		}

		/// <summary>
		/// Geths the heavy name.
		/// </summary>
		/// <returns>The heavy name.</returns>
		/// <param name="precursor">Precursor.</param>
		public string GetHeavyName(IPrecursorMod precursor)
		{
			string compoundName = precursor.CompoundName;
			if (!precursor.IsHeavyIsotope)
				return compoundName;

			foreach (var reg_mod in HEAVY_AA_TO_OFFSET)
			{
				char heavyAA = reg_mod.Value.HeavyModAA;
				// Only the last character is checked, so PEPTIDER becomes PEPTIDER[+10]. A name
				// that already ends in a label ends in ']' and comes back unchanged.
				if (!string.IsNullOrEmpty(compoundName) && compoundName.Last() == heavyAA)
				{
					return compoundName + reg_mod.Value.HeavyModStr;
				}
			}
			return compoundName;
		}

		/// <summary>
		/// Determines if a precursor has multiple heavy mods.
		/// This function does a sanity check that there aren't multiple heavy mod types in the precursor name.
		/// </summary>
		/// <returns><c>true</c>, if more than one heavy residue was counted, <c>false</c> otherwise.</returns>
		/// <param name="precursor">Precursor.</param>
		public bool HasMultipleMods(IPrecursorMod precursor)
		{
			if (!precursor.IsHeavyIsotope)
				return false;

			int total_heavyAA_counts = 0;
			foreach (var aa_mod in HEAVY_AA_TO_OFFSET)
			{
				// Counts every R and K letter, labelled or not, so a name AKR gives 2 and the
				// method returns true.
				total_heavyAA_counts += precursor.CompoundName.Count(x => x == aa_mod.Value.HeavyModAA);
			}
			return total_heavyAA_counts > 1;
		}
	}
}
