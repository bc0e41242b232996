// Stand-in for the CAD system's add-ins (not the real product): their registration under
// HKEY_CLASSES_ROOT, loading them into the session, and the design checker and the ECAD
// (CircuitWorks) add-ins. The simulation add-in is in cosworks.cs. All of them live in this
// assembly, which is the DLL registered for each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SolidWorks.Interop.cosworks;

namespace SolidWorks.Interop.sldworks
{
    public static class StandInAddIns
    {
        public const string SimulationClsid = "AF5A5535-CE9E-40E7-9011-08371A188AD8";
        public const string DesignCheckerClsid = "995F6EC5-EBFF-474F-A39E-A99E221A3627";
        public const string CircuitWorksClsid = "3CD20A95-CD92-44A9-A61D-D2D7070F18E9";

        static readonly string[][] Registered =
        {
            new[] { "SldWorks.Simulation", SimulationClsid },
            new[] { "SWDesignChecker.SWDesignCheck", DesignCheckerClsid },
            new[] { "cwSwAddin.SwAddIn", CircuitWorksClsid },
        };

        static string Dll
        {
            get { return Path.GetFullPath(typeof(StandInAddIns).Assembly.Location); }
        }

        /// <summary>
        /// As an installed CAD system does: ProgId\CLSID, and CLSID\{id}\InprocServer32 with the
        /// DLL as its default value and its file URI as CodeBase.
        /// </summary>
        internal static void Register()
        {
            foreach (string[] addIn in Registered)
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(addIn[0] + @"\CLSID")) key.SetValue("", "{" + addIn[1] + "}");
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + addIn[1] + @"}\InprocServer32"))
                {
                    key.SetValue("", Dll);
                    key.SetValue("CodeBase", new Uri(Dll).AbsoluteUri);
                }
            }
        }

        /// <summary>-1 for a file that isn't there, 2 when it is loaded already, else 0.</summary>
        internal static int Load(Session session, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return -1;
            return session.LoadedAddIns.Add(Path.GetFullPath(fileName)) ? 0 : 2;
        }

        /// <summary>The add-in's object by its ProgId, once its DLL is loaded; else null.</summary>
        internal static object Get(Session session, string progId)
        {
            if (!session.LoadedAddIns.Contains(Dll)) return null;
            switch (progId)
            {
                case "SldWorks.Simulation": return new CwAddincallback(session);
                case "SWDesignChecker.SWDesignCheck": return new StandInDesignChecker(session);
                case "cwSwAddin.SwAddIn": return new StandInCircuitWorks(session);
                default: return null;
            }
        }
    }

    /// <summary>
    /// Checks the active document against a design standard: a file of "key=value" items, each a
    /// check that the document's first item of that key has that value.
    /// </summary>
    public class StandInDesignChecker : LateBound
    {
        readonly Session session;

        internal StandInDesignChecker(Session session)
        {
            this.session = session;
        }

        /// <summary>
        /// Writes "&lt;document&gt;_DesignCheck.txt" to the report folder (when it exists), corrects the
        /// failures when asked and returns the number of failed checks, with the summary.
        /// </summary>
        public int RunDesignCheck5(string standard, string reportFolder, bool addToDesignBinder, int options, bool autoCorrect, long reportFormat, ref string summary)
        {
            ModelDocument doc = session.Active;
            List<Item> failed = ModelDocument.Read(session.FullPath(standard)).Where(c => doc.Value(c.Key) != c.Value).ToList();
            summary = "Design check of " + doc.GetTitle() + ": " + failed.Count + " failed" + string.Concat(failed.Select(c => "; " + c.Key + "=" + c.Value + " (is " + (doc.Value(c.Key) ?? "missing") + ")"));
            if (autoCorrect) failed.ForEach(c => doc.SetValue(c.Key, c.Value));
            if (!string.IsNullOrEmpty(reportFolder) && Directory.Exists(session.FullPath(reportFolder)))
                File.WriteAllText(Path.Combine(session.FullPath(reportFolder), Path.GetFileNameWithoutExtension(doc.GetTitle()) + "_DesignCheck.txt"), summary + Environment.NewLine);
            return failed.Count;
        }
    }

    /// <summary>Builds an assembly document from an ECAD file: "&lt;name&gt;.SLDASM" beside it, "ecad=" naming it.</summary>
    public class StandInCircuitWorks : LateBound
    {
        readonly Session session;

        internal StandInCircuitWorks(Session session)
        {
            this.session = session;
        }

        public bool ProcessECADFiles(object swApp, string fileName, string outputFolder, bool silent)
        {
            string path = session.FullPath(fileName);
            ModelDocument assembly = ModelDocument.Create(session, (int)swconst.swDocumentTypes_e.swDocASSEMBLY, new List<Item> { new Item("ecad", path) });
            return assembly.Write(Path.ChangeExtension(path, ".SLDASM")) == 0;
        }
    }
}
