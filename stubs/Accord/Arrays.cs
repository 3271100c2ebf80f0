// Stand-in for Accord.Math and Accord.Statistics (Accord is not served): the vector, matrix and
// summary-statistics helpers the assay refinement program calls. Ranges given by start and end
// indexes exclude the end; matrices are rectangular arrays.
using System;
using System.Linq;

namespace Accord.Math
{
    public static partial class Matrix
    {
        public static T[,] Create<T>(int rows, int columns, T value)
        {
            var result = new T[rows, columns];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    result[i, j] = value;
            return result;
        }

        public static int Rows<T>(this T[,] matrix) => matrix.GetLength(0);

        public static int Columns<T>(this T[,] matrix) => matrix.GetLength(1);

        public static T[] GetRow<T>(this T[,] matrix, int row) =>
            Enumerable.Range(0, matrix.Columns()).Select(j => matrix[row, j]).ToArray();

        public static T[] GetColumn<T>(this T[,] matrix, int column) =>
            Enumerable.Range(0, matrix.Rows()).Select(i => matrix[i, column]).ToArray();

        public static T[,] SetRow<T>(this T[,] matrix, int row, T[] values)
        {
            for (int j = 0; j < values.Length; j++)
                matrix[row, j] = values[j];
            return matrix;
        }

        public static T[,] SetColumn<T>(this T[,] matrix, int column, T[] values)
        {
            for (int i = 0; i < values.Length; i++)
                matrix[i, column] = values[i];
            return matrix;
        }

        public static T[] Get<T>(this T[] source, int start, int end) => source.Skip(start).Take(end - start).ToArray();

        public static T[,] Get<T>(this T[,] source, int start_row, int end_row, int start_column, int end_column)
        {
            var result = new T[end_row - start_row, end_column - start_column];
            for (int i = start_row; i < end_row; i++)
                for (int j = start_column; j < end_column; j++)
                    result[i - start_row, j - start_column] = source[i, j];
            return result;
        }

        /// <summary>Row after row.</summary>
        public static T[] Flatten<T>(this T[,] matrix) => matrix.Cast<T>().ToArray();

        public static T[,] Reshape<T>(this T[] values, int rows, int columns)
        {
            var result = new T[rows, columns];
            for (int k = 0; k < rows * columns; k++)
                result[k / columns, k % columns] = values[k];
            return result;
        }

        public static double Max(this double[] values) => Enumerable.Max(values);

        public static double Max(this double[,] matrix) => matrix.Cast<double>().Max();

        public static int ArgMax(this double[] values) => Array.IndexOf(values, values.Max());

        public static int ArgMin(this double[] values) => Array.IndexOf(values, values.Min());

        public static double Dot(this double[] a, double[] b) => a.Zip(b, (x, y) => x * y).Sum();

        public static double[] Multiply(this double[] values, double factor) => values.Select(x => x * factor).ToArray();

        public static void Clear<T>(this T[] values) => Array.Clear(values, 0, values.Length);
    }

    public static class Vector
    {
        public static T[] Create<T>(int length, T value) => Enumerable.Repeat(value, length).ToArray();

        /// <summary>From start, in steps, up to but not including end.</summary>
        public static double[] Range(double start, double end, double step)
        {
            int count = System.Math.Max(0, (int)System.Math.Ceiling((end - start) / step));
            return Enumerable.Range(0, count).Select(i => start + i * step).ToArray();
        }

        /// <summary>Sorts in place, ascending or descending.</summary>
        public static void Sort<T>(T[] values, bool stable = false, bool asc = true)
        {
            var sorted = asc ? values.OrderBy(x => x).ToArray() : values.OrderByDescending(x => x).ToArray();
            sorted.CopyTo(values, 0);
        }
    }

    public static class Elementwise
    {
        public static double[] Divide(double[] values, double divisor) => values.Select(x => x / divisor).ToArray();
    }
}

namespace Accord.Statistics
{
    public enum QuantileMethod { Default, R1, R2, R3, R4, R5, R6, R7, R8, R9 }

    public static class Measures
    {
        /// <summary>The middle value, or the mean of the two middle values.</summary>
        public static double Median(this double[] values, bool alreadySorted = false, QuantileMethod type = QuantileMethod.Default, bool inPlace = false)
        {
            // The inPlace and type arguments are ignored in this stub: the caller's array is never
            // reordered, unlike Accord, which sorts the given array itself when inPlace is true.
            var sorted = alreadySorted ? values : values.OrderBy(x => x).ToArray();
            int n = sorted.Length;
            if (n == 0) return double.NaN;
            return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2.0;
        }

        public static double Median(int[] values) => values.Select(x => (double)x).ToArray().Median();

        public static double Mean(this double[] values) => values.Length == 0 ? double.NaN : values.Average();

        /// <summary>Divides by n - 1 when unbiased, so a single value gives NaN.</summary>
        public static double StandardDeviation(this double[] values, bool unbiased = true)
        {
            double mean = values.Mean();
            double n = unbiased ? values.Length - 1 : values.Length;
            return System.Math.Sqrt(values.Sum(x => (x - mean) * (x - mean)) / n);
        }
    }
}
