using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Packs.MachineLearning
{
    /// <summary>
    /// Helpers the nodes share to move between host spreads and the arrays the learning code takes.
    /// </summary>
    public static class VAccord
    {
        /// <summary>Writes the model's public state as JSON into a stream positioned at its start.</summary>
        public static MemoryStream SerializeToStream(this object model)
        {
            var stream = new MemoryStream();
            JsonSerializer.Serialize(stream, model, model.GetType());
            stream.Position = 0;
            return stream;
        }

        /// <summary>One array per slice of a spread of spreads.</summary>
        public static double[][] ToJaggedArray2(this ISpread<ISpread<double>> spread)
        {
            return spread.Select(slice => slice.ToArray()).ToArray();
        }

        /// <summary>One label per input row, the labels repeating when there are fewer of them.</summary>
        public static int[] ResizeAndMakeMultiLabels(this ISpread<int> labels, int count)
        {
            return Enumerable.Range(0, count).Select(i => labels[i]).ToArray();
        }

        /// <summary>True when the spread or any of the others has no slices.</summary>
        public static bool IsAnyEmpty(this IEnumerable spread, params IEnumerable[] others)
        {
            return new[] { spread }.Concat(others).Any(s => !s.Cast<object>().Any());
        }

        /// <summary>Replaces the spread's slices with the values.</summary>
        public static void AssignFrom<T>(this ISpread<T> spread, IEnumerable<T> values)
        {
            spread.SliceCount = 0;
            spread.AddRange(values);
        }
    }
}
