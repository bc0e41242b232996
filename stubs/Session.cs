// Stand-in for the CAD system's application object (not the real product). One session per
// process, as with the real application: every object created through the ProgId works on the
// same open documents, active document, preferences and journal. ExitApp closes the session; the
// next object created starts a fresh one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public class Session
    {
        static Session current;

        internal static Session Current
        {
            get { return current ?? (current = new Session()); }
        }

        // The session starts as an installed CAD system does: its add-ins are registered.
        Session()
        {
            StandInAddIns.Register();
        }

        public const string Revision = "33.1.0";
        public const int FileVersion = 33000;

        internal bool Closed;
        internal readonly List<ModelDocument> Documents = new List<ModelDocument>();
        internal ModelDocument Active;
        internal readonly SortedDictionary<string, string> Preferences = new SortedDictionary<string, string>();
        internal readonly HashSet<int> HiddenToolbars = new HashSet<int>();
        internal List<Item> Selection = new List<Item>();
        internal List<Item> Clipboard = new List<Item>();
        internal bool EditingTemplate;
        internal string WorkingDirectory = "";
        internal int FrameState;
        internal readonly HashSet<string> LoadedAddIns = new HashSet<string>();
        int untitled;

        /// <summary>The journal: $SW_STANDIN_JOURNAL, else swStandIn.swj in the temp folder.</summary>
        public static string JournalPath
        {
            get { return Environment.GetEnvironmentVariable("SW_STANDIN_JOURNAL") ?? Path.Combine(Path.GetTempPath(), "swStandIn.swj"); }
        }

        internal void Journal(string line)
        {
            File.AppendAllText(JournalPath, line + Environment.NewLine);
        }

        internal string NextTitle(string prefix)
        {
            return prefix + (++untitled);
        }

        internal IEnumerable<string> PreferenceLines()
        {
            return Preferences.Select(p => p.Key + "=" + p.Value);
        }

        /// <summary>Paths as the project builds them ("folder" + "\\" + "name") name files here too.</summary>
        internal string FullPath(string path)
        {
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            return Path.GetFullPath(path);
        }

        /// <summary>A path named in a document: relative ones are taken from the document's folder.</summary>
        internal string Resolve(string folder, string path)
        {
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            return Path.GetFullPath(Path.Combine(folder, path));
        }

        /// <summary>An open document by its full path or, for a name without a folder, by its title.</summary>
        internal ModelDocument Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string normal = Path.DirectorySeparatorChar == '/' ? name.Replace('\\', '/') : name;
            if (normal.IndexOf(Path.DirectorySeparatorChar) < 0)
                return Documents.FirstOrDefault(d => string.Equals(d.GetTitle(), name, StringComparison.OrdinalIgnoreCase));
            string full = FullPath(name);
            return Documents.FirstOrDefault(d => string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(ModelDocument doc)
        {
            Documents.Add(doc);
            Active = doc;
        }

        internal void Remove(ModelDocument doc)
        {
            Documents.Remove(doc);
            if (Active == doc) Active = Documents.LastOrDefault();
        }

        internal void Close()
        {
            Documents.Clear();
            Active = null;
            Closed = true;
            if (current == this) current = null;
        }
    }

    [ProgId("SldWorks.Application")]
    public class SldWorksApplication : LateBound, SldWorks
    {
        readonly Session session = Session.Current;

        Session S
        {
            get
            {
                if (session.Closed) throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
                return session;
            }
        }

        public int FrameState
        {
            get { return S.FrameState; }
            set { S.FrameState = value; }
        }

        public ModelDoc2 ActiveDoc
        {
            get { return S.Active; }
        }

        /// <summary>
        /// Opens a stand-in document. A missing file gives the not-found error; missing referenced
        /// files open the document with that error; a read-only file, a file another user has
        /// reserved ("reservedby=") or a view-only one ("viewonly=1") gives its load warning.
        /// </summary>
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            errors = 0;
            warnings = 0;
            ModelDocument doc = S.Find(fileName);
            if (doc != null)
            {
                S.Active = doc;
                return doc;
            }
            string path = S.FullPath(fileName);
            if (!File.Exists(path))
            {
                errors = (int)swFileLoadError_e.swFileNotFoundError;
                return null;
            }
            List<Item> items = ModelDocument.Read(path);
            doc = ModelDocument.TypeOf(path, items) == type ? ModelDocument.Create(S, type, items) : null;
            if (doc == null)
            {
                errors = 1;
                return null;
            }
            doc.PathName = path;
            doc.ReadOnly = (options & (int)swOpenDocOptions_e.swOpenDocOptions_ReadOnly) != 0;
            if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0) warnings |= (int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly;
            string owner = doc.Value("reservedby");
            if (!string.IsNullOrEmpty(owner) && owner != Environment.UserName) warnings |= (int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation;
            if (doc.Value("viewonly") == "1") warnings |= (int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions;
            string folder = Path.GetDirectoryName(path);
            if (doc.Values("component").Concat(doc.Items.Where(i => i.Key == "reference").Select(i => i.Field(0)))
                .Any(r => !File.Exists(S.Resolve(folder, r))))
                errors |= (int)swFileLoadError_e.swFileNotFoundError;
            if (!string.IsNullOrEmpty(configuration)) doc.ShowConfiguration2(configuration);
            S.Add(doc);
            return doc;
        }

        public ModelDoc2 OpenDoc2(string fileName, int type, bool readOnly, bool viewOnly, bool silent, ref int errors)
        {
            int warnings = 0;
            int options = readOnly ? (int)swOpenDocOptions_e.swOpenDocOptions_ReadOnly : 0;
            return OpenDoc6(fileName, type, options, "", ref errors, ref warnings);
        }

        public ModelDoc2 OpenDoc7(DocumentSpecification specification)
        {
            StandInDocumentSpecification spec = (StandInDocumentSpecification)specification;
            int errors = 0, warnings = 0;
            // A platform object (no file name, a PLMID) opens from the working directory (else the
            // current one): the document there whose name ends in the PLMID.
            string plmid = ((StandInPLMObjectSpecification)spec.PLMObjectSpecification).PLMID;
            string name = spec.FileName != "" || string.IsNullOrEmpty(plmid) ? spec.FileName : Directory.GetFiles(S.WorkingDirectory == "" ? "." : S.WorkingDirectory)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).EndsWith(plmid) && ModelDocument.TypeOf(f, new List<Item>()) != 0) ?? "";
            string path = name == "" ? "" : S.FullPath(name);
            return File.Exists(path) ? OpenDoc6(path, ModelDocument.TypeOf(path, ModelDocument.Read(path)), 0, "", ref errors, ref warnings) : null;
        }

        public object GetOpenDocSpec(string fileName)
        {
            return new StandInDocumentSpecification { FileName = fileName };
        }

        /// <summary>A new, unsaved document made from a template file.</summary>
        public ModelDoc2 NewDocument(string templateName, int paperSize, double width, double height)
        {
            templateName = S.FullPath(templateName);
            if (!File.Exists(templateName)) return null;
            List<Item> items = ModelDocument.Read(templateName);
            ModelDocument doc = ModelDocument.Create(S, ModelDocument.TypeOf(templateName, items), items);
            if (doc == null) return null;
            doc.UnsavedTitle = S.NextTitle(doc is DrawingDocument ? "Draw" : doc is PartDocument ? "Part" : "Assem");
            S.Add(doc);
            return doc;
        }

        /// <summary>
        /// Imports an exchange file (IGES, STEP, DXF/DWG) whose stand-in content is written like a
        /// document: a new, unsaved document named after the file becomes the active one.
        /// </summary>
        public bool LoadFile2(string fileName, string argString)
        {
            fileName = S.FullPath(fileName);
            if (!File.Exists(fileName)) return false;
            List<Item> items = ModelDocument.Read(fileName);
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            int type = ModelDocument.TypeOf(fileName, items);
            if (type == 0) type = ext == ".dxf" || ext == ".dwg" ? (int)swDocumentTypes_e.swDocDRAWING : (int)swDocumentTypes_e.swDocPART;
            ModelDocument doc = ModelDocument.Create(S, type, items);
            doc.UnsavedTitle = Path.GetFileNameWithoutExtension(fileName);
            S.Add(doc);
            return true;
        }

        public ModelDoc2 ActivateDoc(string name)
        {
            ModelDocument doc = S.Find(name);
            if (doc != null) S.Active = doc;
            return doc;
        }

        public ModelDoc2 ActivateDoc2(string name, bool silent, ref int errors)
        {
            ModelDoc2 doc = ActivateDoc(name);
            errors = doc == null ? 1 : 0;
            return doc;
        }

        public ModelDoc2 GetOpenDocumentByName(string name)
        {
            return S.Find(name);
        }

        public void CloseDoc(string name)
        {
            ModelDocument doc = S.Find(name);
            if (doc != null) S.Remove(doc);
        }

        public bool CloseAllDocuments(bool includeUnsaved)
        {
            S.Documents.Clear();
            S.Active = null;
            return true;
        }

        public void DocumentVisible(bool visible, int type) { }

        public void ExitApp()
        {
            S.Close();
        }

        public bool SetCurrentWorkingDirectory(string directory)
        {
            S.WorkingDirectory = directory;
            return true;
        }

        // Preferences are kept as "toggle.<id>", "integer.<id>", "double.<id>" and "string.<id>";
        // outputs written by the stand-in list them.
        bool SetPreference(string kind, int preference, object value)
        {
            S.Preferences[kind + "." + preference] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        public bool SetUserPreferenceToggle(int preference, bool value)
        {
            return SetPreference("toggle", preference, value);
        }

        public bool SetUserPreferenceIntegerValue(int preference, int value)
        {
            return SetPreference("integer", preference, value);
        }

        public bool SetUserPreferenceDoubleValue(int preference, double value)
        {
            return SetPreference("double", preference, value);
        }

        public bool SetUserPreferenceStringListValue(int preference, string value)
        {
            return SetPreference("string", preference, value);
        }

        public int GetUserPreferenceIntegerValue(int preference)
        {
            string value;
            return S.Preferences.TryGetValue("integer." + preference, out value) ? int.Parse(value) : 0;
        }

        public object GetExportFileData(int fileType)
        {
            return fileType == (int)swExportDataFileType_e.swExportPdfData ? new StandInExportPdfData() : null;
        }

        public bool RecordLine(string text)
        {
            S.Journal(text);
            return true;
        }

        public void SendMsgToUser(string message)
        {
            S.Journal("' Message: " + message);
        }

        /// <summary>The user who has reserved the file ("reservedby="), or "".</summary>
        public string GetCurrentFileUser(string fileName)
        {
            string path = S.FullPath(fileName);
            return File.Exists(path) ? ModelDocument.Read(path).Where(i => i.Key == "reservedby").Select(i => i.Value).FirstOrDefault() ?? "" : "";
        }

        /// <summary>
        /// Runs a command: the journal records it, and the active document, if any, keeps it as
        /// "command=id|arguments" until it is saved.
        /// </summary>
        public object Command(int command, object parameters)
        {
            object[] arguments = parameters as object[] ?? new[] { parameters };
            string line = command + "|" + string.Join(",", arguments);
            S.Journal("' Command " + line);
            if (S.Active != null) S.Active.Items.Add(new Item("command", line));
            return true;
        }

        /// <summary>Macros are not run: the stand-in checks that the file exists and journals it.</summary>
        public bool RunMacro(string fileName, string moduleName, string procedureName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(S.FullPath(fileName))) return false;
            S.Journal("' RunMacro " + fileName + " " + moduleName + "." + procedureName);
            return true;
        }

        public int LoadAddIn(string fileName)
        {
            return StandInAddIns.Load(S, fileName);
        }

        public int UnloadAddIn(string fileName)
        {
            return 0;
        }

        public object GetAddInObject(string clsid)
        {
            return StandInAddIns.Get(S, clsid);
        }

        public string RevisionNumber()
        {
            return Session.Revision;
        }

        public int GetLatestSupportedFileVersion()
        {
            return Session.FileVersion;
        }

        // A document's dependencies are its components and references, as (name, path) pairs.
        string[] Dependencies(string document)
        {
            string path = S.FullPath(document);
            if (!File.Exists(path)) return new string[0];
            string folder = Path.GetDirectoryName(path);
            return ModelDocument.Read(path).Where(i => i.Key == "component" || i.Key == "reference")
                .Select(i => S.Resolve(folder, i.Field(0))).SelectMany(p => new[] { Path.GetFileName(p), p }).ToArray();
        }

        public int GetDocumentDependenciesCount(string document, int traverseFlag, int searchFlag)
        {
            return Dependencies(document).Length;
        }

        public object GetDocumentDependencies2(string document, bool traverseFlag, bool searchFlag, bool addReadOnlyInfo)
        {
            return Dependencies(document);
        }
    }

    public class StandInDocumentSpecification : LateBound, DocumentSpecification
    {
        internal string FileName;
        readonly StandInPLMObjectSpecification plm = new StandInPLMObjectSpecification();

        public object PLMObjectSpecification
        {
            get { return plm; }
        }
    }

    public class StandInPLMObjectSpecification : LateBound, PLMObjectSpecification
    {
        public string PLMID { get; set; }
    }
}
