/*
 * Builds resource providers that read .resx XML embedded in the assembly into a name-to-text
 * dictionary, once per provider, and answer lookups from it. The factory maps a class key to a
 * manifest resource name, Provider parses that resource, and ResourceReader exposes a copy of the
 * dictionary for enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Web.Compilation;
using System.Xml.Linq;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// Serves the messages of the .resx files in App_GlobalResources, embedded in this assembly,
    /// to GetGlobalResourceObject(classKey, key). web.config names it in &lt;globalization&gt;.
    /// </summary>
    public class ResxResourceProviderFactory : ResourceProviderFactory
    {
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            // A key such as Resources.Messages loses its prefix and loads Messages.resx; a key
            // without the prefix is used as it stands.
            return new Provider(classKey.StartsWith("Resources.") ? classKey.Substring("Resources.".Length) : classKey);
        }

        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return new Provider(null);
        }

        private class Provider : IResourceProvider
        {
            private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

            public Provider(string classKey)
            {
                var stream = typeof(Provider).Assembly.GetManifestResourceStream(classKey + ".resx");
                // A missing resource leaves texts empty, so every lookup returns null instead of
                // throwing.
                if (stream == null) return;
                using (stream)
                    foreach (XElement data in XDocument.Load(stream).Root.Elements("data"))
                        texts[(string)data.Attribute("name")] = (string)data.Element("value");
            }

            public object GetObject(string resourceKey, CultureInfo culture)
            {
                string text;
                // The culture is ignored, so every culture gets the same text.
                return texts.TryGetValue(resourceKey, out text) ? text : null;
            }

            public IResourceReader ResourceReader
            {
                get { return new ResourceReader(texts); }
            }
        }

        private class ResourceReader : IResourceReader
        {
            private readonly Hashtable texts;

            public ResourceReader(IDictionary texts)
            {
                this.texts = new Hashtable(texts);
            }

            public IDictionaryEnumerator GetEnumerator()
            {
                return texts.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Close() { }

            public void Dispose() { }
        }
    }
}
