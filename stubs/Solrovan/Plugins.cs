// Stand-in for the Solrovan host's API (see README.md): the plug-in contract that the host loads.
using System;
using System.Globalization;
using Solrovan;

namespace Solrovan.Plugins
{
    /// <summary>Marks a class that the host finds and loads as the given contract.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportingAttribute : Attribute
    {
        public ExportingAttribute(Type contract_type)
        {
            ContractType = contract_type;
        }

        public Type ContractType { get; }
    }
}

namespace D23API.Telemetry
{
    public interface IRedmineIssueManager
    {
        void ShowIssues(string service_uri, CultureInfo culture, Func<IValueContainerEditable> settings_node_provider_func);
    }
}
