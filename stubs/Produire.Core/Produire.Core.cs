// Stand-in for the runtime library Produire.Core: a script is lines of text, each printed
// with the application's arguments filled in; a line that fails goes to the message notifier.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Produire.TypeModel;

namespace Produire.TypeModel
{
    public interface IMessageNotifier
    {
        void Show(string message);
    }
}

namespace Produire
{
    /// <summary>
    /// A scope: the libraries that a script sees.
    /// </summary>
    public class PluginManager
    {
        private static readonly List<Assembly> baseLibraries = new List<Assembly>();
        internal readonly List<Assembly> Libraries = new List<Assembly>(baseLibraries);

        /// <summary>
        /// Adds each library of the entry assembly's resource sets to assemblies under its resource key.
        /// </summary>
        public static Dictionary<string, Assembly> GetResourceAssemblies(Dictionary<string, Assembly> assemblies)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            foreach (string name in entry.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
            {
                using (ResourceReader reader = new ResourceReader(entry.GetManifestResourceStream(name)))
                {
                    foreach (DictionaryEntry resource in reader)
                    {
                        byte[] bytes = resource.Value as byte[];
                        if (bytes == null)
                        {
                            continue;
                        }
                        // A library that is loaded already is not loaded again.
                        string simpleName = new AssemblyName((string)resource.Key).Name;
                        assemblies[(string)resource.Key] = assemblies.Values.FirstOrDefault(a => a != null && a.GetName().Name == simpleName)
                            ?? Assembly.Load(bytes);
                    }
                }
            }
            return assemblies;
        }

        public static void LoadBaseLibrary()
        {
            baseLibraries.Add(typeof(PluginManager).Assembly);
        }

        public void LoadAsStandard(Assembly assembly, string fileName)
        {
            Libraries.Add(assembly);
        }
    }

    public class ProduireFile
    {
        internal string[] Lines;

        /// <summary>
        /// Reads the script from the assembly's resource name.fileName; null where there is none.
        /// </summary>
        public static ProduireFile Load(Assembly assembly, string name, string fileName)
        {
            Stream stream = assembly.GetManifestResourceStream(name + "." + fileName);
            if (stream == null)
            {
                return null;
            }
            using (StreamReader reader = new StreamReader(stream))
            {
                return new ProduireFile { Lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries) };
            }
        }
    }

    public class ScriptEngine
    {
        private static string messageNotifierName;
        private Control invokeControl;

        public string[] ApplicationArguments { get; set; }

        public static void SetMessageNotifierName(string name)
        {
            messageNotifierName = name;
        }

        /// <summary>
        /// The notifier is called through a control of the thread that calls this.
        /// </summary>
        public void SetInvokeControl()
        {
            invokeControl = new Control();
            invokeControl.CreateControl();
        }

        public void Run(ProduireFile file, PluginManager scope)
        {
            // The notifier's name is "type, assembly"; its class comes from that library of the scope.
            int comma = messageNotifierName.IndexOf(',');
            string assemblyName = new AssemblyName(messageNotifierName.Substring(comma + 1)).Name;
            Assembly library = scope.Libraries.First(a => a.GetName().Name == assemblyName);
            IMessageNotifier notifier = (IMessageNotifier)library.CreateInstance(messageNotifierName.Substring(0, comma));
            try
            {
                foreach (string line in file.Lines)
                {
                    Console.WriteLine(line, ApplicationArguments);
                }
            }
            catch (FormatException e)
            {
                invokeControl.Invoke((MethodInvoker)(() => notifier.Show(e.Message)));
            }
        }
    }
}
