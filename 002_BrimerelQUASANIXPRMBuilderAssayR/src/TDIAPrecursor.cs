/*
 * Keeps per-precursor transition correlation and area matrices and saves or loads them as
 * FlatBuffers binaries, for one precursor alone or for a whole set. TDIAFile owns the list of
 * precursors and a name lookup that its constructors build. When saving, TDIAFile asks each
 * TDIAPrecursor to write itself into the shared builder, and only then writes the file table that
 * holds their offsets. On load, each stored precursor table becomes a TDIAPrecursor: its flat
 * matrices are reshaped to NumTransitions by NumNeighbors, and its m/z values are indexed by
 * four-decimal text keys. Equality compares contents with tolerances rather than references.
 */
namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    using Accord.Math;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Brimerel.QUASANIX.Common.SignalProcessing;

    /// <summary>
    /// Set of precursors with a name index. Only the constructors fill NameToPrecursor, so a later
    /// change to Precursors or a direct Deserialize call leaves the index out of step until it is
    /// rebuilt.
    /// </summary>
    public class TDIAFile
    {
        public List<TDIAPrecursor> Precursors { get; set; } = new List<TDIAPrecursor>();
        public Dictionary<String, TDIAPrecursor> NameToPrecursor = new Dictionary<String, TDIAPrecursor>();

        /// <summary>
        /// Keeps the given list itself rather than a copy, then builds the name index from it.
        /// </summary>
        public TDIAFile(List<TDIAPrecursor> precursors)
        {
            Precursors = precursors;
            Initialize();
        }

        public TDIAFile(String file_name)
        {
            // Deserialize must fill Precursors first, because the index is built from that list.
            Deserialize(file_name);
            Initialize();
        }

        private void Initialize()
        {
            // Clearing first lets the index be rebuilt from the current list without leftover
            // entries.
            NameToPrecursor.Clear();
            foreach(var precursor in Precursors)
            {
                // Dictionary.Add throws ArgumentException on a repeated Name, so precursor names
                // must be unique within a file.
                NameToPrecursor.Add(precursor.Name, precursor);
            }
        }

        public void SerializeToBinary(String file_name)
        {
            // 1024 is only the starting capacity, and the builder grows as data is added.
            Google.FlatBuffers.FlatBufferBuilder builder = new Google.FlatBuffers.FlatBufferBuilder(1024);
            var fb_precursors = new Google.FlatBuffers.Offset<FBTDIA.FBTDIAPrecursor>[Precursors.Count];

            // Every precursor is built into the buffer before the file table, because FlatBuffers
            // needs child objects finished before the parent that points to them is started.
            for(int i = 0; i < Precursors.Count; ++i)
            {
                fb_precursors[i] = Precursors[i].GetFlatBuffer(builder);
            }

            builder.Finish(FBTDIA.FBTDIAFile.CreateFBTDIAFile(builder, FBTDIA.FBTDIAFile.CreatePrecursorsVector(builder, fb_precursors)).Value);
            // SizedByteArray returns just the used part of the buffer, so the file holds no unused
            // capacity.
            var buf = builder.SizedByteArray();            

            // FileMode.Create overwrites any existing file of that name.
            using (FileStream file = new FileStream(file_name, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    writer.Write(buf);
                }
            }
        }

        /// <summary>
        /// Replaces Precursors with the stored list but leaves NameToPrecursor alone; only the
        /// file-name constructor follows this call with Initialize.
        /// </summary>
        public void Deserialize(String file_name)
        {
            if (!File.Exists(file_name))
                throw new FileNotFoundException(String.Format("Unable to load file {0}", file_name));

            var bytes = File.ReadAllBytes(file_name);
            var buffer = new Google.FlatBuffers.ByteBuffer(bytes);

            var fb_tdia = FBTDIA.FBTDIAFile.GetRootAsFBTDIAFile(buffer);

            Precursors = new List<TDIAPrecursor>();
            // Each table in the stored vector becomes a TDIAPrecursor in the same position, and
            // Equals relies on that order.
            for(int i = 0; i < fb_tdia.PrecursorsLength; ++i)
            {
                Precursors.Add(new TDIAPrecursor(fb_tdia.Precursors(i).Value));
            }
        }

        public static bool operator ==(TDIAFile a1, TDIAFile a2)
        {
            // Two nulls are equal and a null never equals a non-null; otherwise the tolerant
            // Equals decides.
            if (ReferenceEquals(a1, null)) return ReferenceEquals(a2, null);
            return a1.Equals(a2);
        }

        public static bool operator !=(TDIAFile a1, TDIAFile a2)
        {
            return !(a1 == a2);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            TDIAFile other = (TDIAFile)obj;

            // Lists of different length differ at once. Otherwise precursors are paired by
            // position, so the same precursors in another order count as unequal, and the name
            // index is not compared.
            if (Precursors.Count != other.Precursors.Count) return false;

            foreach(var x in Precursors.Zip(other.Precursors, (first, second) => new {first, second}))
            {
                // The != operator on TDIAPrecursor goes through its tolerant Equals.
                if(x.first != x.second)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Equals compares the precursors one by one, so only their count is hashed.
            return Precursors.Count.GetHashCode();
        }
    }

    /// <summary>
    /// One precursor: a NumTransitions by NumNeighbors matrix of correlations and another of areas,
    /// the m/z of each transition row, an isolation width and a name, plus a lookup from rounded
    /// m/z text to row index.
    /// </summary>
    public class TDIAPrecursor
    {
        /// <summary>
        /// The vectors and the name string are all written before CreateFBTDIAPrecursor starts the
        /// table, because FlatBuffers cannot create nested objects inside an open table. The
        /// matrices are stored flattened and reshaped on load with the stored counts, so those
        /// counts must match the matrix shape.
        /// </summary>
        public Google.FlatBuffers.Offset<FBTDIA.FBTDIAPrecursor> GetFlatBuffer(Google.FlatBuffers.FlatBufferBuilder builder)
        {
            var fb_correlations = FBTDIA.FBTDIAPrecursor.CreateCorrelationsVectorBlock(builder, _correlations.Flatten());
            var fb_areas = FBTDIA.FBTDIAPrecursor.CreateAreasVectorBlock(builder, _areas.Flatten());
            var fb_transitions_mz = FBTDIA.FBTDIAPrecursor.CreateTransitionsMzVectorBlock(builder, _transitions_mz);
            var fb_name = builder.CreateString(_name);            

            return FBTDIA.FBTDIAPrecursor.CreateFBTDIAPrecursor(builder, fb_correlations, fb_areas, fb_transitions_mz, _num_transitions, _num_neighbors, _isolation_width, fb_name);
        }

        /// <summary>
        /// The root written here is a precursor table, unlike the file table written by TDIAFile,
        /// so each save must be read back by the matching class.
        /// </summary>
        public void SerializeToBinary(string file_name)
        {
            Google.FlatBuffers.FlatBufferBuilder builder = new Google.FlatBuffers.FlatBufferBuilder(1024);
            builder.Finish(GetFlatBuffer(builder).Value);
            var buf = builder.SizedByteArray();

            using (FileStream file = new FileStream(file_name, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    writer.Write(buf);
                }
            }
        }

        public void Deserialize(string file_name)
        {
            if (!File.Exists(file_name))
                throw new FileNotFoundException(String.Format("Unable to load file {0}", file_name));

            var bytes = File.ReadAllBytes(file_name);
            var buffer = new Google.FlatBuffers.ByteBuffer(bytes);

            var fb_tdia_precursor = FBTDIA.FBTDIAPrecursor.GetRootAsFBTDIAPrecursor(buffer);

            Initialize(fb_tdia_precursor);
        }

        /// <summary>
        /// The counts are set before the matrices because Reshape uses them, and each stored flat
        /// array must hold exactly NumTransitions times NumNeighbors values.
        /// </summary>
        private void Initialize(FBTDIA.FBTDIAPrecursor fb_tdia_precursor)
        {
            NumTransitions = fb_tdia_precursor.NumTransitions;
            NumNeighbors = fb_tdia_precursor.NumNeighbors;
            IsolationWidth = fb_tdia_precursor.IsolationWidth;
            Name = fb_tdia_precursor.Name;

            Correlations = fb_tdia_precursor.GetCorrelationsArray().Reshape(NumTransitions, NumNeighbors);
            Areas = fb_tdia_precursor.GetAreasArray().Reshape(NumTransitions, NumNeighbors);
            TransitionsMZ = fb_tdia_precursor.GetTransitionsMzArray();

            // The index map is built last, once TransitionsMZ and NumTransitions are both set.
            InitializeTransNameToIndex();
        }

        public Dictionary<String, int> TransNameToIndex { get; set; } = new Dictionary<string, int>();
        private float[,] _correlations = new float[0, 0];
        private float[,] _areas = new float[0, 0];
        private float[] _transitions_mz = new float[0];
        /// <summary>
        /// The counts stay -1 until a constructor sets them.
        /// </summary>
        private int _num_transitions = -1;
        private int _num_neighbors = -1;
        private float _isolation_width = 0f;
        private String _name = String.Empty;

        public TDIAPrecursor(String file_name)
        {
            Deserialize(file_name);
        }

        public TDIAPrecursor(FBTDIA.FBTDIAPrecursor fb_tdia_precursor)
        {
            Initialize(fb_tdia_precursor);
        }

        /// <summary>
        /// Both counts come from the shape of the correlation matrix. The area matrix must match
        /// that shape and have no zero dimension. TransitionsMZ must hold at least NumTransitions
        /// values, because the index map reads one per row.
        /// </summary>
        public TDIAPrecursor(string name, float[] transitions_mz, float isolation_width, float[,] correlations, float[,] areas)
        {
            Name = name;
            TransitionsMZ = transitions_mz;
            IsolationWidth = isolation_width;
            Correlations = correlations;
            Areas = areas;
            NumTransitions = Correlations.Rows();
            NumNeighbors = Correlations.Columns();

            if (Areas.Rows() == 0 || Areas.Columns() == 0)
            {
                throw new ApplicationException("Dimensions cannot be 0");
            }

            if (Areas.Rows() != Correlations.Rows())
            {
                throw new ApplicationException(
                    String.Format("Areas and Correlations Rows Should be Equal, are {0} and {1}", Areas.Rows(), Correlations.Rows()));
            }

            if (Areas.Columns() != Correlations.Columns())
            {
                throw new ApplicationException(
                    String.Format("Areas and Correlations Columns Should be Equal, are {0} and {1}", Areas.Columns(), Correlations.Columns()));
            }

            InitializeTransNameToIndex();
        }

        /// <summary>
        /// Rounds to four decimals in the current culture's number format, so two m/z values that
        /// agree to 0.0001 share a key. For example, 445.12001 and 445.12004 both give the key for
        /// 445.1200.
        /// </summary>
        private string MZToStr(float mz)
        {
            return String.Format("{0:F4}", mz);
        }

        private void InitializeTransNameToIndex()
        {
            // A precursor deserialized again drops the m/z keys of its earlier data.
            TransNameToIndex.Clear();
            for (int i = 0; i < NumTransitions; ++i)
            {
                // Indexer assignment means that a later transition with the same rounded m/z
                // replaces the earlier index instead of throwing.
                TransNameToIndex[MZToStr(TransitionsMZ[i])] = i;
            }
        }

        public bool ContainsTransMZ(float mz)
        {
            return TransNameToIndex.ContainsKey(MZToStr(mz));
        }

        /// <summary>
        /// The double is narrowed to float before rounding, so the key is made the same way as the
        /// keys built from the float TransitionsMZ. An m/z with no matching key gives -1.
        /// </summary>
        public Int32 TransMZToIndex(double mz)
        {
            var str_mz = MZToStr((float)mz);
            
            if (!TransNameToIndex.ContainsKey(str_mz))
                return -1;

            return TransNameToIndex[str_mz];
        }


        public float[,] Correlations
        {
            get
            {
                return _correlations;
            }
            set
            {
                _correlations = value;
            }
        }

        public float[,] Areas
        {
            get
            {
                return _areas;
            }
            set
            {
                _areas = value;
            }
        }

        public float[] TransitionsMZ
        {
            get
            {
                return _transitions_mz;
            }
            set
            {
                _transitions_mz = value;
            }
        }

        public int NumTransitions
        {
            get
            {
                return _num_transitions;
            }
            set
            {
                _num_transitions = value;
            }
        }

        public int NumNeighbors
        {
            get
            {
                return _num_neighbors;
            }
            set
            {
                _num_neighbors = value;
            }
        }

        public float IsolationWidth
        {
            get
            {
                return _isolation_width;
            }
            set
            {
                _isolation_width = value;
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public static bool operator ==(TDIAPrecursor a1, TDIAPrecursor a2)
        {
            if (ReferenceEquals(a1, null)) return ReferenceEquals(a2, null);
            return a1.Equals(a2);
        }

        public static bool operator !=(TDIAPrecursor a1, TDIAPrecursor a2)
        {
            return !(a1 == a2);
        }

        /// <summary>
        /// The matrices, m/z values and isolation width are passed to NearlyEqual with a tolerance
        /// of 0.0001, the matrices in flattened form. The counts and Name must match exactly, and
        /// TransNameToIndex takes no part.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            TDIAPrecursor other = (TDIAPrecursor)obj;

            return
            Correlations.Flatten().NearlyEqual(other.Correlations.Flatten(), 0.0001f) &&
                    Areas.Flatten().NearlyEqual(other.Areas.Flatten(), 0.0001f) &&
                    TransitionsMZ.NearlyEqual(other.TransitionsMZ, 0.0001f) &&
                    NumTransitions == other.NumTransitions &&
                    NumNeighbors == other.NumNeighbors &&
                    IsolationWidth.NearlyEqual(other.IsolationWidth, 0.0001f) &&
                    Name == other.Name;
        }

        public override int GetHashCode()
        {
            // Only the members Equals compares exactly are hashed, so equal precursors hash alike.
            return NumTransitions.GetHashCode()
                   ^ NumNeighbors.GetHashCode()
                    ^ Name.GetHashCode();
        }
    }
}
