/*
 * Stores an N-dimensional array as a flat list plus a list of dimension sizes, with the first
 * index varying fastest. Get and Set turn an index tuple into a flat offset by multiplying each
 * index by the product of all earlier dimension sizes. The sized constructors require the data
 * length to equal that product, while the parameterless one leaves both lists null for the
 * serializer to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    [DataContract]
    public class MDArray<T>
    {
        [DataMember]
        public List<int> Dimensions { get; set; }
        [DataMember]
        public IList<T> Data { get; set; }
        /// <summary>
        /// Recomputed on every read. Dimensions 2, 3, 4 give 24, an empty list gives 1, and any
        /// zero dimension gives 0.
        /// </summary>
        public int Count { get { return Dimensions.Aggregate(1, (total, next) => total * next); } }

        public MDArray() { }

        public MDArray(params int[] dimensions)
        {
            Dimensions = dimensions.ToList();
            // Fixed-size array filled with default(T), which is null for double?, so Set works but
            // adding through Data throws.
            Data = new T[Count];
        }

        public MDArray(IList<T> data, params int[] dimensions)
        {
            // Keeps the caller's list without copying it, so later changes to that list show
            // through.
            Data = data;
            Dimensions = dimensions.ToList();
            if (data.Count != Count)
            {
                throw new ArgumentException(string.Format("Dimensions {0} do not match size of data {1}", string.Join(",", Dimensions), data.Count));
            }
        }

        public MDArray(IList<T> data, List<int> dimensions)
        {
            Data = data;
            // Keeps the caller's dimension list itself, whereas the params overload builds a new
            // one.
            Dimensions = dimensions;
            if (data.Count != Count)
            {
                throw new ArgumentException(string.Format("Dimensions {0} do not match size of data {1}", string.Join(",", Dimensions), data.Count));
            }
        }

        public T Get(params int[] indexes)
        {
            if (indexes.Length != Dimensions.Count)
            {
                throw new ArgumentException(string.Format("Bad number of indexes, expecting {0}",Dimensions.Count),"indexes");
            }

            int idx = 0;
            for (int i = indexes.Length - 1; i >= 0; i--)
            {
                // With dimensions 2, 3, 4 and indexes (1, 2, 3): 3*(2*3) + 2*2 + 1*1 = 23, the
                // last cell. For the first index GetRange(0,0) gives the empty product, 1.
                idx += indexes[i] * Dimensions.GetRange(0, i).Aggregate(1, (total, next) => total * next);
            }

            return Data[idx];
        }


        public void Set(T value, params int[] indexes)
        {
            if (indexes.Length != Dimensions.Count)
            {
                throw new ArgumentException(string.Format("Bad number of indexes, expecting {0}",Dimensions.Count),"indexes");
            }

            int idx = 0;
            for (int i = indexes.Length - 1; i >= 0; i--)
            {
                // Uses the same offset formula as Get, so a value set at some indexes is read back
                // by Get at the same indexes.
                idx += indexes[i] * Dimensions.GetRange(0, i).Aggregate(1, (total, next) => total * next);
            }

            Data[idx] = value;
        }

    }
}
