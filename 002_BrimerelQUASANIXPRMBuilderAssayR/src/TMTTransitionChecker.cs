/*
 * Decides from a compound's modification list whether a b or y fragment carries an isobaric tag.
 * The string constructor records the smallest b and y positions of any tag-type modification, and
 * the tag flavour. TransitionContainsTMT then parses a fragment name such as b5 or y7 and reports
 * the flavour when the fragment index reaches the smallest tagged position; otherwise it reports
 * Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class TMTTransitionChecker
    {
        /// <summary>
        /// Captures the digits after a b or y, with any trailing charge signs allowed.
        /// </summary>
        private Regex _re = new Regex(@"[by](\d+)[+-]*", RegexOptions.Compiled);
        // only applies to untagged as tagged function as
        //precursors  and transitions are clearly still tagged
        private int _min_tmt_b_index = -1;
        private int _min_tmt_y_index = -1;

        public TMTTransitionChecker(string compound_name)
        {
            Initialize(ModificationUtils.GetModsFromSequence(compound_name));
        }

        /// <summary>
        /// With no modifications both minima stay -1, so every fragment is reported as Unknown.
        /// </summary>
        public TMTTransitionChecker()
        { }

        public ModificationUtils.ModType TMTModType { get; private set; }

        private void Initialize(List<ModificationUtils.Modification> modifications)
        {
            foreach(var mod in modifications)
            {
                // A minimum of 0 or below counts as unset, so the first tag-type modification
                // always seeds it.
                if(mod.IsTMTType && (_min_tmt_b_index <= 0 || mod.BIndex < _min_tmt_b_index))
                {
                    _min_tmt_b_index = mod.BIndex;
                }

                if (mod.IsTMTType && (_min_tmt_y_index <= 0 || mod.YIndex < _min_tmt_y_index))
                {
                    _min_tmt_y_index = mod.YIndex;
                }
            }

            var contains_tmt6 = modifications.Any(x => x.IsTMT6);

            if (contains_tmt6)
            {
                TMTModType = ModificationUtils.ModType.TMT6;
            }

            // This check runs after the TMT6 check, so TMTpro wins when both are present.
            var contains_tmt_pro = modifications.Any(x => x.IsTMTPro);

            if (contains_tmt_pro)
            {
                TMTModType = ModificationUtils.ModType.TMTpro;
            }
        }

        public ModificationUtils.ModType TransitionContainsTMT(String fragment_name)
        {
            // Both minima must be positive, so a compound with no tag-type modification never
            // reports a tag.
            if(_min_tmt_b_index <= 0 || _min_tmt_y_index <= 0)
            {
                return ModificationUtils.ModType.Unknown;
            }

            var frag_type = ModificationUtils.GetFragmentTypeFromString(fragment_name);

            if(frag_type != ModificationUtils.FragmentType.B && frag_type != ModificationUtils.FragmentType.Y)
            {
                return ModificationUtils.ModType.Unknown;
            }

            var frag_index = ModificationUtils.GetFragmentIndex(_re, fragment_name, frag_type);

            if (frag_index < 1)
            {
                return ModificationUtils.ModType.Unknown;
            }

            // Example: if the smallest tagged b position is 3, then b5 gives 5 >= 3 and returns
            // the tag type, while b2 returns Unknown.
            var has_tmt = (frag_type == ModificationUtils.FragmentType.B && frag_index >= _min_tmt_b_index) ||
                          (frag_type == ModificationUtils.FragmentType.Y && frag_index >= _min_tmt_y_index);

            if(has_tmt)
            {
                return TMTModType;
            }

            return ModificationUtils.ModType.Unknown;
        }


    }
}
