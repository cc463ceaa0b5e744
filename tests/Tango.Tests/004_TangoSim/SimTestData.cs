using System;
using System.IO;
using System.Runtime.CompilerServices;
using TangoMeta;
using TangoSim;

namespace Tango.Tests
{
    /// <summary>
    /// Loads the sim data (Data/TangoSimData) once per test run, as the client does: FSim reads its
    /// files through FSim.AssetLoadHandler. FSim.LoadData may run only once a process, so every test
    /// that needs the sim data calls Load. The meta's analytics actions load first, as in FApp.Init:
    /// FMetaChange maps loot strings only to the change classes of the assemblies loaded when the
    /// first change is made (FSim.LoadData's default decks make one), so TangoMeta must be loaded.
    /// </summary>
    public static class SimTestData
    {
        static readonly object sLock = new object();
        static bool sLoaded;

        /// <summary>
        /// The AIs of all worlds share one think thread and its static StopThinking flag, so test
        /// classes that run battles share this collection and never run battles at once.
        /// </summary>
        public const string Battles = "SimBattles";

        public static string Folder { get; private set; }

        public static void Load([CallerFilePath] string sourceFile = "")
        {
            lock (sLock)
            {
                if (sLoaded)
                    return;
                string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", ".."));
                Folder = Path.Combine(root, "Data", "TangoSimData");
                FSim.AssetLoadHandler = name => File.Exists(Path.Combine(Folder, name)) ? File.OpenRead(Path.Combine(Folder, name)) : null;
                FSim.Init();
                FSim.LoadVersion();
                FMeta.PreLoadData();
                FSim.LoadData();
                sLoaded = true;
            }
        }
    }
}
