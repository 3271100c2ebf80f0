// Stand-in for Accord.Statistics.Analysis.KernelDiscriminantAnalysis (Accord is not served):
// kernel Fisher discriminant analysis, with the generalized eigen-solve handed to MathNet.Numerics.
using System.Linq;
using Accord.Statistics.Kernels;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Analysis
{
    public class KernelDiscriminantAnalysis
    {
        private readonly double[][] inputs;
        private readonly int[] outputs;
        private readonly IKernel kernel;
        private Matrix<double> alphas; // columns: discriminant directions in kernel space
        private int[] classes;
        /// <summary>Regularization added to the within-class scatter.</summary>
        private const double Regularization = 1e-4;

        public KernelDiscriminantAnalysis(double[][] inputs, int[] outputs, IKernel kernel)
        {
            this.inputs = inputs;
            this.outputs = outputs;
            this.kernel = kernel;
        }

        /// <summary>Discriminants whose eigenvalue is not above this are dropped.</summary>
        public double Threshold { get; set; }
        /// <summary>Each class's mean on the first discriminant, classes in ascending order.</summary>
        public double[] Means { get; private set; }

        public void Compute()
        {
            int n = inputs.Length;
            var K = Matrix<double>.Build.Dense(n, n, (i, j) => kernel.Function(inputs[i], inputs[j]));
            var mTotal = K.RowSums() / n;
            classes = outputs.Distinct().OrderBy(c => c).ToArray();
            var between = Matrix<double>.Build.Dense(n, n);
            var within = Matrix<double>.Build.Dense(n, n);
            foreach (var c in classes)
            {
                var idx = Enumerable.Range(0, n).Where(i => outputs[i] == c).ToArray();
                var Kc = Matrix<double>.Build.Dense(n, idx.Length, (i, j) => K[i, idx[j]]);
                var mc = Kc.RowSums() / idx.Length;
                var d = mc - mTotal;
                between += idx.Length * d.OuterProduct(d);
                var centering = Matrix<double>.Build.DenseIdentity(idx.Length) - 1.0 / idx.Length;
                within += Kc * centering * Kc.Transpose();
            }
            within += Regularization * Matrix<double>.Build.DenseIdentity(n);

            var evd = (within.Inverse() * between).Evd();
            var order = Enumerable.Range(0, n).OrderByDescending(i => evd.EigenValues[i].Real)
                .Where(i => evd.EigenValues[i].Real > Threshold).Take(System.Math.Max(1, classes.Length - 1)).ToArray();
            alphas = Matrix<double>.Build.Dense(n, order.Length, (i, j) => evd.EigenVectors[i, order[j]]);
            // The training rows' projections come from K itself, without evaluating the kernel again.
            var projected = K * alphas;
            Means = classes.Select(c => Enumerable.Range(0, n).Where(i => outputs[i] == c)
                .Average(i => order.Length > 0 ? projected[i, 0] : 0)).ToArray();
        }

        /// <summary>Projects x on the first discriminants, padding with zeros past those found.</summary>
        public double[] Transform(double[] x, int dimensions)
        {
            var k = Vector<double>.Build.Dense(inputs.Length, i => kernel.Function(inputs[i], x));
            var projected = k * alphas;
            return Enumerable.Range(0, dimensions).Select(d => d < projected.Count ? projected[d] : 0).ToArray();
        }

        /// <summary>Labels each input with the class whose mean lies nearest on the first discriminant.</summary>
        public int[] Classify(double[][] values)
        {
            return values.Select(v =>
            {
                double p = Transform(v, 1)[0];
                int best = 0;
                for (int c = 1; c < classes.Length; c++)
                    if (System.Math.Abs(p - Means[c]) < System.Math.Abs(p - Means[best])) best = c;
                return classes[best];
            }).ToArray();
        }
    }
}
