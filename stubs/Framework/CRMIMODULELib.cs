// Stand-in for the product's options COM library: reads key=value options from crmimodule.ini
// next to this assembly, or from the file the CRMIMODULE_OPTIONS environment variable names.
using System;
using System.IO;

namespace CRMIMODULELib
{
    public interface InternalConfig
    {
        void GetUpdateOption(string name, out string value);
    }

    public class InternalConfigClass : InternalConfig
    {
        public void GetUpdateOption(string name, out string value)
        {
            value = Options.Get(name);
        }
    }

    public class MSPatchDeploymentClass
    {
        public void GetOption(string name, out string value)
        {
            value = Options.Get(name);
        }
    }

    public static class Options
    {
        public static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("CRMIMODULE_OPTIONS") ??
                    Path.Combine(Path.GetDirectoryName(typeof(Options).Assembly.Location), "crmimodule.ini");
            }
        }

        public static string Get(string name)
        {
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (!line.StartsWith("#") && eq > 0 && line.Substring(0, eq).Trim() == name)
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            throw new ArgumentException("Option not found: " + name);
        }
    }
}
