// Stand-in for the AForge.Neuro and Accord.Neuro neural-network libraries (neither is served): layered
// activation networks, deep belief networks of restricted Boltzmann machines, their weight initializers and
// the contrastive divergence, backpropagation and resilient backpropagation learning the DBN nodes call.
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Neuro;
using Accord.Neuro.Networks;
using AForge.Neuro;
using AForge.Neuro.Learning;
using MathNet.Numerics.Distributions;

namespace AForge.Neuro
{
    public interface IActivationFunction
    {
        double Function(double x);
        /// <summary>The derivative, given the function's output y.</summary>
        double Derivative2(double y);
    }

    /// <summary>A fully connected layer: Weights[neuron][input] and one threshold (bias) per neuron.</summary>
    public class ActivationLayer
    {
        public ActivationLayer(int neurons, int inputs, IActivationFunction function)
        {
            Weights = Enumerable.Range(0, neurons).Select(_ => new double[inputs]).ToArray();
            Thresholds = new double[neurons];
            ActivationFunction = function;
        }

        public double[][] Weights { get; }
        public double[] Thresholds { get; }
        public IActivationFunction ActivationFunction { get; }

        public double[] Compute(double[] input) =>
            Weights.Select((_, j) => ActivationFunction.Function(Net(j, input))).ToArray();

        protected double Net(int neuron, double[] input)
        {
            double sum = Thresholds[neuron];
            for (int i = 0; i < input.Length; i++) sum += Weights[neuron][i] * input[i];
            return sum;
        }
    }

    public class ActivationNetwork
    {
        public ActivationLayer[] Layers { get; protected set; } = new ActivationLayer[0];

        public double[] Compute(double[] input)
        {
            foreach (var layer in Layers) input = layer.Compute(input);
            return input;
        }
    }
}

namespace AForge.Neuro.Learning
{
    public interface ISupervisedLearning
    {
        double RunEpoch(double[][] input, double[][] output);
    }

    public interface IUnsupervisedLearning
    {
        double RunEpoch(double[][] input);
    }

    /// <summary>Gradients of half the squared error; index [layer][neuron][input], the threshold after the inputs.</summary>
    internal static class Gradient
    {
        public static double[][][] Zero(ActivationNetwork network) =>
            network.Layers.Select(l => l.Weights.Select(w => new double[w.Length + 1]).ToArray()).ToArray();

        /// <summary>Adds one sample's gradient to sums and returns its error.</summary>
        public static double Accumulate(ActivationNetwork network, double[] input, double[] desired, double[][][] sums)
        {
            var layers = network.Layers;
            var outputs = new double[layers.Length + 1][];
            outputs[0] = input;
            for (int l = 0; l < layers.Length; l++) outputs[l + 1] = layers[l].Compute(outputs[l]);

            double error = 0;
            var top = outputs[layers.Length];
            var delta = new double[top.Length];
            for (int j = 0; j < top.Length; j++)
            {
                double e = top[j] - desired[j];
                error += e * e / 2;
                delta[j] = e * layers[layers.Length - 1].ActivationFunction.Derivative2(top[j]);
            }
            for (int l = layers.Length - 1; l >= 0; l--)
            {
                var below = outputs[l];
                var next = new double[below.Length];
                for (int j = 0; j < delta.Length; j++)
                {
                    for (int i = 0; i < below.Length; i++)
                    {
                        sums[l][j][i] += delta[j] * below[i];
                        next[i] += delta[j] * layers[l].Weights[j][i];
                    }
                    sums[l][j][below.Length] += delta[j];
                }
                if (l > 0)
                    for (int i = 0; i < next.Length; i++) next[i] *= layers[l - 1].ActivationFunction.Derivative2(below[i]);
                delta = next;
            }
            return error;
        }

        public static void Apply(ActivationNetwork network, double[][][] change)
        {
            for (int l = 0; l < change.Length; l++)
                for (int j = 0; j < change[l].Length; j++)
                {
                    var weights = network.Layers[l].Weights[j];
                    for (int i = 0; i < weights.Length; i++) weights[i] += change[l][j][i];
                    network.Layers[l].Thresholds[j] += change[l][j][weights.Length];
                }
        }
    }

    /// <summary>Online gradient descent with momentum; an epoch returns half its summed squared error.</summary>
    public class BackPropagationLearning : ISupervisedLearning
    {
        private readonly ActivationNetwork network;
        private double[][][] previous;

        public BackPropagationLearning(ActivationNetwork network) { this.network = network; }

        public double LearningRate { get; set; } = 0.1;
        public double Momentum { get; set; }

        public double RunEpoch(double[][] input, double[][] output)
        {
            double error = 0;
            for (int s = 0; s < input.Length; s++)
            {
                var gradient = Gradient.Zero(network);
                error += Gradient.Accumulate(network, input[s], output[s], gradient);
                previous = previous ?? Gradient.Zero(network);
                for (int l = 0; l < gradient.Length; l++)
                    for (int j = 0; j < gradient[l].Length; j++)
                        for (int i = 0; i < gradient[l][j].Length; i++)
                            previous[l][j][i] = Momentum * previous[l][j][i] - LearningRate * gradient[l][j][i];
                Gradient.Apply(network, previous);
            }
            return error;
        }
    }
}

namespace Accord.Neuro
{
    /// <summary>An activation function whose unit can also be sampled.</summary>
    public interface IStochasticFunction : IActivationFunction
    {
        /// <summary>A random state of the unit for the net input x.</summary>
        double Generate(double x);
    }

    public class StochasticNetworkLayer : ActivationLayer
    {
        public StochasticNetworkLayer(IStochasticFunction function, int neurons, int inputs) : base(neurons, inputs, function) { }

        public double[] Generate(double[] input) =>
            Weights.Select((_, j) => ((IStochasticFunction)ActivationFunction).Generate(Net(j, input))).ToArray();
    }

    /// <summary>Draws every weight from a normal distribution around zero; thresholds start at zero.</summary>
    public class GaussianWeights
    {
        private readonly ActivationNetwork network;
        private readonly double standardDeviation;

        public GaussianWeights(ActivationNetwork network, double standardDeviation)
        {
            this.network = network;
            this.standardDeviation = standardDeviation;
        }

        public void Randomize()
        {
            foreach (var layer in network.Layers)
            {
                foreach (var weights in layer.Weights)
                    for (int i = 0; i < weights.Length; i++) weights[i] = Normal.Sample(Random.Shared, 0, standardDeviation);
                Array.Clear(layer.Thresholds);
            }
        }
    }

    /// <summary>
    /// Nguyen-Widrow initialization: each neuron's random weights are scaled to the length
    /// 0.7 * neurons^(1/inputs), so the neurons' active regions spread over the input range.
    /// </summary>
    public class NguyenWidrow
    {
        private readonly ActivationNetwork network;

        public NguyenWidrow(ActivationNetwork network) { this.network = network; }

        public void Randomize()
        {
            foreach (var layer in network.Layers)
            {
                double beta = 0.7 * System.Math.Pow(layer.Weights.Length, 1.0 / System.Math.Max(1, layer.Weights[0].Length));
                for (int j = 0; j < layer.Weights.Length; j++)
                {
                    var weights = layer.Weights[j];
                    for (int i = 0; i < weights.Length; i++) weights[i] = Random.Shared.NextDouble() - 0.5;
                    double norm = System.Math.Sqrt(weights.Sum(w => w * w));
                    for (int i = 0; i < weights.Length; i++) weights[i] *= beta / norm;
                    layer.Thresholds[j] = beta * (2 * Random.Shared.NextDouble() - 1);
                }
            }
        }
    }
}

namespace Accord.Neuro.ActivationFunctions
{
    /// <summary>A binary unit, on with the logistic probability of its net input.</summary>
    public class BernoulliFunction : IStochasticFunction
    {
        public double Function(double x) => 1 / (1 + System.Math.Exp(-x));
        public double Derivative2(double y) => y * (1 - y);
        public double Generate(double x) => Random.Shared.NextDouble() < Function(x) ? 1 : 0;
    }

    /// <summary>A real-valued unit: its mean is its net input, its samples add unit-variance noise.</summary>
    public class GaussianFunction : IStochasticFunction
    {
        public double Function(double x) => x;
        public double Derivative2(double y) => 1;
        public double Generate(double x) => Normal.Sample(Random.Shared, x, 1);
    }
}

namespace Accord.Neuro.Networks
{
    /// <summary>
    /// A hidden layer computed from the visible units, and a visible layer that reconstructs them with the
    /// hidden layer's weights transposed and thresholds of its own.
    /// </summary>
    public class RestrictedBoltzmannMachine : ActivationNetwork
    {
        public RestrictedBoltzmannMachine(IStochasticFunction hidden, IStochasticFunction visible, int inputs, int neurons)
        {
            Hidden = new StochasticNetworkLayer(hidden, neurons, inputs);
            Visible = new StochasticNetworkLayer(visible, inputs, neurons);
            Layers = new ActivationLayer[] { Hidden };
        }

        public StochasticNetworkLayer Hidden { get; }
        public StochasticNetworkLayer Visible { get; }

        public void UpdateVisibleWeights()
        {
            for (int i = 0; i < Visible.Weights.Length; i++)
                for (int j = 0; j < Hidden.Weights.Length; j++) Visible.Weights[i][j] = Hidden.Weights[j][i];
        }
    }

    /// <summary>Restricted Boltzmann machines stacked so that each one's hidden layer is the next one's input.</summary>
    public class DeepBeliefNetwork : ActivationNetwork
    {
        private readonly int inputsCount;

        public DeepBeliefNetwork(IStochasticFunction function, int inputsCount, params int[] hiddenNeurons)
        {
            this.inputsCount = inputsCount;
            foreach (int neurons in hiddenNeurons) Push(neurons, function);
        }

        public List<RestrictedBoltzmannMachine> Machines { get; } = new List<RestrictedBoltzmannMachine>();

        public void Push(int neurons, IStochasticFunction function) => Push(neurons, function, function);

        public void Push(int neurons, IStochasticFunction hidden, IStochasticFunction visible)
        {
            int inputs = Machines.Count == 0 ? inputsCount : Machines[Machines.Count - 1].Hidden.Weights.Length;
            Machines.Add(new RestrictedBoltzmannMachine(hidden, visible, inputs, neurons));
            Layers = Machines.Select(m => m.Hidden).ToArray();
        }

        public void Pop()
        {
            Machines.RemoveAt(Machines.Count - 1);
            Layers = Machines.Select(m => m.Hidden).ToArray();
        }

        public void UpdateVisibleWeights() => Machines.ForEach(m => m.UpdateVisibleWeights());

        /// <summary>Samples every layer in turn from the states of the one below.</summary>
        public double[] GenerateOutput(double[] input)
        {
            foreach (var machine in Machines) input = machine.Hidden.Generate(input);
            return input;
        }

        /// <summary>Runs top-layer states down through every visible layer to the input width.</summary>
        public double[] Reconstruct(double[] output)
        {
            for (int i = Machines.Count - 1; i >= 0; i--) output = Machines[i].Visible.Compute(output);
            return output;
        }

        /// <summary>The input as the layer at the index sees it, computed through the layers below.</summary>
        internal double[] InputOf(int layer, double[] input)
        {
            for (int i = 0; i < layer; i++) input = Machines[i].Hidden.Compute(input);
            return input;
        }
    }
}

namespace Accord.Neuro.Learning
{
    /// <summary>
    /// One-step contrastive divergence for one machine: sample the hidden units from the data, reconstruct
    /// the visible units, and move the weights by the difference of the two correlations. An epoch returns
    /// the summed squared reconstruction error.
    /// </summary>
    public class ContrastiveDivergenceLearning : IUnsupervisedLearning
    {
        private readonly StochasticNetworkLayer hidden, visible;
        private readonly double[][] weightSteps;
        private readonly double[] visibleSteps;

        public ContrastiveDivergenceLearning(StochasticNetworkLayer hidden, StochasticNetworkLayer visible)
        {
            this.hidden = hidden;
            this.visible = visible;
            weightSteps = hidden.Weights.Select(w => new double[w.Length + 1]).ToArray();
            visibleSteps = new double[visible.Thresholds.Length];
        }

        public double LearningRate { get; set; } = 0.1;
        public double Momentum { get; set; } = 0.9;
        public double Decay { get; set; } = 0.01;

        public double RunEpoch(double[][] input)
        {
            int m = visibleSteps.Length;
            var gradient = weightSteps.Select(w => new double[m + 1]).ToArray();
            var visibleGradient = new double[m];
            double error = 0;
            foreach (var v0 in input)
            {
                var h0 = hidden.Compute(v0);
                var v1 = visible.Compute(hidden.Generate(v0));
                var h1 = hidden.Compute(v1);
                for (int j = 0; j < h0.Length; j++)
                {
                    for (int i = 0; i < m; i++) gradient[j][i] += h0[j] * v0[i] - h1[j] * v1[i];
                    gradient[j][m] += h0[j] - h1[j];
                }
                for (int i = 0; i < m; i++)
                {
                    visibleGradient[i] += v0[i] - v1[i];
                    error += (v0[i] - v1[i]) * (v0[i] - v1[i]);
                }
            }
            if (input.Length == 0) return 0;

            for (int j = 0; j < weightSteps.Length; j++)
            {
                for (int i = 0; i < m; i++)
                {
                    weightSteps[j][i] = Momentum * weightSteps[j][i]
                        + LearningRate * (gradient[j][i] / input.Length - Decay * hidden.Weights[j][i]);
                    hidden.Weights[j][i] += weightSteps[j][i];
                    visible.Weights[i][j] = hidden.Weights[j][i];
                }
                weightSteps[j][m] = Momentum * weightSteps[j][m] + LearningRate * gradient[j][m] / input.Length;
                hidden.Thresholds[j] += weightSteps[j][m];
            }
            for (int i = 0; i < m; i++)
            {
                visibleSteps[i] = Momentum * visibleSteps[i] + LearningRate * visibleGradient[i] / input.Length;
                visible.Thresholds[i] += visibleSteps[i];
            }
            return error;
        }
    }

    /// <summary>Trains one machine of a deep belief network, unsupervised, on the input the layers below give it.</summary>
    public class DeepBeliefNetworkLearning
    {
        private readonly DeepBeliefNetwork network;
        private readonly Dictionary<int, IUnsupervisedLearning> algorithms = new Dictionary<int, IUnsupervisedLearning>();

        public DeepBeliefNetworkLearning(DeepBeliefNetwork network) { this.network = network; }

        /// <summary>Makes the learning for a machine from its hidden layer, its visible layer and its index.</summary>
        public Func<StochasticNetworkLayer, StochasticNetworkLayer, int, IUnsupervisedLearning> Algorithm { get; set; }
        public int LayerIndex { get; set; }

        public IUnsupervisedLearning GetLayerAlgorithm(int index)
        {
            if (!algorithms.TryGetValue(index, out var algorithm))
                algorithms[index] = algorithm = Algorithm(network.Machines[index].Hidden, network.Machines[index].Visible, index);
            return algorithm;
        }

        public double[][][] GetLayerInput(double[][][] batches) =>
            batches.Select(batch => batch.Select(x => network.InputOf(LayerIndex, x)).ToArray()).ToArray();

        public double RunEpoch(double[][][] batches) => batches.Sum(batch => GetLayerAlgorithm(LayerIndex).RunEpoch(batch));
    }

    /// <summary>Trains one layer of a deep belief network, supervised, on the input the layers below give it.</summary>
    public class DeepNeuralNetworkLearning
    {
        private readonly DeepBeliefNetwork network;
        private ISupervisedLearning algorithm;

        public DeepNeuralNetworkLearning(DeepBeliefNetwork network) { this.network = network; }

        /// <summary>Makes the learning for the layer's machine, given as a one-layer network, and its index.</summary>
        public Func<ActivationNetwork, int, ISupervisedLearning> Algorithm { get; set; }
        public int LayerIndex { get; set; }

        public double[][] GetLayerInput(double[][] input) => input.Select(x => network.InputOf(LayerIndex, x)).ToArray();

        public double RunEpoch(double[][] input, double[][] output)
        {
            algorithm = algorithm ?? Algorithm(network.Machines[LayerIndex], LayerIndex);
            return algorithm.RunEpoch(input, output);
        }
    }

    /// <summary>
    /// Resilient backpropagation (iRprop-) over the whole epoch: each weight has its own step, grown while its
    /// gradient keeps its sign and shrunk when the sign flips. The samples run on one thread here.
    /// </summary>
    public class ParallelResilientBackpropagationLearning : ISupervisedLearning
    {
        private readonly ActivationNetwork network;
        private readonly double[][][] steps, previous;

        public ParallelResilientBackpropagationLearning(ActivationNetwork network)
        {
            this.network = network;
            steps = Gradient.Zero(network);
            previous = Gradient.Zero(network);
            foreach (var step in steps.SelectMany(l => l)) Array.Fill(step, 0.0125);
        }

        public double RunEpoch(double[][] input, double[][] output)
        {
            var gradient = Gradient.Zero(network);
            double error = 0;
            for (int s = 0; s < input.Length; s++) error += Gradient.Accumulate(network, input[s], output[s], gradient);

            var change = Gradient.Zero(network);
            for (int l = 0; l < gradient.Length; l++)
                for (int j = 0; j < gradient[l].Length; j++)
                    for (int i = 0; i < gradient[l][j].Length; i++)
                    {
                        double g = gradient[l][j][i], sign = g * previous[l][j][i];
                        if (sign > 0) steps[l][j][i] = System.Math.Min(steps[l][j][i] * 1.2, 50);
                        else if (sign < 0) { steps[l][j][i] = System.Math.Max(steps[l][j][i] * 0.5, 1e-6); g = 0; }
                        change[l][j][i] = -System.Math.Sign(g) * steps[l][j][i];
                        previous[l][j][i] = g;
                    }
            Gradient.Apply(network, change);
            return error;
        }
    }
}

namespace Accord.Statistics
{
    public static class Tools
    {
        /// <summary>Deals the indexes 0..size-1, shuffled, into the given number of groups of near-equal size.</summary>
        public static int[][] RandomGroups(int size, int groups)
        {
            var order = Enumerable.Range(0, size).ToArray();
            Random.Shared.Shuffle(order);
            return Enumerable.Range(0, groups).Select(g => order.Where((_, i) => i % groups == g).ToArray()).ToArray();
        }
    }
}
