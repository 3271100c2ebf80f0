// Plain stand-in for the part of the vvvv host program that loads a plug-in node: it creates the
// node, gives every pin field a spread of one default slice as the host's pins start, hands in the
// logger through MEF's [Import] and tells the node its imports are satisfied. The host itself is
// not rebuilt; a caller then fills the input spreads and calls Evaluate as the host does each frame.
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using VVVV.Core.Logging;

namespace VVVV.PluginInterfaces.V2
{
    public static class PluginHost
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Create<T>(ILogger logger) where T : new()
        {
            var node = new T();
            foreach (var field in typeof(T).GetFields(Fields))
            {
                if (field.IsDefined(typeof(PinAttribute)))
                {
                    dynamic spread = Activator.CreateInstance(typeof(Spread<>).MakeGenericType(field.FieldType.GetGenericArguments()));
                    spread.SliceCount = 1;
                    field.SetValue(node, spread);
                }
                else if (field.IsDefined(typeof(ImportAttribute)) && field.FieldType == typeof(ILogger))
                    field.SetValue(node, logger);
            }
            (node as IPartImportsSatisfiedNotification)?.OnImportsSatisfied();
            return node;
        }

        /// <summary>The spread of the node's pin field with the given name.</summary>
        public static ISpread<X> Pin<X>(object node, string field) =>
            (ISpread<X>)node.GetType().GetField(field, Fields).GetValue(node);
    }
}
