// Stand-in for the CAD system's automation interfaces (not the real product): only the types and
// members the project calls, with return types chosen so its code compiles as written. The
// classes that implement them are in Session.cs, Document.cs and Objects.cs.
namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        int FrameState { get; set; }
        /// <summary>
        /// Typed ModelDoc2 here, where the interop declares ActiveDoc as object and code written
        /// against it casts the result.
        /// </summary>
        ModelDoc2 ActiveDoc { get; }
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings);
        ModelDoc2 OpenDoc2(string fileName, int type, bool readOnly, bool viewOnly, bool silent, ref int errors);
        ModelDoc2 OpenDoc7(DocumentSpecification specification);
        object GetOpenDocSpec(string fileName);
        ModelDoc2 NewDocument(string templateName, int paperSize, double width, double height);
        bool LoadFile2(string fileName, string argString);
        ModelDoc2 ActivateDoc(string name);
        ModelDoc2 ActivateDoc2(string name, bool silent, ref int errors);
        ModelDoc2 GetOpenDocumentByName(string name);
        void CloseDoc(string name);
        bool CloseAllDocuments(bool includeUnsaved);
        void DocumentVisible(bool visible, int type);
        void ExitApp();
        bool SetCurrentWorkingDirectory(string directory);
        bool SetUserPreferenceToggle(int preference, bool value);
        bool SetUserPreferenceIntegerValue(int preference, int value);
        bool SetUserPreferenceDoubleValue(int preference, double value);
        bool SetUserPreferenceStringListValue(int preference, string value);
        int GetUserPreferenceIntegerValue(int preference);
        object GetExportFileData(int fileType);
        bool RecordLine(string text);
        void SendMsgToUser(string message);
        string GetCurrentFileUser(string fileName);
        object Command(int command, object parameters);
        bool RunMacro(string fileName, string moduleName, string procedureName);
        int LoadAddIn(string fileName);
        int UnloadAddIn(string fileName);
        object GetAddInObject(string clsid);
        string RevisionNumber();
        int GetLatestSupportedFileVersion();
        int GetDocumentDependenciesCount(string document, int traverseFlag, int searchFlag);
        object GetDocumentDependencies2(string document, bool traverseFlag, bool searchFlag, bool addReadOnlyInfo);
    }

    /// <summary>
    /// The interop assembly marks this interface with a CoClass attribute, so new SldWorks()
    /// compiles there; this stub declares a bare interface, so an instance comes only through COM
    /// activation such as CreateObject.
    /// </summary>
    public interface SldWorks : ISldWorks { }

    public interface IModelDoc2
    {
        int GetType();
        string GetTitle();
        ModelDocExtension Extension { get; }
        ConfigurationManager ConfigurationManager { get; }
        object PageSetup { get; }
        object SelectionManager { get; }
        /// <summary>
        /// Typed IModelView here, where the interop returns object and callers cast it to a view
        /// type.
        /// </summary>
        IModelView ActiveView { get; }
        string this[string configuration, string fieldName] { get; set; }
        void Save();
        bool Save3(int options, ref int errors, ref int warnings);
        int SaveAs2(string newName, int saveAsVersion, bool saveAsCopy, bool silent);
        int SaveAs3(string newName, int saveAsVersion, int options);
        bool SaveAs4(string newName, int saveAsVersion, int options, ref int errors, ref int warnings);
        bool SaveBMP(string fileName, int width, int height);
        void ViewZoomtofit();
        void GraphicsRedraw2();
        bool ForceRebuild3(bool topOnly);
        void Rebuild(int options);
        bool EditRebuild3();
        void SetFeatureManagerWidth(int width);
        bool GetToolbarVisibility(int toolbar);
        void SetToolbarVisibility(int toolbar, bool visible);
        object GetActiveConfiguration();
        int GetConfigurationCount();
        string[] GetConfigurationNames();
        Configuration GetConfigurationByName(string name);
        bool ShowConfiguration2(string name);
        int GetFeatureCount();
        object FeatureByPositionReverse(int position);
        string GetEntityName(object entity);
        object GetMassProperties2(ref int status);
        bool AddCustomInfo3(string configuration, string fieldName, int fieldType, string fieldValue);
        int GetTessellationQuality();
        string[] VersionHistory();
    }

    public interface ModelDoc2 : IModelDoc2 { }

    public interface IPartDoc
    {
        object Body();
        object GetBodies2(int bodyType, bool visibleOnly);
        int GetTessTriangleCount();
    }

    public interface PartDoc : IPartDoc { }

    public interface IDrawingDoc
    {
        object GetCurrentSheet();
        int GetSheetCount();
        string[] GetSheetNames();
        bool ActivateSheet(string name);
        object GetFirstView();
        bool InsertModelInPredefinedView(string modelName);
        void EditRebuild();
    }

    public interface DrawingDoc : IDrawingDoc { }

    public interface ISheet
    {
        string GetName();
    }

    public interface Sheet : ISheet { }

    public interface View
    {
        object GetNextView();
        int GetDisplayMode();
        bool GetDisplayEdgesInShadedMode();
        bool SetDisplayMode2(int mode, bool useParent, bool edgesInShadedMode);
    }

    public interface Feature
    {
        string Name { get; }
        string GetTypeName();
        int GetErrorCode();
    }

    public interface IConfiguration
    {
        string Name { get; }
        bool LargeDesignReviewMark { get; set; }
    }

    public interface Configuration : IConfiguration { }

    public interface ConfigurationManager
    {
        bool AddRebuildSaveMark(int option, object configurations);
    }

    public interface IModelDocExtension
    {
        int UsePageSetup { get; set; }
        int ListExternalFileReferencesCount();
        void ListExternalFileReferences(out object modelPathNames, out object componentPathNames, out object features, out object dataTypes, out object status, out object referenceEntities, out object featureComponents, out int configOption, out string configName);
        int GetWhatsWrongCount();
        bool GetWhatsWrong(out object features, out object errorCodes, out object warnings);
        bool UpgradeLegacyCustomProperties(bool allConfigurations);
        bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings);
        object GetPrintSpecification();
        void PrintOut4(string printerName, string printFileName, object printSpecification);
        void PrintOut(int fromPage, int toPage, int copies, bool collate, string printer, string printFileName);
        object GetMotionStudyManager();
    }

    public interface ModelDocExtension : IModelDocExtension { }

    public interface ExportPdfData
    {
        bool ExportAs3D { get; set; }
    }

    public interface PageSetup
    {
        bool ScaleToFit { get; set; }
        double Scale2 { get; set; }
        bool HighQuality { get; set; }
        bool ScaleDraftEdges { get; set; }
        int DrawingColor { get; set; }
        int PrinterPaperSize { get; set; }
        int PrinterPaperWidth { get; set; }
        int PrinterPaperLength { get; set; }
        int PrinterPaperSource { get; set; }
        int Orientation { get; set; }
    }

    public interface PrintSpecification
    {
        string PrinterQueue { get; set; }
        bool PrintToFile { get; set; }
        int NumberOfCopies { get; set; }
        bool Collate { get; set; }
        bool PrintBackground { get; set; }
        bool ConvertToHighQuality { get; set; }
        bool PrintCrossHatchOnOutOfDateViews { get; set; }
        bool PrintWhiteItemsBlack { get; set; }
        int ScaleMethod { get; set; }
        void AddPrintRange(int start, int end);
        void ResetPrintRange();
        void RestoreDefaults();
    }

    public interface Body2
    {
        int Check2();
        int GetEdgeCount();
    }

    public interface IModelView
    {
        int FrameWidth { get; set; }
        int FrameHeight { get; set; }
        int FrameLeft { get; set; }
        int FrameTop { get; set; }
        int FrameState { get; set; }
    }

    public interface SelectionMgr { }

    public interface PLMObjectSpecification
    {
        string PLMID { get; set; }
    }

    public interface DocumentSpecification
    {
        object PLMObjectSpecification { get; }
    }
}
