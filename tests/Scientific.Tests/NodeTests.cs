using System;
using System.Linq;
using System.Reflection;
using Accord.Statistics.Distributions;
using VVVV.Packs.MachineLearning;
using VVVV.PluginInterfaces.V2;
using Xunit;

public class NodeTests
{
    // Does the host's part: gives every [Input]/[Output] field of the node an empty spread.
    static T Create<T>() where T : new()
    {
        var node = new T();
        foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.IsDefined(typeof(PinAttribute)))
                field.SetValue(node, Activator.CreateInstance(typeof(Spread<>).MakeGenericType(field.FieldType.GetGenericArguments())));
        return node;
    }

    static ISpread<X> Pin<X>(object node, string name) =>
        (ISpread<X>)node.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(node);

    class Uniform : IUnivariateDistribution { }
    class Gauss : IMultivariateDistribution { }

    [Fact]
    public void ConsNodesPassEveryInputSpreadThrough()
    {
        var node = Create<UnivariateConsDistribution>();
        var a = new Spread<IUnivariateDistribution>(new Uniform(), new Uniform());
        var b = new Spread<IUnivariateDistribution>(new Uniform());
        Pin<ISpread<IUnivariateDistribution>>(node, "Input").AddRange(new[] { a, b });
        node.Evaluate(2);
        var output = Pin<ISpread<IUnivariateDistribution>>(node, "Output");
        Assert.Equal(2, output.SliceCount);
        Assert.Same(a, output[0]);
        Assert.Same(b, output[1]);

        var multi = Create<MultivariateConsDistribution>();
        multi.Evaluate(0);
        Assert.Equal(0, Pin<ISpread<IMultivariateDistribution>>(multi, "Output").SliceCount);
    }
}
