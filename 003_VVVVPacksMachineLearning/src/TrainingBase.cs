using System.IO;

using Accord.Neuro.Learning;
using Accord.MachineLearning;

namespace VVVV.Packs.MachineLearning
{
    public abstract class TrainingBase : LearningBase
    {
        // Could be any kind of training 
        // Like Function, Unsupervised Network etc.
        public object model;

        // Evaluation the actual training task
        public abstract double Run();

        /// <summary>
        /// Serializes whatever object is in model, so that object must be serializable by VAccord;
        /// ToStream is only meaningful after model is assigned.
        /// </summary>
        public MemoryStream ToStream()
        {
            return VAccord.SerializeToStream(model);
        }
    }

    public abstract class UnsupervisedTraining : TrainingBase
    {

    }

    public abstract class SupervisedTraining : TrainingBase
    {
        /// <summary>
        /// Class labels for supervised training; virtual so subclasses can intercept setting them.
        /// </summary>
        public virtual int[] Labels { get; set; }
    }
}
