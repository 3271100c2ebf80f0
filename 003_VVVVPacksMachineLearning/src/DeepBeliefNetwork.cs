/*
 * Trains, runs and samples a deep belief network through three vvvv nodes. The trainer node copies
 * its input and label spreads into jagged arrays, hands them to DeepBeliefNetworkBase, trains each
 * layer in turn and publishes the resulting network on its Model pin. A later fine-tune bang runs
 * backpropagation over that same network object, which is kept in the net field. The classifier
 * and generate nodes take that model spread and, on their own bang, push each input vector through
 * every model, concatenating the results per model.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Accord.Math;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using AForge.Neuro;
using AForge.Neuro.Learning;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Packs.MachineLearning
{
	/// <summary>
	/// Holds a network together with the training data it was built from, so every learning method
	/// works on the same Inputs and Outputs arrays.
	/// </summary>
	class DeepBeliefNetworkBase
	{
		public DeepBeliefNetwork DeepNet { get; set; }
		public int NewLayerNeurons { get; set; }
		public double[][] Inputs { get; set; }
		public double[][] Outputs { get; set; }

		public DeepBeliefNetworkBase(double[][] inputs, double[][] outputs, int[] hiddenNeurons)
		{
			Inputs  = inputs;
			Outputs = outputs;
			// Hidden units are Bernoulli. The visible layer size comes from the first input
			// vector, so all input vectors are expected to share that length, and hiddenNeurons
			// gives one layer per entry.
			DeepNet = new DeepBeliefNetwork(new Accord.Neuro.ActivationFunctions.BernoulliFunction(),  Inputs[0].Length, hiddenNeurons);

			// Weights start as Gaussian noise with a standard deviation of 0.1.
			// UpdateVisibleWeights then brings the visible (reconstruction) side of each layer in
			// line with them.
			new GaussianWeights(DeepNet, 0.1).Randomize();
			DeepNet.UpdateVisibleWeights();

			// Layer size used by StackNewLayer for any layer pushed later.
			NewLayerNeurons = 10;
		}

		public void StackNewLayer()
		{
			//if it's the first layer use a gaussian else use another bernoulli		
			if (DeepNet.Layers.Length == 0)
			{
				// Gaussian visible units take real-valued input data, while layers higher up read
				// the binary Bernoulli outputs of the layer below.
				DeepNet.Push(NewLayerNeurons, new Accord.Neuro.ActivationFunctions.GaussianFunction(), new Accord.Neuro.ActivationFunctions.BernoulliFunction());
			}
			else
				DeepNet.Push(NewLayerNeurons, new Accord.Neuro.ActivationFunctions.BernoulliFunction());
			
		}

		public void RemoveLastLayer()
		{
			DeepNet.Pop();
		}

		/// <summary>
		/// Trains one layer as a restricted Boltzmann machine with contrastive divergence and
		/// returns one error value per epoch, averaged over the sample count.
		/// </summary>
		public double[] learnLayerUnsupervised(int layerIndex, int epochs, int batchSize, double learningRate, double momentum, double weightDecay)
		{
			// Momentum starts at 0.5 here. The caller's momentum only replaces it inside the epoch
			// loop below.
			var teacher = new DeepBeliefNetworkLearning(DeepNet)
			{
				Algorithm = (hiddenLayer, visibleLayer, i) => new ContrastiveDivergenceLearning(hiddenLayer, visibleLayer)
				{
					LearningRate = learningRate,
					Momentum     = 0.5,
					Decay        = weightDecay
				},

				LayerIndex = layerIndex
			};

			// Splits the sample indices into Inputs.Length / batchSize random groups, with a
			// minimum of one group. For example, 100 samples with a batch size of 32 give 3 groups
			// of about 33, while 20 samples with a batch size of 32 give a single group of all 20.
			int[][] batches    = Accord.Statistics.Tools.RandomGroups(Inputs.Length, System.Math.Max(1, Inputs.Length / batchSize));
			// Each mini-batch is propagated through the layers below layerIndex, so the layer
			// learns from the representation it will actually receive.
			double[][][] poolInput = teacher.GetLayerInput(Inputs.Subgroups(batches));

			var cd          = teacher.GetLayerAlgorithm(teacher.LayerIndex) as ContrastiveDivergenceLearning;
			var trainErrors = new double[epochs];
			for (int i = 0; i < epochs; i++)
			{
				// RunEpoch's result is divided by Inputs.Length to give a per-sample value. When i
				// reaches 10 the chosen momentum takes over, so epochs 0 to 10 run at 0.5 and
				// later epochs run at the caller's value.
				trainErrors[i] = teacher.RunEpoch(poolInput) / Inputs.Length;
				if (i == 10)
					cd.Momentum = momentum;
			}

			return trainErrors;
		}

		/// <summary>
		/// Backpropagates through the whole stacked network against Outputs, then syncs the visible
		/// weights again so the reconstruction path used by the Generate node reflects the tuned
		/// weights.
		/// </summary>
		public double[] learnNetworkSupervised(int epochs, double learningRate, double momentum)
		{

			var teacher = new BackPropagationLearning(DeepNet)
			{
				LearningRate = learningRate,
				Momentum     = momentum
			};

			var trainErrors = new double[epochs];
			for (int i = 0; i < epochs; i++)
			{
				trainErrors[i] = teacher.RunEpoch(Inputs, Outputs);
			}

			DeepNet.UpdateVisibleWeights();

			return trainErrors;
		}

		/// <summary>
		/// Trains only the top layer with parallel resilient backpropagation. The inputs are first
		/// mapped through all lower layers, so the lower weights stay fixed while the top layer
		/// learns to produce Outputs.
		/// </summary>
		public double[] learnLayerSupervised(int epochs)
		{
			var teacher = new DeepNeuralNetworkLearning(DeepNet)
			{
				Algorithm = (ann, i) => new ParallelResilientBackpropagationLearning(ann),

				LayerIndex = DeepNet.Layers.Length - 1
			};

			var layerInput = teacher.GetLayerInput(Inputs);

			var trainErrors = new double[epochs];
			for (int i = 0; i < epochs; i++)
			{
				trainErrors[i] = teacher.RunEpoch(layerInput, Outputs);
			}

			DeepNet.UpdateVisibleWeights();

			return trainErrors;
		}

		/// <summary>
		/// Reinitialises one layer: Nguyen-Widrow for a layer trained by backpropagation, or
		/// Gaussian noise of 0.1 for a layer trained as an RBM. The visible weights are then synced
		/// again.
		/// </summary>
		public void Reset(bool shouldLayerBeSupervised, int layerIndex)
		{

			if (shouldLayerBeSupervised) {
				new NguyenWidrow(DeepNet.Machines [layerIndex]).Randomize();
			} else {
				new GaussianWeights (DeepNet.Machines [layerIndex], 0.1).Randomize ();
			}

			DeepNet.UpdateVisibleWeights();

		}
	}


	#region PluginInfo
	// Builds and trains a network when Train Layers is banged, and fine-tunes the last built
	// network when Fine Tune Network is banged. Per-layer settings are read by layer index from
	// the Epochs, Batch Size, Learning Rate, Momentum and Weight Decay spreads.
	[PluginInfo(
		Name = "Trainer",
		Category = "ML.Learning",
		Version = "DBN",

		Help = "",
		Tags = "DeepBeliefNetwork, RBM, RestrictedBoltzmannMachine, accord")]
	#endregion PluginInfo
	public class DeepBeliefNetworkTrainerNode : IPluginEvaluate, IPartImportsSatisfiedNotification
	{

		#region fields & pins
#pragma warning disable 0649,1591
		/// <summary>
		/// One slice per training sample, each slice holding that sample's feature vector.
		/// </summary>
		[Input("Input", BinName = "Vector Size")]
		public ISpread<ISpread<double>> FInput;

		/// <summary>
		/// One label vector per sample, paired with Input by index.
		/// </summary>
		[Input("Labels")]
		public ISpread<ISpread<double>> FLabels;

		/// <summary>
		/// One slice per hidden layer giving its neuron count; its slice count sets how many layers
		/// are built and trained.
		/// </summary>
		[Input("Hidden Neurons")]
		public ISpread<int> FHidden;

		[Input("Epochs")]
		public ISpread<int> FEpochs;

		[Input("Batch Size")]
		public ISpread<int> FBatchSize;

		[Input("Learning Rate")]
		public ISpread<double> FLearningRate;

		[Input("Momentum")]
		public ISpread<double> FMomentum;

		[Input("Weight Decay")]
		public ISpread<double> FWeightDecay;

		[Input("Last Layer Supervised", IsSingle = true)]
		public ISpread<bool> FTrainSupervised;


		[Input("Train Layers", IsSingle = true, IsBang = true)]
		public ISpread<bool> FTrainUnsupervised;

		[Input("Fine Tune Network", IsSingle = true, IsBang = true)]
		public ISpread<bool> FFineTune;

		[Output("Model")]
		public ISpread<DeepBeliefNetwork> FModel;

		[Output("Training Error")]
		public ISpread<ISpread<double>> FError;

		[Output("Fine-Tune Error")]
		public ISpread<ISpread<double>> FFinalError;

		[Output("Label Count Mismatch", IsSingle= true, IsToggle = true)]
		public ISpread<bool> FMismatch;

		[Output("Success", IsBang = true)]
		public ISpread<bool> FSuccess;

		[Import()]
		public ILogger FLogger;
#pragma warning restore
		#endregion fields & pins

		/// <summary>
		/// Outputs start empty, so downstream nodes see no model before a training run.
		/// </summary>
		public void OnImportsSatisfied()
		{
			FModel.SliceCount = 0;

			FSuccess.SliceCount = 0;
			FError.SliceCount   = 0;
			FFinalError.SliceCount = 0;

		}

		/// <summary>
		/// Kept across frames so that a later Fine Tune Network bang continues training the network
		/// built by the last Train Layers bang.
		/// </summary>
		DeepBeliefNetworkBase net;
		public void Evaluate(int SpreadMax)
		{
					if (FInput.IsAnyEmpty(FLabels)) return;


			// Success is a bang: it is true only in the frame whose training completes.
			if (FSuccess.SliceCount > 0) FSuccess[0] = false;

			if (FTrainUnsupervised[0])
			{
				
			if (FInput.IsAnyEmpty(FLabels))
			{
				FLogger.Log(LogType.Debug, "DeepBeliefNetwork Trainer: inputs or labels are null. Aborting.");
				return;
			}

			// A mismatch is only logged and shown on the Label Count Mismatch pin; training still
			// goes ahead.
			if (labelCountMismatch())
			{
				FLogger.Log(LogType.Debug, "DeepBeliefNetwork Trainer: labels don't match inputs");
			}


			FModel.SliceCount = 1;			

			FSuccess.SliceCount = 1;
				FFinalError.SliceCount = 1;
			// One error curve per hidden layer.
			FError.SliceCount = FHidden.SliceCount;
			
				
				var doubleInput = FInput.ToJaggedArray2();
				var doubleLabels = FLabels.ToJaggedArray2();


				var hidden = FHidden.ToArray();
			// A fresh network replaces any previous one, so each Train Layers bang starts again
			// from random weights.
			net = new DeepBeliefNetworkBase(doubleInput, doubleLabels, hidden);


			// Layers train bottom-up, because each layer's input depends on the trained layers
			// beneath it. With three hidden entries, layers 0 and 1 are trained unsupervised here
			// and layer 2 is handled below.
			for (int i = 0; i < FHidden.SliceCount - 1; i++)
			{
				FError[i].AssignFrom(net.learnLayerUnsupervised(i, FEpochs[i], FBatchSize[i], FLearningRate[i], FMomentum[i], FWeightDecay[i]));
			}

			int finalLayer = FHidden.SliceCount - 1;

			//the last layer can be trained supervised or unsupervised
			if (FTrainSupervised[0])
			{
				FError[finalLayer].AssignFrom(net.learnLayerSupervised(FEpochs[finalLayer]));
			}
			else
			{
				FError[finalLayer].AssignFrom(net.learnLayerUnsupervised(finalLayer, FEpochs[finalLayer], 
																		FBatchSize[finalLayer], FLearningRate[finalLayer], FMomentum[finalLayer], FWeightDecay[finalLayer]));

			}

			// The output holds the same object as net.DeepNet, so later fine-tuning changes the
			// model that was already sent downstream.
			FModel[0] = net.DeepNet;
			FSuccess[0] = true;

			}

			if (FFineTune[0])

			{
				if(FModel[0] == null)
				{
					FLogger.Log(LogType.Debug, "DeepBeliefNetwork Trainer: No model available");
					return;
				}
			// Fine-tuning reuses the epoch count, learning rate and momentum of the last layer.
			FFinalError[0].AssignFrom(net.learnNetworkSupervised(FEpochs[FHidden.SliceCount - 1], 
			                                            					   FLearningRate[FHidden.SliceCount - 1], 
			                                             					   FMomentum[FHidden.SliceCount - 1]));

			}

		}

		/// <summary>
		/// Writes its result to the Label Count Mismatch pin as well as returning it.
		/// </summary>
		protected virtual bool labelCountMismatch()
		{
			// Counts match only when every input has its own label, because supervised learning
			// pairs them by index; 6 inputs with 3 labels do not match.
			if (FInput.SliceCount != FLabels.SliceCount)
			{
				FMismatch[0] = true;
				return true; 
			}
			else
			{
				FMismatch[0] = false;
				return false;
			}
				

		}
	}

	// On a Classify bang, runs each input vector forward through every model on the Model pin.
	[PluginInfo(
		Name = "Classifier",
		Category = "ML.Learning",
		Version = "DBN",
		Help = "Classifies input data using a DeepBeliefNetwork",
		Tags = "DeepBeliefNetwork, RBM, RestrictedBoltzmannMachine, accord",
		Bugs = "",
		Author = "syvovia")]
	#region PluginInfo


	#endregion PluginInfo
	public class DeepBeliefNetworkClassifierNode : IPluginEvaluate, IPartImportsSatisfiedNotification
	{
		#region fields & pins
#pragma warning disable 0649,1591
		[Input("Model")]
		public ISpread<DeepBeliefNetwork> FModel;

		[Input("Input", BinName = "Vector Size")]
		public ISpread<ISpread<double>> FInput;


		[Input("Classify", IsSingle = true, IsBang = true)]
		public IDiffSpread<Boolean> FRun;


		[Output("Class")]
		public ISpread<ISpread<double>> FClass;

		[Output("Class Vector Size")]
		public ISpread<int> FClassBin;

		[Import()]
		public ILogger FLogger;
#pragma warning restore
		#endregion fields & pins

		public void OnImportsSatisfied()
		{
			FModel.SliceCount = 0;
		}

		public void Evaluate(int SpreadMax)
		{
			if (FRun[0])
			{
				if (FRun.IsAnyEmpty(FInput, FModel))
				{
					FLogger.Log(LogType.Debug, "DeepNet Classifier: Input, Model or Run is NIL");
					return;
				}

				if (FModel[0] == null)
				{
					FLogger.Log(LogType.Debug, "DeepNet model is null!");
					return;
				}

				var input = FInput.ToJaggedArray2();


				FClassBin.SliceCount = 0;
				FClass.SliceCount    = 0;
			
				// Results are grouped per model: each model gets one output slice holding the
				// outputs for all inputs back to back, and Class Vector Size gets one entry per
				// model and input. For example, 2 models and 3 inputs give 2 Class slices and 6
				// sizes.
				for (int j = 0; j < FModel.SliceCount; j++)
				{
					FClass.SliceCount += 1;
					FClass[j].SliceCount = 0;

					for (int i = 0; i < input.Length; i++)
					{
						double[] output = FModel[j].Compute(input[i]);
						FClass[j].AddRange(output);

						FClassBin.Add(output.Length);
					}

				}

			}
		}
	}

	// On a Generate bang, passes each input up through a model and back down again, producing a
	// reconstruction of it.
	[PluginInfo(
		Name = "Generate",
		Category = "ML.Learning",
		Version = "DBN",
		Help = "Classifies input data using a DeepBeliefNetwork",
		Tags = "DeepBeliefNetwork, RBM, RestrictedBoltzmannMachine, accord",
		Bugs = "",
		Author = "syvovia")]
	#region PluginInfo


	#endregion PluginInfo
	public class DeepBeliefNetworkGenerateNode : IPluginEvaluate, IPartImportsSatisfiedNotification
	{
		#region fields & pins
#pragma warning disable 0649,1591
		[Input("Model")]
		public ISpread<DeepBeliefNetwork> FModel;

		[Input("Input", BinName = "Vector Size")]
		public ISpread<ISpread<double>> FInput;


		[Input("Generate", IsSingle = true, IsBang = true)]
		public IDiffSpread<Boolean> FRun;

		[Output("Output")]
		public ISpread<ISpread<double>> FClass;

		[Output("Output Vector Size")]
		public ISpread<int> FClassBin;

		[Import()]
		public ILogger FLogger;
#pragma warning restore
		#endregion fields & pins

		public void OnImportsSatisfied()
		{
			FModel.SliceCount = 0;
		}

		public void Evaluate(int SpreadMax)
		{
			if (FRun[0])
			{
				if (FRun.IsAnyEmpty(FInput, FModel))
				{
					FLogger.Log(LogType.Debug, "DeepNet Classifier: Input, Model or Run is NIL");
					return;
				}

				if (FModel[0] == null)
				{
					FLogger.Log(LogType.Debug, "DeepNet model is null!");
					return;
				}

				var input = FInput.ToJaggedArray2();


				FClassBin.SliceCount = 0;
				FClass.SliceCount    = 0;
			
				for (int j = 0; j < FModel.SliceCount; j++)
				{
					FClass.SliceCount += 1;
					FClass[j].SliceCount = 0;

					for (int i = 0; i < input.Length; i++)
					{
						// GenerateOutput carries the input up to the top layer and Reconstruct
						// maps that result back down to the visible layer.
						double[] output = FModel[j].GenerateOutput(input[i]);
						double[] outVal = FModel[j].Reconstruct(output);
						FClass[j].AddRange(outVal);

						FClassBin.Add(outVal.Length);
					}

				}

			}
		}
	}
}
