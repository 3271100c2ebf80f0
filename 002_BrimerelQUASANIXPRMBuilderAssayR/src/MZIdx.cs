/*
 * Maps m/z values to the nearest bin index on a grid that starts at a minimum mass with fixed
 * spacing, and maps indices back to masses.
 */
using System;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class MZIdx
    {
        private double _minimumMass;
        private double _widthPerBin;

        public MZIdx(double minimumMass, double widthPerBin)
        {
            _minimumMass = minimumMass;
            _widthPerBin = widthPerBin;
        }

        public int BinIdx(double mass)
        {
            // Rounds to the nearest grid point: with minimum 400 and width 2, mass 403.2 gives
            // 1.6, so low bin 1 at 402 and high bin 2 at 404; 404 is nearer, so the result is 2.
            // Ties pick the higher bin, and masses below the minimum give bin 0.
            int low_idx = (int)Math.Max(0, (mass - _minimumMass) / _widthPerBin);
            int high_idx = low_idx + 1;
            double low = IdxToMass(low_idx);
            double high = IdxToMass(high_idx);
            double delta_low = Math.Abs(low - mass);
            double delta_high = Math.Abs(high - mass);

            return (delta_low < delta_high) ? low_idx : high_idx;
        }

        public double IdxToMass(int idx)
        {
            return _minimumMass + (idx * _widthPerBin);
        }
    }
}
