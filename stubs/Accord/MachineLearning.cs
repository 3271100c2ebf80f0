// Stand-in for Accord.MachineLearning (Accord is not served): the base class the plug-in's TrainingBase
// derives from. The plug-in calls no member of it.
namespace Accord.MachineLearning
{
    public abstract class LearningBase { }
}
