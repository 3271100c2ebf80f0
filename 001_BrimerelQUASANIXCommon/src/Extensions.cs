/*
 * Extension helpers for padding sequences, slicing arrays, title-casing text and reading enum
 * Description text, plus mass-spectrometry conversions. ToMass and ToMz use the same proton
 * constant and undo each other for any nonzero charge.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.QUASANIX.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Proton rest mass in daltons, applied once per unit of charge.
        /// </summary>
        private const double Proton = 1.007276466812;

        public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> list, int count, T defaultValue)
        {
            // Appends count defaults before taking, so exactly count items come out: three items
            // with count 5 give those three, then two defaults.
            return list.Concat(Enumerable.Repeat(defaultValue, count)).Take(count);
        }

        public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> list, int count, Func<T> defaultFactory)
        {
            // The factory runs lazily, only once for each padding item actually taken.
            return list.Concat(Enumerable.Range(0, count).Select(i => defaultFactory())).Take(count);
        }

        public static void Split<T>(this T[] array, int index, out T[] first, out T[] second)
        {
            // An index past the end puts everything in first and leaves second empty.
            first = array.Take(index).ToArray();
            second = array.Skip(index).ToArray();
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static string ToTitleCase(this string s)
        {
            // Lowercasing first matters because ToTitleCase leaves all-capital words untouched.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

		public static string GetDescription<T>(this T enumVal)
		{
			// The value must match one declared member name; with no Description the name itself
			// is returned.
			var memInfo = typeof(T).GetMember(enumVal.ToString());
			var attributes = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
			return attributes.Length > 0 ? ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description : enumVal.ToString();
		}

        public static double ToMass(this double mz, int charge = 1)
        {
            if (charge == 0)
                throw new DivideByZeroException("Charge cannot be zero");

            // For mz 500 at charge 2: 2*500 - 2*1.007276 = 997.985447. A negative charge adds the
            // proton masses instead.
            return Math.Abs(charge) * mz - (charge * Proton);
        }

        public static double ToMz(this double mass, int charge = 1)
        {
            if (charge == 0)
                throw new DivideByZeroException("Charge cannot be zero");

            // For 997.985447 at charge 2: 498.992724 + 1.007276 = 500.
            return mass / Math.Abs(charge) + Math.Sign(charge) * Proton;
        }

        public static double ToPPM(this double experimentalMass, double theoreticalMass)
        {
            // Signed error: 500.0025 against 500 gives 5 ppm. A zero theoretical mass yields
            // infinity or NaN rather than an exception.
            return (experimentalMass - theoreticalMass) / theoreticalMass * 1000000;
        }

    }
}
