/*
 * Passes each spread from a group of input pins to its own output slice, so several distribution
 * spreads end up in one spread of spreads. The generic base does the copying; the two nodes only
 * fix the element type to univariate or multivariate distributions.
 */
using System;
using Accord.Math;
using VVVV.PluginInterfaces.V2;
using Accord.Statistics.Distributions;

namespace VVVV.Packs.MachineLearning
{
	public class GenericConsDistribution <T>: IPluginEvaluate
	{
	#region fields
		[Input("Input", IsPinGroup = true)]
		protected ISpread<ISpread<T>> Input;

		[Output("Output")]
		protected ISpread<ISpread<T>> Output;
#pragma warning restore
		#endregion fields

		public void Evaluate(int SpreadMax)
		{
			// Input holds one slice per pin in the group, so Output gets one slice per pin, each
			// holding that pin's whole spread.
			Output.SliceCount = Input.SliceCount;
		
			for (int i = 0;  i <  Input.SliceCount; i++) {
				Output [i] = Input[i];
			}
		}
	}

		[PluginInfo(
			Name = "Cons",

			Version = "Distribution Univariate",
			Category = "ML.Statistics",
			Help = "Concatenates all input spreads to one output spread",
			Tags = "accord", 
			Author = "syvovia")]
		#region PluginInfo


		#endregion PluginInfo
		public class UnivariateConsDistribution : GenericConsDistribution<IUnivariateDistribution>
		{
			#region Constructor
			public UnivariateConsDistribution()
			{

			}
			#endregion Constructor
		}

	[PluginInfo(
		Name = "Cons",

		Version = "Distribution Multivariate",
		Category = "ML.Statistics",
		Help = "Concatenates all input spreads to one output spread",
		Tags = "accord", 
		Author = "syvovia")]
	#region PluginInfo


	#endregion PluginInfo
	public class MultivariateConsDistribution : GenericConsDistribution<IMultivariateDistribution>
	{
		#region Constructor
		public MultivariateConsDistribution()
		{

		}
		#endregion Constructor
	}

}
