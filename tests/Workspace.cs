using System;
using System.IO;
using Microsoft.VisualBasic;
using SolidWorks.Interop.sldworks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace swBackOfficeTask.Tests
{
    /// <summary>
    /// A temp folder for one test's documents and a fresh CAD session, started the way the host
    /// starts it; the session's journal is kept in the folder.
    /// </summary>
    public sealed class Workspace : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "swbo-" + Guid.NewGuid().ToString("N"));
        public readonly SldWorks App;

        public Workspace()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("SW_STANDIN_JOURNAL", Path.Combine(Dir, "journal.swj"));
            App = (SldWorks)Interaction.CreateObject("SldWorks.Application");
        }

        public ISldWorks Session
        {
            get { return App; }
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>Writes a stand-in document, one "key=value" item a line.</summary>
        public string Doc(string name, params string[] lines)
        {
            string path = File(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        public string Read(string name)
        {
            return System.IO.File.Exists(File(name)) ? System.IO.File.ReadAllText(File(name)) : "";
        }

        public string Journal
        {
            get { return Read("journal.swj"); }
        }

        public void Dispose()
        {
            try { App.ExitApp(); } catch (System.Runtime.InteropServices.COMException) { }
            foreach (string file in Directory.GetFiles(Dir, "*", SearchOption.AllDirectories)) System.IO.File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Dir, true);
        }
    }
}
