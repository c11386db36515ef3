/*
 * Loads JavaScript sources embedded in this assembly as manifest resources and returns each one as
 * a string. Every reader passes a fixed resource name to ReadEmbeddedResource, which opens that
 * stream on the executing assembly and reads it to the end. The names use the dotted
 * namespace-and-folder form, so moving or renaming a script changes the name it must be found by.
 */
using System.IO;
using System.Reflection;

namespace DraleDex.CoreChecker.Scripts
{
    internal class ScriptProvider
    {
        internal static string ReadLtCoreScript()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.draledex.core-9.4.4.js");
        }

        internal static string ReadAdapterScript()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.adapter.js");
        }

        internal static string ReadPolyfillsScript()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.polyfills.js");
        }

        internal static string ReadTextFieldAdapterScript()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.textfieldAdapter.js");
        }

        internal static string ReadQbGcCore()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.umd-gc-core-2.23.3.js");
        }

        internal static string ReadParaphrasingAdapter()
        {
            return ReadEmbeddedResource("DraleDex.CoreChecker.Scripts.src.paraphrasingAdapter.js");
        }

        private static string ReadEmbeddedResource(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null for an unknown name, so this turns a
                // wrong name into an exception that names the resource.
                if (stream == null) throw new Exception("Resource " + resourceName + " not found.");

                // StreamReader detects the encoding from a byte order mark and falls back to
                // UTF-8.
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }
    }
}
