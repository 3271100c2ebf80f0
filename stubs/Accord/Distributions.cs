// Stand-in for Accord.Statistics.Distributions (Accord is not served): the distribution
// interfaces the plug-in's Cons nodes carry. The nodes call no member of them.
namespace Accord.Statistics.Distributions
{
    public interface IUnivariateDistribution { }

    public interface IMultivariateDistribution { }
}
