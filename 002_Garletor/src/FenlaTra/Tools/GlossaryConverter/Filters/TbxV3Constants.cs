/*
 * Returns the embedded map template text for a TBX v3 dialect, read from the assembly's manifest
 * resources.
 */
using System.IO;
using System.Reflection;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class TbxV3Constants
    {
        public static string GetDialectResource(tDialect dialect)
        {
            if (dialect == tDialect.Core)
                return LoadResource("datatemplates.Tbx3CoreMap.xml");

            if (dialect == tDialect.Min)
                return LoadResource("datatemplates.Tbx3MinMap.xml");

            if (dialect == tDialect.Basic)
                return LoadResource("datatemplates.Tbx3BasicMap.xml");

            // Any dialect other than Core, Min and Basic gets null.
            return null;
        }

        private static string LoadResource(string name)
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();

            string resourceName = "Garletor.FenlaTra.Tools.GlossaryConverter.Resources." + name;
            // The resource name is the fixed Resources namespace prefix plus name; if no such
            // resource exists, the stream is null and the StreamReader constructor throws.
            using (Stream stream = _assembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string NumberMarker = "number__";

    }

}
