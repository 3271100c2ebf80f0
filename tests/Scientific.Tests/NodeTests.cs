/*
 * Drives vvvv plug-in nodes through PluginHost. Create builds each node with one default slice per
 * pin and a logger that records messages; the tests fill input pins by field name, call Evaluate
 * and read the output pins. The model a trainer outputs is passed to the classifier and generate
 * nodes, and the same trainer is then evaluated again to fine-tune, so the order of steps within a
 * test matters. Other tests cover logged refusals of empty or mismatched input, discriminant
 * analysis on two classes, and the cons nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Accord.Neuro.Networks;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions;
using Accord.Statistics.Kernels;
using VVVV.Core.Logging;
using VVVV.Packs.MachineLearning;
using VVVV.PluginInterfaces.V2;
using Xunit;

public class NodeTests
{
    /// <summary>
    /// Keeps every logged message so that tests can look for an exact text, or for none at all.
    /// </summary>
    class Messages : ILogger
    {
        public List<string> Lines = new List<string>();
        public void Log(LogType logType, string message) => Lines.Add(message);
    }

    /// <summary>
    /// xUnit makes a new class instance per test, so each test starts with an empty log.
    /// </summary>
    readonly Messages log = new Messages();

    /// <summary>
    /// Writes the values into the spread PluginHost placed in the named field; the field must exist
    /// with that element type or the cast in Pin fails.
    /// </summary>
    static void Set<X>(object node, string pin, params X[] values) => PluginHost.Pin<X>(node, pin).AssignFrom(values);

    /// <summary>
    /// Makes each row its own Spread&lt;double&gt;, giving the spread-of-spreads shape that the
    /// vector pins take.
    /// </summary>
    static ISpread<double>[] Rows(IEnumerable<double[]> rows) => rows.Select(r => (ISpread<double>)new Spread<double>(r)).ToArray();

    // Two classes of 4-wide binary vectors: the first half lit, or the second.
    static readonly double[][] Vectors =
    {
        new double[] { 1, 1, 0, 0 }, new double[] { 1, 0, 0, 0 }, new double[] { 0, 1, 0, 0 }, new double[] { 1, 1, 1, 0 },
        new double[] { 0, 0, 1, 1 }, new double[] { 0, 0, 1, 0 }, new double[] { 0, 0, 0, 1 }, new double[] { 0, 1, 1, 1 },
    };
    /// <summary>
    /// Classes of Vectors in order: four of class 0, then four of class 1.
    /// </summary>
    static readonly int[] Classes = { 0, 0, 0, 0, 1, 1, 1, 1 };

    /// <summary>
    /// labels sets how many one-hot label rows go with the eight inputs, so any count below 8 gives
    /// a mismatch.
    /// </summary>
    DeepBeliefNetworkTrainerNode Trainer(int labels, bool supervised)
    {
        var node = PluginHost.Create<DeepBeliefNetworkTrainerNode>(log);
        Set(node, "FInput", Rows(Vectors));
        Set(node, "FLabels", Rows(Classes.Take(labels).Select(c => c == 0 ? new double[] { 1, 0 } : new double[] { 0, 1 })));
        // Two hidden sizes, which give the two error series checked later.
        Set(node, "FHidden", 4, 2);
        // The second count, 300, matches the number of fine-tune errors asserted later.
        Set(node, "FEpochs", 100, 300);
        Set(node, "FBatchSize", 4);
        Set(node, "FLearningRate", 0.5);
        Set(node, "FMomentum", 0.5);
        Set(node, "FWeightDecay", 0.001);
        Set(node, "FTrainSupervised", supervised);
        Set(node, "FTrainUnsupervised", true);
        // SpreadMax 8 matches the eight input rows.
        node.Evaluate(8);
        return node;
    }

    [Fact]
    public void TrainerLearnsTheSetAndClassifierLabelsIt()
    {
        var trainer = Trainer(8, true);
        var errors = PluginHost.Pin<ISpread<double>>(trainer, "FError");
        // One error series for each hidden size.
        Assert.Equal(2, errors.SliceCount);
        // Sampling makes single epochs noisy, so the first ten epochs are compared with the last ten.
        foreach (var layer in errors)
            Assert.True(layer.TakeLast(10).Average() < layer.Take(10).Average());

        // The trained model is read from the trainer's output slice and set on other nodes' model
        // pins.
        var model = PluginHost.Pin<DeepBeliefNetwork>(trainer, "FModel")[0];
        var classifier = PluginHost.Create<DeepBeliefNetworkClassifierNode>(log);
        Set(classifier, "FModel", model);
        Set(classifier, "FInput", Rows(Vectors));
        Set(classifier, "FRun", true);
        classifier.Evaluate(8);
        var outputs = PluginHost.Pin<ISpread<double>>(classifier, "FClass")[0].ToArray();
        // Each of the eight inputs yields a bin of two outputs, one per label.
        Assert.Equal(Enumerable.Repeat(2, 8), PluginHost.Pin<int>(classifier, "FClassBin"));
        // The larger value of each pair names the class: index 2i for class 0, index 2i + 1 for
        // class 1.
        for (int i = 0; i < 8; i++)
            Assert.Equal(Classes[i], outputs[2 * i] > outputs[2 * i + 1] ? 0 : 1);

        // A fine-tune frame runs backpropagation over the whole network built by the bang.
        Set(trainer, "FTrainUnsupervised", false);
        // Unsupervised training is turned off first, so the second evaluation only fine-tunes the
        // model the first one built.
        Set(trainer, "FFineTune", true);
        trainer.Evaluate(8);
        var fineTune = PluginHost.Pin<ISpread<double>>(trainer, "FFinalError")[0];
        Assert.Equal(300, fineTune.SliceCount);
        Assert.True(fineTune.Last() < 0.01);
        // Nothing was logged anywhere on the successful path.
        Assert.Empty(log.Lines);

        var generate = PluginHost.Create<DeepBeliefNetworkGenerateNode>(log);
        Set(generate, "FModel", model);
        // Only the first three vectors are generated from.
        Set(generate, "FInput", Rows(Vectors.Take(3)));
        Set(generate, "FRun", true);
        generate.Evaluate(3);
        // Three inputs of width 4 give 12 generated values, in three bins of 4.
        Assert.Equal(12, PluginHost.Pin<ISpread<double>>(generate, "FClass")[0].SliceCount);
        Assert.Equal(new[] { 4, 4, 4 }, PluginHost.Pin<int>(generate, "FClassBin"));
    }

    [Fact]
    public void TrainerFlagsMismatchedLabelsAndNodesSkipEmptyInputs()
    {
        // Only 3 labels for 8 inputs, with supervised training off.
        var trainer = Trainer(3, false);
        Assert.True(PluginHost.Pin<bool>(trainer, "FMismatch")[0]);
        Assert.Contains("DeepBeliefNetwork Trainer: labels don't match inputs", log.Lines);
        // The mismatch is flagged and logged, yet unsupervised training still produces a model.
        Assert.NotNull(PluginHost.Pin<DeepBeliefNetwork>(trainer, "FModel")[0]);

        // A fresh node holds only PluginHost's default slices, so its model slice is null when
        // fine-tuning is asked for.
        var untrained = PluginHost.Create<DeepBeliefNetworkTrainerNode>(log);
        Set(untrained, "FFineTune", true);
        untrained.Evaluate(1);
        Assert.Contains("DeepBeliefNetwork Trainer: No model available", log.Lines);
        Set<ISpread<double>>(untrained, "FInput");
        Set(untrained, "FTrainUnsupervised", true);
        // With the input emptied and SpreadMax 0, the model output ends with zero slices rather
        // than PluginHost's one.
        untrained.Evaluate(0);
        Assert.Equal(0, PluginHost.Pin<DeepBeliefNetwork>(untrained, "FModel").SliceCount);

        // With no inputs set, the model slice is null, which the node reports as NIL.
        var classifier = PluginHost.Create<DeepBeliefNetworkClassifierNode>(log);
        Set(classifier, "FRun", true);
        classifier.Evaluate(1);
        Assert.Contains("DeepNet Classifier: Input, Model or Run is NIL", log.Lines);

        // The discriminant analysis node logs a message when its input is empty.
        var kda = PluginHost.Create<DiscriminantAnalysisNode>(log);
        Set<ISpread<double>>(kda, "FInput");
        Set(kda, "FCompute", true);
        kda.Evaluate(0);
        Assert.Contains("KDA: inputs or classes are empty", log.Lines);
    }

    [Fact]
    public void DiscriminantAnalysisSeparatesTwoClasses()
    {
        var node = PluginHost.Create<DiscriminantAnalysisNode>(log);
        Set(node, "FInput", Rows(Vectors));
        Set(node, "FInputClass", Classes);
        // The type argument IKernel makes Set cast the pin to the element type the field declares.
        Set<IKernel>(node, "FKernel", new Linear());
        Set(node, "FCompute", true);
        node.Evaluate(8);
        // The output classes reproduce the input classes exactly.
        Assert.Equal(Classes, PluginHost.Pin<int>(node, "FOutputClass"));
        var means = PluginHost.Pin<double>(node, "FMean").ToArray();
        Assert.Equal(2, means.Length);
        // The two class means differ at six decimals.
        Assert.NotEqual(means[0], means[1], 6);
        Assert.Equal(32, PluginHost.Pin<double>(node, "FTransformed").SliceCount);
        Assert.True(PluginHost.Pin<System.IO.Stream>(node, "FStreamOut")[0].Length > 0);
    }

    /// <summary>
    /// Distribution types with no members, used only as object identities in the cons test.
    /// </summary>
    class Uniform : IUnivariateDistribution { }
    class Gauss : IMultivariateDistribution { }

    [Fact]
    public void ConsNodesPassEveryInputSpreadThrough()
    {
        var node = PluginHost.Create<UnivariateConsDistribution>(log);
        var a = new Spread<IUnivariateDistribution>(new Uniform(), new Uniform());
        var b = new Spread<IUnivariateDistribution>(new Uniform());
        // Two input spreads, of two and of one distribution, on the Input pin.
        Set<ISpread<IUnivariateDistribution>>(node, "Input", a, b);
        node.Evaluate(2);
        var output = PluginHost.Pin<ISpread<IUnivariateDistribution>>(node, "Output");
        Assert.Equal(2, output.SliceCount);
        // The output slices are the input spreads themselves, not copies.
        Assert.Same(a, output[0]);
        Assert.Same(b, output[1]);

        var multi = PluginHost.Create<MultivariateConsDistribution>(log);
        // An emptied Input with SpreadMax 0 gives an empty Output.
        Set<ISpread<IMultivariateDistribution>>(multi, "Input");
        multi.Evaluate(0);
        Assert.Equal(0, PluginHost.Pin<ISpread<IMultivariateDistribution>>(multi, "Output").SliceCount);
    }
}
