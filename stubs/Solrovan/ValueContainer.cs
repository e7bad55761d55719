// Stand-in for the Solrovan host's API (see README.md): the host's settings nodes.
using System.Collections.Generic;

namespace Solrovan
{
    public interface IValueContainerEditable
    {
        object GetValue(string path);

        void SetValue(string path, object value);
    }

    /// <summary>A settings node kept in memory.</summary>
    public class ValueContainer : IValueContainerEditable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object GetValue(string path) => _values.TryGetValue(path, out var value) ? value : null;

        public void SetValue(string path, object value) => _values[path] = value;
    }
}
