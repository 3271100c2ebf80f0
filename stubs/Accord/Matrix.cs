// Stand-in for Accord.Math (Accord is not served): the matrix helpers the plug-in nodes call.
namespace Accord.Math
{
    public static partial class Matrix
    {
        /// <summary>Splits values into the groups of indexes given.</summary>
        public static T[][] Subgroups<T>(this T[] values, int[][] groups)
        {
            var result = new T[groups.Length][];
            for (int i = 0; i < groups.Length; i++)
            {
                result[i] = new T[groups[i].Length];
                for (int j = 0; j < groups[i].Length; j++)
                    result[i][j] = values[groups[i][j]];
            }
            return result;
        }
    }
}
