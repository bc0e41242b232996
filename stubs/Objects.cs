// Stand-in for the CAD system's model objects (not the real product): features, configurations,
// components, sheets, views, annotations, bodies and the document extension, each a view onto the
// items of its stand-in document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>"feature=name|type name|error code|warning (0/1)|configuration or sheet".</summary>
    public class StandInFeature : LateBound, Feature
    {
        readonly ModelDocument doc;
        readonly Item item;

        public StandInFeature(ModelDocument doc, Item item)
        {
            this.doc = doc;
            this.item = item;
        }

        public string Name
        {
            get { return item.Field(0); }
        }

        public string GetTypeName()
        {
            return item.Field(1);
        }

        public int GetErrorCode()
        {
            return (int)item.Number(2);
        }

        internal bool IsWarning
        {
            get { return item.Field(3) == "1"; }
        }

        public object GetNextFeature()
        {
            List<StandInFeature> features = doc.Features();
            int index = features.FindIndex(f => f.item == item);
            return index + 1 < features.Count ? features[index + 1] : null;
        }

        /// <summary>
        /// Always null in this stub, so no feature has sub-features, unlike SolidWorks, where a
        /// feature such as an extrusion has its sketch as a sub-feature.
        /// </summary>
        public object GetFirstSubFeature()
        {
            return null;
        }

        public object GetNextSubFeature()
        {
            return null;
        }
    }

    public class StandInConfiguration : LateBound, Configuration
    {
        readonly ModelDocument doc;

        public StandInConfiguration(ModelDocument doc, string name)
        {
            this.doc = doc;
            Name = name;
        }

        public string Name { get; private set; }

        public bool LargeDesignReviewMark
        {
            get { return doc.Values("largedesignreviewmark").Contains(Name); }
            set
            {
                doc.Items.RemoveAll(i => i.Key == "largedesignreviewmark" && i.Value == Name);
                if (value) doc.Items.Add(new Item("largedesignreviewmark", Name));
            }
        }

        /// <summary>The root of an assembly's components ("component=path" items); none for a part.</summary>
        public object GetRootComponent()
        {
            return doc is AssemblyDocument ? new StandInComponent(doc.Values("component").ToList()) : null;
        }
    }

    public class StandInComponent : LateBound
    {
        readonly List<string> children;

        public StandInComponent(List<string> children)
        {
            this.children = children;
        }

        public object[] GetChildren()
        {
            // The path of each child is dropped and the child gets an empty list, so the children
            // of a subassembly have no children of their own in this stub, unlike SolidWorks,
            // where every component of a subassembly is listed.
            return children.Select(path => (object)new StandInComponent(new List<string>())).ToArray();
        }
    }

    public class StandInConfigurationManager : LateBound, ConfigurationManager
    {
        readonly ModelDocument doc;

        public StandInConfigurationManager(ModelDocument doc)
        {
            this.doc = doc;
        }

        public bool AddRebuildSaveMark(int option, object configurations)
        {
            // The configurations argument is ignored and one option is recorded for the whole
            // document, unlike SolidWorks, which marks the configurations passed.
            doc.SetValue("rebuildsavemark", option.ToString(CultureInfo.InvariantCulture));
            return true;
        }
    }

    public class StandInSheet : LateBound, Sheet
    {
        readonly string name;

        public StandInSheet(DrawingDocument doc, string name)
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// A drawing view: "view=sheet|name|x|y|display mode|model|quality". Without an item it is the
    /// current sheet's own view, which comes before the drawing views of the sheet.
    /// </summary>
    public class StandInView : LateBound, View
    {
        readonly DrawingDocument doc;
        readonly Item item;

        public StandInView(DrawingDocument doc, Item item)
        {
            this.doc = doc;
            this.item = item;
        }

        internal static bool At(Item view, double x, double y)
        {
            return Math.Abs(view.Number(2) - x) < 1e-6 && Math.Abs(view.Number(3) - y) < 1e-6;
        }

        public string GetName()
        {
            return item == null ? doc.CurrentSheetName : item.Field(1);
        }

        public object GetNextView()
        {
            List<Item> views = doc.ViewItems();
            int index = item == null ? 0 : views.IndexOf(item) + 1;
            if (item != null && index == 0) return null;
            return index < views.Count ? new StandInView(doc, views[index]) : null;
        }

        public object[] Position
        {
            get { return new object[] { item.Number(2), item.Number(3) }; }
        }

        public object[] GetOutline()
        {
            double x = item.Number(2), y = item.Number(3);
            // Always a 0.1 square centred on the view's position in this stub, whatever the view
            // shows, unlike SolidWorks, which gives the view's real bounds.
            return new object[] { x - 0.05, y - 0.05, x + 0.05, y + 0.05 };
        }

        public object[] GetXform()
        {
            return new object[] { item.Number(2), item.Number(3), 1.0 };
        }

        public int GetDisplayMode()
        {
            return (int)item.Number(4);
        }

        public bool GetDisplayEdgesInShadedMode()
        {
            // Always false here, even after SetDisplayMode2 was given true, unlike SolidWorks,
            // which reports the view's setting.
            return false;
        }

        /// <summary>Setting the mode without taking the parent's makes the view high quality.</summary>
        public bool SetDisplayMode2(int mode, bool useParent, bool edgesInShadedMode)
        {
            item.SetField(4, mode.ToString(CultureInfo.InvariantCulture));
            if (!useParent) item.SetField(6, "high");
            return true;
        }

        public object GetFirstAnnotation2()
        {
            return StandInAnnotation.First(doc, GetName());
        }
    }

    /// <summary>"annotation=owner|type": the owner is a view or sheet name, or "" for a model.</summary>
    public class StandInAnnotation : LateBound
    {
        readonly List<Item> siblings;
        readonly int index;

        StandInAnnotation(List<Item> siblings, int index)
        {
            this.siblings = siblings;
            this.index = index;
        }

        internal static StandInAnnotation First(ModelDocument doc, string owner)
        {
            List<Item> items = doc.Items.Where(i => i.Key == "annotation" && string.Equals(i.Field(0), owner, StringComparison.OrdinalIgnoreCase)).ToList();
            return items.Count == 0 ? null : new StandInAnnotation(items, 0);
        }

        public new int GetType()
        {
            return int.Parse(siblings[index].Field(1), CultureInfo.InvariantCulture);
        }

        public object GetNext2()
        {
            return index + 1 < siblings.Count ? new StandInAnnotation(siblings, index + 1) : null;
        }
    }

    /// <summary>"body=edge count|check faults".</summary>
    public class StandInBody : LateBound, Body2
    {
        readonly Item item;

        public StandInBody(Item item)
        {
            this.item = item;
        }

        public int Check2()
        {
            return (int)item.Number(1);
        }

        public int GetEdgeCount()
        {
            return (int)item.Number(0);
        }
    }

    public class StandInModelView : LateBound, IModelView
    {
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public int FrameLeft { get; set; }
        public int FrameTop { get; set; }
        public int FrameState { get; set; }
    }

    public class StandInSelectionMgr : LateBound, SelectionMgr { }

    public class StandInExportPdfData : LateBound, ExportPdfData
    {
        public bool ExportAs3D { get; set; }
    }

    public class StandInPageSetup : LateBound, PageSetup
    {
        public bool ScaleToFit { get; set; }
        public double Scale2 { get; set; }
        public bool HighQuality { get; set; }
        public bool ScaleDraftEdges { get; set; }
        public int DrawingColor { get; set; }
        public int PrinterPaperSize { get; set; }
        public int PrinterPaperWidth { get; set; }
        public int PrinterPaperLength { get; set; }
        public int PrinterPaperSource { get; set; }
        public int Orientation { get; set; }

        internal string Describe()
        {
            return "papersize=" + PrinterPaperSize + "|orientation=" + Orientation + "|scaletofit=" + ScaleToFit + "|scale=" + Scale2.ToString(CultureInfo.InvariantCulture) + "|color=" + DrawingColor;
        }
    }

    public class StandInPrintSpecification : LateBound, PrintSpecification
    {
        internal readonly List<int[]> Ranges = new List<int[]>();

        public StandInPrintSpecification()
        {
            RestoreDefaults();
        }

        public string PrinterQueue { get; set; }
        public bool PrintToFile { get; set; }
        public int NumberOfCopies { get; set; }
        public bool Collate { get; set; }
        public bool PrintBackground { get; set; }
        public bool ConvertToHighQuality { get; set; }
        public bool PrintCrossHatchOnOutOfDateViews { get; set; }
        public bool PrintWhiteItemsBlack { get; set; }
        public int ScaleMethod { get; set; }

        public void AddPrintRange(int start, int end)
        {
            Ranges.Add(new[] { start, end });
        }

        public void ResetPrintRange()
        {
            Ranges.Clear();
        }

        public void RestoreDefaults()
        {
            PrinterQueue = "";
            NumberOfCopies = 1;
            Collate = true;
            PrintToFile = PrintBackground = ConvertToHighQuality = PrintCrossHatchOnOutOfDateViews = PrintWhiteItemsBlack = false;
            ScaleMethod = 0;
        }

        internal string Describe()
        {
            return "copies=" + NumberOfCopies + "|collate=" + Collate + "|ranges=" + string.Join(",", Ranges.Select(r => r[0] + "-" + r[1])) + "|scalemethod=" + ScaleMethod;
        }
    }

    public class DocumentExtension : LateBound, ModelDocExtension
    {
        readonly ModelDocument doc;

        public DocumentExtension(ModelDocument doc)
        {
            this.doc = doc;
        }

        public int UsePageSetup { get; set; }

        // External references: "reference=path|status" (status 0 for a healthy reference).
        List<Item> References()
        {
            return doc.Items.Where(i => i.Key == "reference").ToList();
        }

        public int ListExternalFileReferencesCount()
        {
            return References().Count;
        }

        public void ListExternalFileReferences(out object modelPathNames, out object componentPathNames, out object features, out object dataTypes, out object status, out object referenceEntities, out object featureComponents, out int configOption, out string configName)
        {
            List<Item> references = References();
            modelPathNames = references.Select(r => (object)r.Field(0)).ToArray();
            componentPathNames = references.Select(r => (object)doc.PathName).ToArray();
            // Features, data types, reference entities and feature components are empty strings,
            // and the configuration option and name are fixed, unlike SolidWorks, which fills them
            // from each reference.
            features = references.Select(r => (object)"").ToArray();
            dataTypes = references.Select(r => (object)"").ToArray();
            status = references.Select(r => (int)r.Number(1)).ToArray();
            referenceEntities = references.Select(r => (object)"").ToArray();
            featureComponents = references.Select(r => (object)"").ToArray();
            configOption = 0;
            configName = "";
        }

        List<StandInFeature> Failed()
        {
            return doc.Features().Where(f => f.GetErrorCode() != 0).ToList();
        }

        public int GetWhatsWrongCount()
        {
            return Failed().Count;
        }

        public bool GetWhatsWrong(out object features, out object errorCodes, out object warnings)
        {
            List<StandInFeature> failed = Failed();
            features = failed.Select(f => (object)f).ToArray();
            errorCodes = failed.Select(f => f.GetErrorCode()).ToArray();
            warnings = failed.Select(f => f.IsWarning).ToArray();
            return failed.Count > 0;
        }

        public bool UpgradeLegacyCustomProperties(bool allConfigurations)
        {
            doc.SetValue("customproperties", "upgraded");
            return true;
        }

        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            StandInExportPdfData pdf = exportData as StandInExportPdfData;
            // Version and options are ignored and warnings are always 0 in this stub, while
            // SolidWorks applies both and reports warnings.
            errors = doc.SaveTo(name, true, pdf == null ? null : "exportas3d=" + pdf.ExportAs3D);
            warnings = 0;
            return errors == 0;
        }

        public object GetPrintSpecification()
        {
            return new StandInPrintSpecification();
        }

        /// <summary>
        /// With a file name (a PDF or XPS printer) the print is written to that file; otherwise the
        /// job goes to the named printer, which the stand-in records in the journal.
        /// </summary>
        public void PrintOut4(string printerName, string printFileName, object printSpecification)
        {
            StandInPrintSpecification spec = (StandInPrintSpecification)printSpecification;
            string job = "printer=" + printerName + "|" + spec.Describe() + "|" + ((StandInPageSetup)doc.PageSetup).Describe();
            // Printing to a printer only adds a line to the session's journal here, while
            // SolidWorks sends the job to the printer.
            if (string.IsNullOrEmpty(printFileName)) doc.Session.Journal("' Print " + doc.GetTitle() + " " + job);
            else File.WriteAllText(printFileName, doc.Rendering(Path.GetExtension(printFileName).TrimStart('.').ToUpperInvariant(), "print=" + job));
        }

        public void PrintOut(int fromPage, int toPage, int copies, bool collate, string printer, string printFileName)
        {
            doc.Session.Journal("' Print " + doc.GetTitle() + " printer=" + printer + "|copies=" + copies + "|collate=" + collate + "|ranges=" + fromPage + "-" + toPage);
        }

        public object GetMotionStudyManager()
        {
            return new StandInMotionStudyManager(doc);
        }
    }
}
