/*
 * Parses bracketed mass modifications out of peptide sequence strings, classifies them by mass
 * into TMT and other types, and picks TMT reporter label strings and default m/z ranges from
 * refinement parameters. A sequence such as PEP[16.0]TIDE is stripped of bracket contents to get
 * its residue length, and each bracket then becomes a Modification whose position is counted from
 * both ends. Fragment names are classified by their first character, and their index is read with
 * a regex supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;
using BrimerelFisher.CommonCore.Data;

using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
  public static class ModificationUtils
  {
    /// <summary>
    /// A modification with its position counted from each terminus and its type found by exact
    /// lookup of the parsed mass.
    /// </summary>
    public class Modification
    {
      public int BIndex { get; }
      public int YIndex { get; }
      public string ModMassStr { get; }
      public double ModMass { get; }
      public ModType ModType { get; } = ModType.Unknown;
      public bool IsTMTType { get { return TMTMods.Contains(ModType); } }
      public bool IsTMT6 { get { return ModType == ModType.TMT6; } }
      public bool IsTMTPro { get { return ModType == ModType.TMTpro; } }

      public Modification(int b_index, int y_index, string mod_mass_str)
      {
        BIndex = b_index;
        YIndex = y_index;
        ModMassStr = mod_mass_str;
        ModMass = Double.Parse(mod_mass_str, CultureInfo.InvariantCulture);
        // The lookup needs an exact key match: "16.0" maps to Oxidation, while "15.995" gives
        // Unknown.
        if (ModMassToType.ContainsKey(ModMass))
          ModType = ModMassToType[ModMass];
        else
          ModType = ModType.Unknown;
      }
    }

    /// <summary>
    /// Lists without the H variants, used for the two analyzer types tested in
    /// GetTMTSpecialStrings; every other analyzer gets the high-resolution lists below.
    /// </summary>
    public static Dictionary<ModType, List<string>> TMTModToLowResSkylineSpecialString = new Dictionary<ModType, List<string>>()
    {
      {ModType.TMT6,  new List<string>() { "TMT-126", "TMT-127L", "TMT-128L", "TMT-129L", "TMT-130L", "TMT-131L"} },
      {ModType.TMTpro,new List<string>() { "TMT-126", "TMT-127L", "TMT-128L", "TMT-129L", "TMT-130L", "TMT-131L", "TMT-132L", "TMT-133L", "TMT-134L", "TMT-135" } }
    };

    public static Dictionary<ModType, List<string>> TMTModToHighResSkylineSpecialString = new Dictionary<ModType, List<string>>()
    {
      {ModType.TMT6,  new List<string>() { "TMT-126", "TMT-127L", "TMT-127H", "TMT-128L", "TMT-128H", "TMT-129L", "TMT-129H", "TMT-130L", "TMT-130H", "TMT-131L", "TMT-131H"} },
      {ModType.TMTpro,new List<string>() { "TMT-126", "TMT-127L", "TMT-127H", "TMT-128L", "TMT-128H", "TMT-129L", "TMT-129H", "TMT-130L", "TMT-130H", "TMT-131L", "TMT-131H", "TMT-132L", "TMT-132H", "TMT-133L", "TMT-133H", "TMT-134L", "TMT-134H", "TMT-135" } }
    };

    public static Dictionary<double, ModType> ModMassToType = new Dictionary<double, ModType>()
    {
      // TMT6 reagent
      {229.2, ModType.TMT6 }, {458.3, ModType.TMT6 }, {286.2, ModType.TMT6 }, {245.2, ModType.TMT6 },
      // TMTpro reagent
      {304.2, ModType.TMTpro }, {608.4, ModType.TMTpro }, {361.2, ModType.TMTpro }, {320.2, ModType.TMTpro },
      {57.0, ModType.Carbamidomethyl }, {16.0, ModType.Oxidation }
    };

    /// <summary>
    /// Types that count as TMT for IsTMTType.
    /// </summary>
    public static HashSet<ModType> TMTMods = new HashSet<ModType>() { ModType.TMT6, ModType.TMTpro };

    /// <summary>
    /// Longest bracket content that GetModsFromSequence accepts.
    /// </summary>
    const int MAX_MOD_LEN = 20;

    /// <summary>
    /// Returns an empty list when HasTMTMods is false. Otherwise it returns the stored list for the
    /// TMT type itself, not a copy, so changes made by the caller alter the table. Throws for a TMT
    /// type missing from the chosen table.
    /// </summary>
    public static List<string> GetTMTSpecialStrings(RefinementParams refinement_params)
    {
      List<string> tmt_strings = new List<string>();
      if (!refinement_params.HasTMTMods.Value)
        return tmt_strings;
      var tmt_type = refinement_params.TMTModType;
      var analyzer_type = refinement_params.GetAnalyzerType();
      var mod_to_special_string_dictionary = (analyzer_type == Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils.AnalyzerType.Exactive ||
                                          analyzer_type == Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils.AnalyzerType.QExactive) ?
                                          TMTModToLowResSkylineSpecialString : TMTModToHighResSkylineSpecialString;
      if (!mod_to_special_string_dictionary.ContainsKey(tmt_type))
      {
        throw new ApplicationException(String.Format("Undefined TMT Modification {0}", tmt_type.ToString()));
      }
      tmt_strings = mod_to_special_string_dictionary[tmt_type];
      return tmt_strings;
    }

    /// <summary>
    /// Drops every character inside brackets by tracking bracket depth, e.g. AC[57.0]K gives ACK;
    /// throws when the depth has not returned to zero at the end.
    /// </summary>
    public static string GetUnModifiedSequence(string seq)
    {
      var sb = new StringBuilder();
      int text_mod = 0; // internal flag to ensure modifications are within brackets
      foreach (var c in seq)
      {
        if (c == '[')
          text_mod++;
        else if (c == ']')
          text_mod--;
        else if (text_mod == 0)
          sb.Append(c);
      }
      if (text_mod != 0)
        throw new ApplicationException("Unbalanced modification brackets in peptide sequence");
      return sb.ToString();
    }

    /// <summary>
    /// Scans the sequence once: each letter advances the residue count, and each bracket's text
    /// becomes a Modification at the current count. BIndex is the number of residues before the
    /// bracket and YIndex is len - BIndex + 1. For PEP[16.0]TIDE, len is 7 and the mod gets BIndex
    /// 3, YIndex 5; an N-terminal mod as in [229.2]PEPTIDE gets BIndex 0, YIndex 8.
    /// </summary>
    public static List<ModificationUtils.Modification> GetModsFromSequence(string seq)
    {
      // This also validates the brackets, so unbalanced input throws here before any parsing.
      int len = GetUnModifiedSequence(seq).Length;
      List<ModificationUtils.Modification> mods = new List<ModificationUtils.Modification>();

      int mod_index = 0;
      int ind = 0;
      while (ind < seq.Length)
      {
        var c = seq[ind++];
        // Digits, spaces or a stray ']' outside brackets are rejected.
        if (c != '[' && !char.IsLetter(c))
          throw new ApplicationException(String.Format("Illegal modification character outside of [] brackets: {0}", c));
        if (c == '[')
        {
          var mod_mass = new StringBuilder();
          // Collection stops at ']' or once MAX_MOD_LEN + 1 characters are held, which the length
          // check below turns into an exception.
          while (ind < seq.Length && (c = seq[ind++]) != ']' && mod_mass.Length <= MAX_MOD_LEN)
            mod_mass.Append(c);
          if (ind > seq.Length)
            throw new ApplicationException(String.Format("Index {0} is out of bounds {1} for sequence {2}\nCheck that the modification ends in a ']'", ind, seq.Length, seq));
          if (mod_mass.Length > MAX_MOD_LEN)
            throw new ApplicationException(String.Format("Modification {0} with length {1} is longer than maximum {2}\nCheck that the modification ends in a ']'", mod_mass.ToString(), mod_mass.Length, MAX_MOD_LEN));
          mods.Add(new Modification(mod_index, len - mod_index + 1, mod_mass.ToString()));
        }
        else
          mod_index++;
      }
      return mods;
    }

    public enum ModType { Unknown, Carbamidomethyl, Oxidation, TMT6, TMTpro }
    public enum FragmentType { Unknown, Reporter, Y, B }
    /// <summary>
    /// Only the first character decides the type, and the match is case-sensitive; 'T' matches the
    /// TMT- reporter names.
    /// </summary>
    public static FragmentType GetFragmentTypeFromString(string fragment_name)
    {
      var type = ModificationUtils.FragmentType.Unknown;
      // Expecting fragment names like y2^2, b5, y15^3, y4-H2O^2
      if (fragment_name.IsNullOrEmpty())
        return type;
      char type_char = fragment_name[0];
      switch (type_char)
      {
        case 'b':
          type = ModificationUtils.FragmentType.B;
          break;
        case 'y':
          type = ModificationUtils.FragmentType.Y;
          break;
        case 'T':
          type = ModificationUtils.FragmentType.Reporter;
          break;
        default:
          type = ModificationUtils.FragmentType.Unknown;
          break;
      }
      return type;
    }

    /// <summary>
    /// Returns -1 for unknown and reporter fragments and when the regex does not match. Otherwise
    /// it parses capture group 1, which must hold an integer or int.Parse throws.
    /// </summary>
    public static int GetFragmentIndex(Regex re, string fragment_name, ModificationUtils.FragmentType fragment_type)
    {
      int frag_index = -1;
      if (fragment_type == FragmentType.Unknown || fragment_type == FragmentType.Reporter)
        return frag_index;
      var match = re.Match(fragment_name);
      if (match.Success)
        frag_index = int.Parse(match.Groups[1].Value);
      return frag_index;
    }

    public class MassRange
    {
      public double FirstMass { get; }
      public double LastMass { get; }
      public MassRange(double first_mass, double last_mass)
      {
        FirstMass = first_mass;
        LastMass = last_mass;
      }
    }

    /// <summary>
    /// Both keys are present, so the lookup in GetMassRangeForTMTState never fails.
    /// </summary>
    static Dictionary<bool, MassRange> HasTMTModsToDefaultMassRange = new Dictionary<bool, MassRange>()
    {
      { true, new MassRange(120, 1420) },
      { false, new MassRange(200, 1500) }
    };
    static MassRange _small_molecule_mass_range = new MassRange(30, 2000);

    static MassRange GetMassRangeForTMTState(bool has_tmt)
    {
      return HasTMTModsToDefaultMassRange[has_tmt];
    }

    /// <summary>
    /// Molecule documents get 30 to 2000 whatever their TMT state; otherwise TMT documents get 120
    /// to 1420 and all others 200 to 1500.
    /// </summary>
    public static MassRange GetMassRangeForDocumentState(RefinementParams refinement_params)
    {
      if (refinement_params.DocumentMode == DocumentMode.Molecule)
        return _small_molecule_mass_range;
      return GetMassRangeForTMTState(refinement_params.HasTMTMods.Value);
    }
  }
}
