/*
 * Runs a kernel discriminant analysis for each connected kernel when Compute is banged, using the
 * input vectors as samples and the class spread as their labels. For each kernel it appends the
 * projected samples, class means, predicted classes, the analysis object and a serialized stream
 * to the outputs. With several kernels, the results for each kernel follow one another in the same
 * spreads.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Accord.Math;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;

namespace VVVV.Packs.MachineLearning
{
	#region PluginInfo
	[PluginInfo(Name = "Analysis",
				Version = "KDA",
	            Category = "ML.Statistics",
		
              Help = "Performs a KernelDiscriminantAnalysis on the given data",
              Tags = "DiscriminantAnalysis, kernel, accord",
              Author = "syvovia",
              Bugs = "")]
	#endregion PluginInfo
	public class DiscriminantAnalysisNode : IPluginEvaluate, IPartImportsSatisfiedNotification
	{
		#region fields & pins
#pragma warning disable 0649,1591
		[Input("Input", BinName = "Vector Size", DefaultValue =  0)]
		public ISpread<ISpread<double>> FInput;

		[Input("Class", DefaultValue =  0)]
		public ISpread<int> FInputClass;

		[Input("Kernel")]
		public ISpread<IKernel> FKernel;

		[Input("Compute", IsBang = true, IsSingle = true)]
		public ISpread<bool> FCompute;

		[Output("Transformed")]
		public ISpread<double> FTransformed;

		[Output("Class")]
		public ISpread<int> FOutputClass;

		[Output("Means")]
		public ISpread<double> FMean;

		[Output("Bin Size")]
		public ISpread<int> FBinOut;

		[Output("Model")]
		public ISpread<KernelDiscriminantAnalysis> FKDA;

		[Output("Raw Model")]
		public ISpread<Stream> FStreamOut;
		
		
		[Import()]
		public ILogger FLogger;

#pragma warning restore
		#endregion fields & pins


		public void OnImportsSatisfied()
		{
			FStreamOut.SliceCount = 0;
		}
		public void Evaluate(int SpreadMax)
		{
			if (FCompute[0])
			{
				if (FInput.IsAnyEmpty(FInputClass))
				{
					FLogger.Log(LogType.Debug, "KDA: inputs or classes are empty");
					return;
				}
				// Outputs are cleared only on a compute bang, so between bangs they keep the last
				// results.
				FTransformed.SliceCount = 0;
				FMean.SliceCount        = 0;
				FOutputClass.SliceCount = 0;
				FBinOut.SliceCount 		= 0;
				FKDA.SliceCount			= 0;
				FStreamOut.SliceCount = 0;

				var doubleInput = FInput.ToJaggedArray2();

				// The class spread is brought to one label per input vector.
				var resizedClass = FInputClass.ResizeAndMakeMultiLabels(FInput.SliceCount);
				
				
				foreach (var kernel in FKernel)
				{
					var analysis = new KernelDiscriminantAnalysis(doubleInput, resizedClass, kernel)
					{
						Threshold = 0
					};

					analysis.Compute();

					foreach (var val in doubleInput)
					{
						// Projects each sample onto as many dimensions as the first input vector
						// has, appending the results to one flat spread.
						FTransformed.AddRange(analysis.Transform(val, FInput[0].SliceCount));
					}


					FMean.AddRange(analysis.Means);
					// Bin Size records how many means each kernel added, so the flat Means spread
					// can be split per kernel.
					FBinOut.Add(analysis.Means.Length);


					FOutputClass.AddRange(analysis.Classify(doubleInput));

					FKDA.Add(analysis);
					FStreamOut.Add(analysis.SerializeToStream());
				}
			}
		}
	}
}
