/*
 * Reads an OpenCV-style XML cascade into a HaarCascadeClassifier. Parse takes the detection window
 * size and passes the stage nodes to grabStages, which builds one HaarCascadeStage per node.
 * grabFeatures then links each stage's features through Next in document order, and
 * grabFeatureContents turns each feature element into a two- or three-rectangle feature. The only
 * shared state is hasTiltedFeatures: grabFeatureContents sets it and nothing here clears it, so
 * once any tilted feature is read it stays true for later Parse calls on the same instance.
 */
using System.Xml;
using System;
using System.Globalization;
using System.Collections.Generic;


namespace Accord.Vision.Detection
{
	/// <summary>
	/// Xml parser for Haar Cascades
	/// </summary>
	public class HaarCascadeXmlParser
	{
		private bool hasTiltedFeatures = false;

		public bool HasTiltedFeatures
		{
			get { return hasTiltedFeatures; }
		}

        public HaarCascadeClassifier Parse(XmlDocument xml)
        {
            LinkedList<HaarCascadeStage> list = null;

            // Haar Cascade element
            XmlElement haar = xml["opencv_storage"];

            // Only the first child of the root is read, so the cascade must be the first node
            // under it.
            XmlNode cascade = haar.ChildNodes[0];

            // Cascade element:
            int width, height;
            // Newlines are removed and the text trimmed before splitting on single spaces, so "\n
            // 24 24\n" becomes "24 24" and gives width 24 and height 24.
            string[] elements = cascade["size"].InnerText.Replace("\n", String.Empty).Trim().Split(' ');
            width = int.Parse(elements[0]);
            height = int.Parse(elements[1]);

            XmlElement stages = cascade["stages"];
            // With no stage nodes, list stays null and the classifier receives null rather than an
            // empty list.
            if (stages.ChildNodes.Count > 0)
            {
                list = grabStages(stages.ChildNodes);
            }

            return new HaarCascadeClassifier(width, height, list);
        }


        #region Parsing methods
        private LinkedList<HaarCascadeStage> grabStages(XmlNodeList stageList)
		{
            var list = new LinkedList<HaarCascadeStage>();
             
            foreach (XmlNode subnode in stageList)
			{
                // The invariant culture makes a decimal point parse the same on any machine.
                double stageThreshold = double.Parse(subnode["stage_threshold"].InnerText, System.Globalization.CultureInfo.InvariantCulture);

                var stage = new HaarCascadeStage(stageThreshold);

                // The stage keeps only the head of its feature chain and the rest hangs off Next;
                // an empty trees element leaves First null.
                stage.First = grabFeatures(subnode["trees"].ChildNodes);


                list.AddLast(stage);
				
			}

            return list;
		}


		private HaarFeatureBase grabFeatures(XmlNodeList treeList)
		{
            HaarFeatureBase first = null, current = null;

            foreach (XmlNode subnode in treeList)
			{
                XmlNode valuesList = subnode["_"];

                double threshold = double.Parse(valuesList["threshold"].InnerText,
                                         System.Globalization.CultureInfo.InvariantCulture);
                double left = double.Parse(valuesList["left_val"].InnerText,
                                         System.Globalization.CultureInfo.InvariantCulture);
                double right = double.Parse(valuesList["right_val"].InnerText,
                                         System.Globalization.CultureInfo.InvariantCulture);

                // In the else branch the old current is taken as the target of Next before the
                // inner assignment moves current to the new feature, so one statement links the
                // previous feature and advances current.
                if (current == null)
                    first = current = grabFeatureContents(valuesList["feature"], threshold, left, right);
                else 
                    current.Next = current = grabFeatureContents(valuesList["feature"], threshold, left, right);	
			}
            return first;
		}


        private HaarFeatureBase grabFeatureContents(XmlElement featureElement, double threshold, double left, double right)
        {
            List<int[]> list = new List<int[]>();
            XmlNodeList rects = featureElement["rects"].ChildNodes;

            foreach (XmlElement rectangle in rects)
            {
                // Rectangle element
                string text = rectangle.InnerText.Trim();
                string[] elements = text.Split(' ');
                // The first four fields are parsed as integers and the fifth as an
                // invariant-culture float truncated toward zero, so "2 3 8 4 -1." yields {2, 3, 8,
                // 4, -1} and a weight of 2.5 becomes 2.
                int[] recElements = new int[5];
                recElements[0] = int.Parse(elements[0]);
                recElements[1] = int.Parse(elements[1]);
                recElements[2] = int.Parse(elements[2]);
                recElements[3] = int.Parse(elements[3]);
                recElements[4] = (int)float.Parse(elements[4], System.Globalization.CultureInfo.InvariantCulture);

                list.Add(recElements);
            }

            // Only two or three rectangles are supported; any other count, including zero, throws
            // NotSupportedException.
            HaarFeatureBase feature;

            // Generate appropriate feature:
            if (list.Count == 2)
                feature = new HaarFeature2R(threshold, left, right, list[0], list[1]);
            else if (list.Count == 3)
                feature = new HaarFeature3R(threshold, left, right, list[0], list[1], list[2]);
            else
                throw new NotSupportedException();

            // Only a value parsing to 1 marks the feature tilted; the flag is set after
            // construction, so it does not affect which feature type was built.
            feature.Tilted = int.Parse(featureElement["tilted"].InnerText) == 1;

            if (feature.Tilted)
                hasTiltedFeatures = true;

            return feature;
        }
        #endregion
    }
}
