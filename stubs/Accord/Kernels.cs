// Stand-in for Accord.Statistics.Kernels (Accord is not served): the kernel interface the
// discriminant analysis node takes, and a Gaussian and a linear kernel for the host to hand in.
namespace Accord.Statistics.Kernels
{
    public interface IKernel
    {
        double Function(double[] x, double[] y);
    }

    public class Linear : IKernel
    {
        public double Function(double[] x, double[] y)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++) sum += x[i] * y[i];
            return sum;
        }
    }

    public class Gaussian : IKernel
    {
        public Gaussian(double sigma = 1) { Sigma = sigma; }
        public double Sigma { get; set; }

        public double Function(double[] x, double[] y)
        {
            double d = 0;
            for (int i = 0; i < x.Length; i++) d += (x[i] - y[i]) * (x[i] - y[i]);
            return System.Math.Exp(-d / (2 * Sigma * Sigma));
        }
    }
}
