/*
 * Stand-in for the instrument method API (MethodXMLFactory, MethodXMLInterface(2)). The
 * instrument software is not rebuilt: a method file here is an XML document. Open reads it,
 * ApplyMethodModificationsFromXML merges a modification document into it, and SaveAs writes it.
 */
using System.Xml;
using Brimerel.QUASANIX.MethodXMLInterface;
using Brimerel.QUASANIX.MethodXMLInterface2;

namespace Brimerel.QUASANIX.MethodXMLInterface
{
    public interface IMethodXML
    {
        void Open(string method_path);
        void ApplyMethodModificationsFromXML(string modifications_xml);
        void SaveAs(string method_path);
    }

    public interface IMethodXMLContext
    {
        IMethodXML Create();
    }
}

namespace Brimerel.QUASANIX.MethodXMLInterface2
{
    public interface IMethodXML2 : IMethodXML
    {
        string GetMethodDetailsXML();
    }
}

namespace Brimerel.QUASANIX.MethodXMLFactory
{
    public static class MethodXMLFactory
    {
        public static IMethodXMLContext CreateContext(string instrument, string version)
        {
            return new MethodXMLContext(instrument, version);
        }
    }

    public class MethodXMLContext : IMethodXMLContext
    {
        public MethodXMLContext(string instrument, string version)
        {
            Instrument = instrument;
            Version = version;
        }

        public string Instrument { get; }
        public string Version { get; }

        public IMethodXML Create() => new MethodXML();
    }

    /// <summary>
    /// Each element of the modification document replaces the method element of the same name
    /// under the root, or is added when the method has none.
    /// </summary>
    public class MethodXML : IMethodXML2
    {
        private XmlDocument _method = new XmlDocument();

        public void Open(string method_path)
        {
            _method = new XmlDocument();
            _method.Load(method_path);
        }

        public void ApplyMethodModificationsFromXML(string modifications_xml)
        {
            var modifications = new XmlDocument();
            modifications.LoadXml(modifications_xml);
            foreach (XmlNode node in modifications.DocumentElement.ChildNodes)
            {
                XmlNode imported = _method.ImportNode(node, true);
                XmlNode existing = _method.DocumentElement.SelectSingleNode(node.Name);
                if (existing != null)
                    _method.DocumentElement.ReplaceChild(imported, existing);
                else
                    _method.DocumentElement.AppendChild(imported);
            }
        }

        public void SaveAs(string method_path)
        {
            _method.Save(method_path);
        }

        public string GetMethodDetailsXML() => _method.OuterXml;
    }
}
