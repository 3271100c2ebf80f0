// Plain stand-in for the vvvv host's plug-in API (VVVV.PluginInterfaces.V2), which no registry
// serves: spreads, pin attributes and the evaluate interface, only as the plug-in nodes use them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VVVV.PluginInterfaces.V2
{
    public interface IPluginEvaluate
    {
        void Evaluate(int SpreadMax);
    }

    public interface ISpread<T> : IEnumerable<T>
    {
        int SliceCount { get; set; }
        T this[int index] { get; set; }
        void Add(T item);
        void AddRange(IEnumerable<T> items);
    }

    public interface IDiffSpread<T> : ISpread<T>
    {
        bool IsChanged { get; }
    }

    /// <summary>
    /// A list whose indexer wraps around its slice count, as host spreads do. Growing a spread of
    /// spreads fills the new slices with empty spreads.
    /// </summary>
    public class Spread<T> : IDiffSpread<T>
    {
        private readonly List<T> slices = new List<T>();

        public Spread() { }

        public Spread(params T[] items)
        {
            slices.AddRange(items);
        }

        public bool IsChanged { get; set; } = true;

        public int SliceCount
        {
            get { return slices.Count; }
            set
            {
                if (value < slices.Count)
                    slices.RemoveRange(value, slices.Count - value);
                while (slices.Count < value)
                    slices.Add(NewSlice());
            }
        }

        public T this[int index]
        {
            // An empty spread reads as the default value, so a node can test an unset slice for null.
            get { return slices.Count == 0 ? default(T) : slices[Wrap(index)]; }
            set { slices[Wrap(index)] = value; }
        }

        public void Add(T item) => slices.Add(item);

        public void AddRange(IEnumerable<T> items) => slices.AddRange(items);

        public IEnumerator<T> GetEnumerator() => slices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int Wrap(int index) => ((index % slices.Count) + slices.Count) % slices.Count;

        private static T NewSlice()
        {
            var type = typeof(T);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ISpread<>))
                return (T)Activator.CreateInstance(typeof(Spread<>).MakeGenericType(type.GetGenericArguments()));
            return default(T);
        }
    }

    /// <summary>What input and output pins share: the pin's name and how the host shows it.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class PinAttribute : Attribute
    {
        protected PinAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool IsBang { get; set; }
        public bool IsSingle { get; set; }
    }

    public class InputAttribute : PinAttribute
    {
        public InputAttribute(string name) : base(name) { }
        public string BinName { get; set; }
        public double DefaultValue { get; set; }
        public bool IsPinGroup { get; set; }
    }

    public class OutputAttribute : PinAttribute
    {
        public OutputAttribute(string name) : base(name) { }
        public bool IsToggle { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }
        public string Help { get; set; }
        public string Tags { get; set; }
        public string Author { get; set; }
        public string Bugs { get; set; }
    }
}

namespace VVVV.Core.Logging
{
    public enum LogType { Debug, Message, Warning, Error }

    public interface ILogger
    {
        void Log(LogType logType, string message);
    }
}
