/*
 * Loads the plug-in once for every test in the "Plugin" collection, the way the game's loader
 * would. It points BepInEx's config path at a new temporary folder, sends console output through a
 * Tee so that the log can be searched, and adds the Plugin component to a persistent manager
 * object. It then steps one frame so the plug-in can set itself up. Tests read the cfg file
 * through ConfigFile and Stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using DangerWarning;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The mod keeps static state, and a second PatchAll would run each postfix twice.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DangerWarning.Tests
{
    /// <summary>Loads the plug-in once per run, the way the host does.</summary>
    public sealed class PluginFixture
    {
        /// <summary>
        /// Holds a copy of everything written to the console after the fixture has started.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();

        public PluginFixture()
        {
            // A new folder for each run means every run starts from a freshly written cfg file.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "DangerWarningTests-" + Guid.NewGuid().ToString("N"));
            Console.SetOut(new Tee(Console.Out, _log));
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
            // A single frame lets the new component run its start-up before any test uses it.
            UnityStub.Step();
        }

        public string ConfigFile => Path.Combine(Paths.ConfigPath, "DangerWarning.cfg");

        public string Log => _log.ToString();

        /// <summary>The value stored for a key in the cfg file.</summary>
        public string Stored(string key) =>
            File.ReadAllLines(ConfigFile).First(l => l.StartsWith(key + " = ")).Substring(key.Length + 3);

        /// <summary>
        /// A writer that passes each character on to the original console and also appends it to
        /// the shared buffer. TextWriter's other Write overloads end up in Write(char), so
        /// overriding that one overload covers all output.
        /// </summary>
        private sealed class Tee : TextWriter
        {
            private readonly TextWriter _out;
            private readonly StringBuilder _copy;

            public Tee(TextWriter output, StringBuilder copy)
            {
                _out = output;
                _copy = copy;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                _out.Write(value);
                // The buffer is locked because console writes may come from more than one thread.
                lock (_copy) _copy.Append(value);
            }
        }
    }

    /// <summary>
    /// Ties the fixture to the "Plugin" collection, so one instance serves all the test classes in
    /// it.
    /// </summary>
    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
