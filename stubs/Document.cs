// Stand-in for the CAD system's documents (not the real product). A document is a plain UTF-8
// text file, one "key=value" item a line (README.md lists the keys); opening reads it, Save writes
// it back, SaveAs writes a text rendering or a real image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>One "key=value" line of a stand-in document.</summary>
    public class Item
    {
        public string Key;
        public string Value;

        public Item(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>The value's '|'-separated fields; missing fields read as "".</summary>
        public string Field(int index)
        {
            string[] fields = Value.Split('|');
            return index < fields.Length ? fields[index] : "";
        }

        /// <summary>A numeric field; an empty one reads as 0.</summary>
        public double Number(int index)
        {
            return Field(index) == "" ? 0 : double.Parse(Field(index), CultureInfo.InvariantCulture);
        }

        public void SetField(int index, string value)
        {
            List<string> fields = Value.Split('|').ToList();
            while (fields.Count <= index) fields.Add("");
            fields[index] = value;
            Value = string.Join("|", fields);
        }
    }

    public abstract class ModelDocument : LateBound, ModelDoc2
    {
        internal readonly Session Session;
        internal List<Item> Items = new List<Item>();
        internal string PathName = "";
        internal string UnsavedTitle;
        internal bool ReadOnly;
        internal string ActiveConfigurationName;
        internal string CurrentSheetName;
        readonly Stack<Tuple<string, List<Tuple<Item, string, string>>>> undo = new Stack<Tuple<string, List<Tuple<Item, string, string>>>>();
        DocumentExtension extension;
        StandInModelView activeView;
        StandInPageSetup pageSetup;

        protected ModelDocument(Session session)
        {
            Session = session;
        }

        /// <summary>The document type a file holds: its "type=" item, else its extension.</summary>
        internal static int TypeOf(string path, List<Item> items)
        {
            string type = items.Where(i => i.Key == "type").Select(i => i.Value.ToLowerInvariant()).FirstOrDefault();
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (type == "part" || (type == null && (ext == ".sldprt" || ext == ".prt"))) return (int)swDocumentTypes_e.swDocPART;
            if (type == "assembly" || (type == null && (ext == ".sldasm" || ext == ".asm"))) return (int)swDocumentTypes_e.swDocASSEMBLY;
            if (type == "drawing" || (type == null && (ext == ".slddrw" || ext == ".drw" || ext == ".drwdot"))) return (int)swDocumentTypes_e.swDocDRAWING;
            return 0;
        }

        internal static List<Item> Read(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#"))
                .Select(l => new Item(l.Substring(0, l.IndexOf('=')).Trim(), l.Substring(l.IndexOf('=') + 1))).ToList();
        }

        internal static ModelDocument Create(Session session, int type, List<Item> items)
        {
            ModelDocument doc;
            if (type == (int)swDocumentTypes_e.swDocPART) doc = new PartDocument(session);
            else if (type == (int)swDocumentTypes_e.swDocASSEMBLY) doc = new AssemblyDocument(session);
            else if (type == (int)swDocumentTypes_e.swDocDRAWING) doc = new DrawingDocument(session);
            else return null;
            doc.Items = items;
            doc.ActiveConfigurationName = doc.GetConfigurationNames()[0];
            doc.CurrentSheetName = doc.Values("sheet").FirstOrDefault();
            return doc;
        }

        internal IEnumerable<string> Values(string key)
        {
            return Items.Where(i => i.Key == key).Select(i => i.Value);
        }

        internal string Value(string key)
        {
            return Values(key).FirstOrDefault();
        }

        internal void SetValue(string key, string value)
        {
            Item item = Items.FirstOrDefault(i => i.Key == key);
            if (item == null) Items.Add(new Item(key, value));
            else item.Value = value;
        }

        /// <summary>Keeps the current sheet, the items and their values so that EditUndo can bring them back.</summary>
        internal void Remember()
        {
            undo.Push(Tuple.Create(CurrentSheetName, Items.Select(i => Tuple.Create(i, i.Key, i.Value)).ToList()));
        }

        public void EditUndo(int steps)
        {
            for (int n = 0; n < steps && undo.Count > 0; n++)
            {
                Tuple<string, List<Tuple<Item, string, string>>> step = undo.Pop();
                CurrentSheetName = step.Item1;
                Items = step.Item2.Select(t => { t.Item1.Key = t.Item2; t.Item1.Value = t.Item3; return t.Item1; }).ToList();
            }
        }

        internal string Scope
        {
            get { return GetType() == (int)swDocumentTypes_e.swDocDRAWING ? CurrentSheetName : ActiveConfigurationName; }
        }

        /// <summary>The features of the active configuration (or, in a drawing, the current sheet).</summary>
        internal List<StandInFeature> Features()
        {
            return Items.Where(i => i.Key == "feature" && (i.Field(4) == "" || string.Equals(i.Field(4), Scope, StringComparison.OrdinalIgnoreCase)))
                .Select(i => new StandInFeature(this, i)).ToList();
        }

        public new abstract int GetType();

        public string GetTitle()
        {
            return PathName == "" ? UnsavedTitle : Path.GetFileName(PathName);
        }

        public ModelDocExtension Extension
        {
            get { return extension ?? (extension = new DocumentExtension(this)); }
        }

        public ConfigurationManager ConfigurationManager
        {
            get { return new StandInConfigurationManager(this); }
        }

        public object PageSetup
        {
            get { return pageSetup ?? (pageSetup = new StandInPageSetup()); }
        }

        public object SelectionManager
        {
            get { return new StandInSelectionMgr(); }
        }

        public IModelView ActiveView
        {
            get { return activeView ?? (activeView = new StandInModelView()); }
        }

        // Custom properties: "property=configuration|name|type|value" ("" is the document itself).
        Item Property(string configuration, string name)
        {
            return Items.FirstOrDefault(i => i.Key == "property" && string.Equals(i.Field(0), configuration ?? "", StringComparison.OrdinalIgnoreCase)
                && string.Equals(i.Field(1), name, StringComparison.OrdinalIgnoreCase));
        }

        public string this[string configuration, string fieldName]
        {
            get
            {
                Item item = Property(configuration, fieldName);
                return item == null ? "" : item.Field(3);
            }
            set
            {
                Item item = Property(configuration, fieldName);
                if (item == null) AddCustomInfo3(configuration, fieldName, (int)swCustomInfoType_e.swCustomInfoText, value);
                else item.SetField(3, value);
            }
        }

        public bool AddCustomInfo3(string configuration, string fieldName, int fieldType, string fieldValue)
        {
            if (Property(configuration, fieldName) != null) return false;
            Items.Add(new Item("property", string.Join("|", configuration ?? "", fieldName, fieldType.ToString(), fieldValue)));
            return true;
        }

        // Saving writes the items back; the file is then at the running version.
        internal int Write(string path)
        {
            if (string.IsNullOrEmpty(path)) return (int)swFileSaveError_e.swFileNameEmpty;
            if (path.Contains("@")) return (int)swFileSaveError_e.swFileNameContainsAtSign;
            if (ReadOnly || (File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)) return (int)swFileSaveError_e.swReadOnlySaveError;
            string version = Session.FileVersion.ToString();
            if (Value("version") != version)
            {
                SetValue("version", version);
                Items.Add(new Item("history", Session.Revision));
            }
            File.WriteAllLines(path, Items.Select(i => i.Key + "=" + i.Value));
            return 0;
        }

        public void Save()
        {
            int errors = 0, warnings = 0;
            Save3(0, ref errors, ref warnings);
        }

        public bool Save3(int options, ref int errors, ref int warnings)
        {
            errors = Write(PathName);
            warnings = Features().Any(f => f.GetErrorCode() != 0) ? (int)swFileSaveWarning_e.swFileSaveWarning_RebuildError : 0;
            if (errors == 0 && (options & (int)swSaveAsOptions_e.swSaveAsOptions_SaveReferenced) != 0)
            {
                foreach (ModelDocument reference in Session.Documents.Where(d => d != this && d.PathName != "")) reference.Write(reference.PathName);
            }
            return errors == 0;
        }

        static readonly string[] NativeExtensions = { ".sldprt", ".sldasm", ".slddrw", ".prt", ".asm", ".drw" };
        static readonly string[] ImageExtensions = { ".bmp", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        /// <summary>
        /// Writes the document under a new name: as itself for its own document type (then it is
        /// known by that name), as a real image for image formats, as a text rendering otherwise.
        /// </summary>
        internal int SaveTo(string path, bool copy, string extra)
        {
            path = Session.FullPath(path);
            if (!Directory.Exists(Path.GetDirectoryName(path))) return (int)swFileSaveError_e.swGenericSaveError;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (NativeExtensions.Contains(ext))
            {
                if (TypeOf(path, new List<Item>()) != GetType()) return (int)swFileSaveError_e.swFileSaveFormatNotAvailable;
                int errors = Write(path);
                if (errors == 0 && !copy) PathName = path;
                return errors;
            }
            if (ImageExtensions.Contains(ext)) return SaveImage(path, 400, 300) ? 0 : (int)swFileSaveError_e.swGenericSaveError;
            File.WriteAllText(path, Rendering(ext.TrimStart('.').ToUpperInvariant(), extra));
            return 0;
        }

        internal string Rendering(string format, string extra)
        {
            List<string> lines = new List<string> { "# stand-in " + format + " output", "format=" + format, "source=" + (PathName == "" ? GetTitle() : PathName) };
            if (!string.IsNullOrEmpty(extra)) lines.Add(extra);
            lines.AddRange(Session.PreferenceLines());
            lines.AddRange(Items.Select(i => i.Key + "=" + i.Value));
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        internal bool SaveImage(string path, int width, int height)
        {
            ImageFormat format;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": format = ImageFormat.Jpeg; break;
                case ".png": format = ImageFormat.Png; break;
                case ".tif": case ".tiff": format = ImageFormat.Tiff; break;
                default: format = ImageFormat.Bmp; break;
            }
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawRectangle(Pens.Black, 0, 0, width - 1, height - 1);
                graphics.DrawString(GetTitle() + (CurrentSheetName == null ? "" : " - " + CurrentSheetName), SystemFonts.DefaultFont, Brushes.Black, 4, 4);
                using (FileStream file = File.Create(path)) bitmap.Save(file, format);
            }
            return true;
        }

        public int SaveAs2(string newName, int saveAsVersion, bool saveAsCopy, bool silent)
        {
            return SaveTo(newName, saveAsCopy, null);
        }

        public int SaveAs3(string newName, int saveAsVersion, int options)
        {
            return SaveTo(newName, false, null);
        }

        public bool SaveAs4(string newName, int saveAsVersion, int options, ref int errors, ref int warnings)
        {
            errors = SaveTo(newName, false, null);
            warnings = 0;
            return errors == 0;
        }

        public bool SaveBMP(string fileName, int width, int height)
        {
            return SaveImage(fileName, width, height);
        }

        public void ViewZoomtofit() { }

        public void GraphicsRedraw2() { }

        // The kind of the last rebuild is kept with the document: "rebuild=ForceRebuild3" or "Rebuild".
        public bool ForceRebuild3(bool topOnly)
        {
            SetValue("rebuild", "ForceRebuild3");
            return true;
        }

        public void Rebuild(int options)
        {
            SetValue("rebuild", "Rebuild");
        }

        public bool EditRebuild3()
        {
            SetValue("rebuild", "EditRebuild3");
            return true;
        }

        public void SetFeatureManagerWidth(int width) { }

        public bool GetToolbarVisibility(int toolbar)
        {
            return !Session.HiddenToolbars.Contains(toolbar);
        }

        public void SetToolbarVisibility(int toolbar, bool visible)
        {
            if (visible) Session.HiddenToolbars.Remove(toolbar);
            else Session.HiddenToolbars.Add(toolbar);
        }

        public object GetActiveConfiguration()
        {
            return GetConfigurationByName(ActiveConfigurationName);
        }

        public int GetConfigurationCount()
        {
            return GetConfigurationNames().Length;
        }

        public string[] GetConfigurationNames()
        {
            string[] names = Values("configuration").ToArray();
            return names.Length == 0 ? new[] { "Default" } : names;
        }

        public Configuration GetConfigurationByName(string name)
        {
            string found = GetConfigurationNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : new StandInConfiguration(this, found);
        }

        public bool ShowConfiguration2(string name)
        {
            Configuration configuration = GetConfigurationByName(name);
            if (configuration == null) return false;
            ActiveConfigurationName = configuration.Name;
            return true;
        }

        public bool ShowConfiguration(string name)
        {
            return ShowConfiguration2(name);
        }

        public int GetFeatureCount()
        {
            return Features().Count;
        }

        public object FeatureByPositionReverse(int position)
        {
            List<StandInFeature> features = Features();
            return position >= 0 && position < features.Count ? features[features.Count - 1 - position] : null;
        }

        public object FirstFeature()
        {
            return Features().FirstOrDefault();
        }

        public string GetEntityName(object entity)
        {
            StandInFeature feature = entity as StandInFeature;
            return feature == null ? "" : feature.Name;
        }

        // "mass=" holds the twelve mass values; without it the mass call fails (status 1).
        public object GetMassProperties2(ref int status)
        {
            string mass = Value("mass");
            status = mass == null ? 1 : 0;
            return mass == null ? null : mass.Split(',').Select(v => (object)double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        public int GetTessellationQuality()
        {
            return int.Parse(Value("tessellationquality") ?? "0", CultureInfo.InvariantCulture);
        }

        public string[] VersionHistory()
        {
            return Values("history").ToArray();
        }

        public object GetFirstAnnotation2()
        {
            return StandInAnnotation.First(this, "");
        }

        public virtual bool SelectByID(string name, string type, double x, double y, double z)
        {
            Session.Selection.Clear();
            return AndSelectByID(name, type, x, y, z);
        }

        public virtual bool AndSelectByID(string name, string type, double x, double y, double z)
        {
            return false;
        }

        public void EditSketch() { }
    }

    public class PartDocument : ModelDocument, PartDoc
    {
        public PartDocument(Session session) : base(session) { }

        public override int GetType()
        {
            return (int)swDocumentTypes_e.swDocPART;
        }

        // Solid bodies: "body=edge count|check faults", one item each.
        public object Body()
        {
            object[] bodies = (object[])GetBodies2((int)swBodyType_e.swSolidBody, true);
            return bodies == null ? null : bodies[0];
        }

        public object GetBodies2(int bodyType, bool visibleOnly)
        {
            object[] bodies = Items.Where(i => i.Key == "body").Select(i => (object)new StandInBody(i)).ToArray();
            return bodies.Length == 0 ? null : bodies;
        }

        public int GetTessTriangleCount()
        {
            return int.Parse(Value("triangles") ?? "0", CultureInfo.InvariantCulture);
        }
    }

    public class AssemblyDocument : ModelDocument
    {
        public AssemblyDocument(Session session) : base(session) { }

        public override int GetType()
        {
            return (int)swDocumentTypes_e.swDocASSEMBLY;
        }
    }

    public class DrawingDocument : ModelDocument, DrawingDoc
    {
        public DrawingDocument(Session session) : base(session) { }

        public override int GetType()
        {
            return (int)swDocumentTypes_e.swDocDRAWING;
        }

        public object GetCurrentSheet()
        {
            return CurrentSheetName == null ? null : new StandInSheet(this, CurrentSheetName);
        }

        public int GetSheetCount()
        {
            return GetSheetNames().Length;
        }

        public string[] GetSheetNames()
        {
            return Values("sheet").ToArray();
        }

        public bool ActivateSheet(string name)
        {
            string found = GetSheetNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (found == null) return false;
            CurrentSheetName = found;
            return true;
        }

        /// <summary>The current sheet's own view, before the drawing views of that sheet.</summary>
        public object GetFirstView()
        {
            return CurrentSheetName == null ? null : new StandInView(this, null);
        }

        internal List<Item> ViewItems()
        {
            return Items.Where(i => i.Key == "view" && string.Equals(i.Field(0), CurrentSheetName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Fills the current sheet's predefined views ("predefined=sheet|view name|x|y") with the
        /// model; false when the sheet has none.
        /// </summary>
        public bool InsertModelInPredefinedView(string modelName)
        {
            List<Item> predefined = Items.Where(i => i.Key == "predefined" && string.Equals(i.Field(0), CurrentSheetName, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (Item item in predefined)
            {
                item.Key = "view";
                item.Value = string.Join("|", item.Field(0), item.Field(1), item.Field(2) == "" ? "0.1" : item.Field(2), item.Field(3) == "" ? "0.1" : item.Field(3), "0", modelName);
            }
            return predefined.Count > 0;
        }

        public void EditRebuild()
        {
            SetValue("rebuild", "EditRebuild");
        }

        public bool GetEditSheet()
        {
            return !Session.EditingTemplate;
        }

        public void EditSheet()
        {
            Session.EditingTemplate = false;
        }

        public void EditTemplate()
        {
            Session.EditingTemplate = true;
        }

        public override bool AndSelectByID(string name, string type, double x, double y, double z)
        {
            Item view = ViewItems().FirstOrDefault(i => type == "DRAWINGVIEW" && StandInView.At(i, x, y));
            if (view == null) return false;
            Session.Selection.Add(view);
            return true;
        }

        public override bool SelectByID(string name, string type, double x, double y, double z)
        {
            Session.Selection.Clear();
            return type == "SHEET" || AndSelectByID(name, type, x, y, z);
        }

        public void EditCut()
        {
            Remember();
            Session.Clipboard = Session.Selection.Where(Items.Contains).ToList();
            Items.RemoveAll(Session.Clipboard.Contains);
            Session.Selection.Clear();
        }

        public void Paste()
        {
            Remember();
            foreach (Item view in Session.Clipboard)
            {
                Items.Add(new Item("view", view.Value));
                Items.Last().SetField(0, CurrentSheetName);
            }
        }

        public bool NewSheet3(string name, int paperSize, int templateIn, double scale1, double scale2, int firstAngle, string templateName, double width, double height, string propertyViewName)
        {
            Remember();
            Items.Add(new Item("sheet", name));
            CurrentSheetName = name;
            return true;
        }

        public bool CreateCenterLineVB(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Remember();
            Items.Add(new Item("sketchline", string.Join("|", CurrentSheetName, x1, y1, x2, y2)));
            return true;
        }

        public bool CreateSectionViewAt(double x, double y, double z, int notAligned, int isOffsetSection)
        {
            Item parent = Session.Selection.FirstOrDefault();
            if (parent == null) return false;
            Remember();
            Items.Add(new Item("view", string.Join("|", CurrentSheetName, "Section View of " + parent.Field(1), x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), parent.Field(4), parent.Field(5))));
            return true;
        }
    }
}
