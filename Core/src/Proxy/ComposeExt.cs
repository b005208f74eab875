/*
 * Satisfies the MEF imports of this object from a catalog built from the executing assembly plus
 * every .dll file in the application base directory.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Core.Proxy
{
    /// <summary>
    /// DLL参与合成
    /// </summary>
    public class ComposeExt
    {
        /// <summary>
        /// 合成
        /// </summary>
        public void Compose()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                new DirectoryCatalog(path, "*.dll")
            );
            var container = new CompositionContainer(catalog);
            // Fills the imports declared on this object's runtime type; an import that cannot be
            // satisfied throws here.
            AttributedModelServices.ComposeParts(container, this);
        }
    }
}
