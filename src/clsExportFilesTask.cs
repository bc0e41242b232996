/*
 * Exports one SolidWorks document to another file format through the SolidWorks COM API. A caller
 * passes in the running application with SetSolidWorks, fills the option fields through the Set*
 * methods, and then calls RunSolidWorksExport for each document. That method opens the document
 * silently according to its detected type and writes the options for the requested format into
 * SolidWorks user preferences. It then picks the output folder and calls Save_File, or
 * Export_File_1 for DXF/DWG drawings. Save_File chooses the SaveAs call by format and logs each
 * written path, using the open document and output folder that the run stored in shared fields.
 */
using System;
using SolidWorks.Interop.sldworks;
using System.IO;
using SolidWorks.Interop.swconst;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace swBackOfficeTask
{
	/// <summary>
	/// Option fields keep their values between runs, while Part is cleared after each one, so a
	/// reused instance exports the next document with whatever settings earlier Set* calls left in
	/// place.
	/// </summary>
	internal class clsExportFilesTask
	{
		/// <summary>
		/// Every SolidWorks call in the class goes through this reference; it stays null until
		/// SetSolidWorks is called.
		/// </summary>
		private SldWorks swApp = null;
		/// <summary>
		/// Local copies of the SolidWorks constants used by this class; the member values are cast
		/// to int and passed straight to the API calls.
		/// </summary>
		public enum swOpenDocOptions_e
		{
			swOpenDocOptions_Silent = 1
		}
		public enum swDocumentTypes_e
		{
			swDocPART = 1,
			swDocASSEMBLY = 2,
			swDocDRAWING = 3
		}
		/// <summary>
		/// The values 1 and 16 occupy separate bits, so Save_File adds them to send both options at
		/// once (1 + 16 = 17).
		/// </summary>
		public enum swSaveAsOptions_e
		{
			swSaveAsOptions_Silent = 1,
			swSaveAsOptions_UpdateInactiveViews = 16
		}

		public enum swSaveAsVersion_e
		{
			swSaveAsCurrentVersion = 0
		}

		/// <summary>
		/// Must be called before RunSolidWorksExport. Without it, the first use of swApp throws
		/// NullReferenceException, which RunSolidWorksExport catches and reports as its error
		/// string. The interface is cast to the concrete SldWorks class.
		/// </summary>
		public void SetSolidWorks(ref ISldWorks objSolidWorks)
		{
			swApp = null;
			swApp = (SldWorks)objSolidWorks;
		}
		/// <summary>
		/// The document opened by RunSolidWorksExport; Save_File and the Export_File_* methods act
		/// on it. It is reset to null at the end of every run, so those methods only work while a
		/// run has it set.
		/// </summary>
		IModelDoc2 Part = null;
		string oldCurrentWorkingDirectory;
		/// <summary>
		/// Chosen inside RunSolidWorksExport from exportToOriginalFolderFlag and read by Save_File
		/// as the target folder and working directory. Calling Save_File or an Export_File_* method
		/// outside a run uses whatever value the last run left here.
		/// </summary>
		string exportFolderPath;
		private clsLogger m_debugLogger;
		private clsLogger m_warningLogger;
		private string errorFilePath;
		private string finishedFilePath;

		const int ForReading = 1;
		const int ForWriting = 2;
		const int ForAppending = 8;
		const int TristateUseDefault = -2;
		const int TristateTrue = -1;
		const int TristateFalse = 0;

		/// <summary>
		/// Indexed by parasolidVersion. The chosen text is parsed with invariant culture and
		/// truncated to an int before being stored as the Parasolid version preference; for
		/// example, index 0 gives "35.1", which becomes 35.
		/// </summary>
		private string[] arrayPSver = new string[]
		{
			"35.1",
			"34.1",
			"33.0",
			"32.0",
			"31.0",
			"30.0",
			"29.0",
			"28.0",
			"27.0",
			"26.0",
			"25.0",
			"24.0",
			"23.0",
			"22.0",
			"21.0",
			"20.0",
			"19.1",
			"18.1",
			"17.1",
			"16.1",
			"16.0",
			"15.1",
			"15.0"
		};
		/// <summary>
		/// Indexed by pdfGeometryDPI when PDF high quality is on; for example, index 2 gives the
		/// text "300", which Convert.ToInt32 turns into 300. An index past the last entry throws,
		/// and RunSolidWorksExport catches it.
		/// </summary>
		private string[] s_pdfDPIOptions = new string[]
		{
			"96",
			"200",
			"300",
			"600"
		};
		/// <summary>
		/// Indexed by pdfOleDPI in the same way as the geometry list, and only when pdfHighQuality
		/// is set.
		/// </summary>
		private string[] s_pdfOLEDPIOptions = new string[]
		{
			"96",
			"200",
			"300",
			"600"
		};
		/// <summary>
		/// Indexed by iDPI for image exports; for example, index 6 gives "300", which is stored as
		/// the print DPI.
		/// </summary>
		private string[] s_psdDPIOptions = new string[]
		{
			"50",
			"72",
			"100",
			"150",
			"200",
			"240",
			"300",
			"360",
			"400",
			"600",
			"720",
			"800",
			"1200",
			"1440",
			"2880"
		};
		private const int s_nPsdDPIOptions = 15;
		private string[] s_psdPaperSizeOptions = new string[]
		{
			"A - Landscape",
			"A  -Portrait",
			"B - Landscape",
			"C - Landscape",
			"D - Landscape",
			"E - Landscape",
			"A4 - Landscape",
			"A4 - Portrait",
			"A3 - Landscape",
			"A2 - Landscape",
			"A1 - Landscape",
			"A0 - Landscape",
			"User Define"
		};
		private const int s_nPsdPaperSizeOptions = 13;
		private string[] s_psdScreenSizeOptions = new string[]
		{
			"640 x 360 (16:9)",
			"640 x 480 (4:3)",
			"720 x 540 (4:3)",
			"800 x 600 (4:3)",
			"1024 x 768 (4:3)",
			"1280 x 1024 (5:4)",
			"1920 x 1080 (16:9)",
			"Custom"
		};
		private const int s_nPsdScreenSizeOptions = 8;
		private string[] s_psdScreenSizeWidth = new string[]
		{
			"640",
			"640",
			"720",
			"800",
			"1024",
			"1280",
			"1920",
			" "
		};
		private string[] s_psdScreenSizeHeight = new string[]
		{
			"360",
			"480",
			"540",
			"600",
			"768",
			"1024",
			"1080",
			" "
		};

		private string taskFileName;
		private string taskFilePath;
		private string taskFileType;
		private string taskFileDir;
		private string taskFileNameOnly;
		private string exportFileType;
		private string exportWorkingDir;
		/// <summary>
		/// When true the export goes to taskFileDir, the source document's folder; otherwise it
		/// goes to outputFolderPath.
		/// </summary>
		private bool exportToOriginalFolderFlag;
		private string outputFolderPath;
		private bool dxfMappingFlag;
		private string dxfMappingFileName;
		private bool dxfDontShowMappingFlag;
		private bool dxfOutputNoScaleFlag;
		private int dxfSaveFormat;
		private int dxfFontTrueType;
		private bool dxfLineStyleAutocadStdFlag;
		private double dxfOutputScaleFactor;
		/// <summary>
		/// Holds the sheet range choice as the user interface numbers it. RunSolidWorksExport maps
		/// it to the API numbering before storing it as a preference.
		/// </summary>
		private int dxfSheetRangeType;
		private string dxfSheetRange;
		private bool dxfAllSheetPaperSpace;
		private bool igesOutputSolidSurface;
		private bool igesExportCurve;
		private bool igesOutputWireFrame;
		private bool igesExportSketch;
		private bool igesOutputGeometryAccuracy;
		private bool igesOutputAsmFile;
		private bool igesOutputAsmFileFormat;
		private bool igesExportSplitPeriodic;
		private int igesRep;
		private int igesSystem;
		private int igesCurveRep;
		private bool pdfInColor;
		private bool pdfEmbedFonts;
		private bool pdfHighQuality;
		private bool pdfHighQualityShadedEdges;
		private bool pdfPrintHeaderFooter;
		private bool pdfUsePrinterLineWeights;
		private bool pdfIncludeLayersNotPrint;
		private bool pdfIncludeDrawingsPaperColor;
		private int pdfGeometryDPI;
		private int pdfOleDPI;
		private int i3DPDFAccuracy;
		private bool b3DPDFCompressTess;
		/// <summary>
		/// Zero selects the ordinary 2D PDF options; any other value selects the tessellation
		/// settings and makes Save_File ask for a 3D PDF.
		/// </summary>
		private int i3DPDFType;
		private int acisGeometryPreference;
		private int acisSketchEntities;
		private int acisOutputVersion;
		private int acisOutputUnits;
		private bool acisFaceEdgeProps;
		private bool acisSplitPeriodicFaces;
		private bool acisMultiToSingleBody;
		private int stepGeometryPreference;
		private int stepType;
		private bool stepConfigData;
		private bool stepFaceEdgeProps;
		private bool stepSplitPeriodicFaces;
		private bool stepExp3DCurveFeatures;
		private int parasolidVersion;
		private bool parasolidFlattenAsm;
		private int vrmlVersion;
		private int vrmlUnits;
		private bool vrmlSaveAllComponents;
		private int imageType;
		private bool includeLayersNotPrint;
		private int printCapture;
		private bool zoom2Fit;
		private int iDPI;
		private int paperImazeSize;
		private int iWidth;
		private int iHeight;
		private int iUnits;
		private bool IncludeDrawingsPaperColor;
		private int jpgCompression;
		private int stlBinaryFormat;
		private int stlExportUnits;
		private int stlQuality;
		private double stlDeviation;
		private double stlAngleTolerance;
		private bool stlDontTranslate;
		private int d3mfExportUnits;
		private int d3mfQuality;
		private double d3mfDeviation;
		private double d3mfAngleTolerance;
		private bool d3mfShow3MFInfo;
		private bool d3mfIncludeMaterials;
		private bool d3mfIncludeAppearances;
		private bool d3mfIncludeDecals;
		private bool amfCompressFile;
		private int amfExportUnits;
		private int amfQuality;
		private double amfDeviation;
		private double amfAngleTolerance;
		private bool amfIncludeMaterials;
		private bool amfIncludeColors;
		private int tifCompression;
		private int sheetType;
		private bool textPadding;
		private bool useSheetSize;

		/// <summary>
		/// Besides storing the path, this points the warning logger at it, so the export-path
		/// records that Save_File writes go to that file. The constructor must already have created
		/// the logger, which it always has by the time this can be called.
		/// </summary>
		public void SetErrorFilePath(ref string setIn)
		{
			this.errorFilePath = setIn;
			this.m_warningLogger.FilePath = this.errorFilePath;
		}
		/// <summary>
		/// The ref parameters in these setters are only read; the caller's variable is never
		/// changed.
		/// </summary>
		public void SetTaskFileName(ref string setIn)
		{
			this.taskFileName = setIn;
		}
		public void SetTaskFilePath(ref string setIn)
		{
			this.taskFilePath = setIn;
		}
		public void SetTaskFileType(ref string setIn)
		{
			this.taskFileType = setIn;
		}
		public void SetTaskFileDir(ref string setIn)
		{
			this.taskFileDir = setIn;
		}
		public void SetTaskFileNameOnly(ref string setIn)
		{
			this.taskFileNameOnly = setIn;
		}
		public void SetExportFileType(ref string setIn)
		{
			this.exportFileType = setIn;
		}
		public void SetExportWorkingDir(ref string setIn)
		{
			this.exportWorkingDir = setIn;
		}
		public void SetExportToOriginalFolderFlag(ref bool setIn)
		{
			this.exportToOriginalFolderFlag = setIn;
		}
		public void SetOutputFolderPath(ref string setIn)
		{
			this.outputFolderPath = setIn;
		}
		public void SetDxfMappingFlag(ref bool setIn)
		{
			this.dxfMappingFlag = setIn;
		}
		public void SetDxfMappingFileName(ref string setIn)
		{
			this.dxfMappingFileName = setIn;
		}
		public void SetDxfDontShowMappingFlag(ref bool setIn)
		{
			this.dxfDontShowMappingFlag = setIn;
		}
		public void SetDxfOutputNoScaleFlag(ref bool setIn)
		{
			this.dxfOutputNoScaleFlag = setIn;
		}
		public void SetDxfSaveFormat(ref int setIn)
		{
			this.dxfSaveFormat = setIn;
		}
		public void SetDxfFontTrueType(ref int setIn)
		{
			this.dxfFontTrueType = setIn;
		}
		public void SetDxfLineStyleAutocadStdFlag(ref bool setIn)
		{
			this.dxfLineStyleAutocadStdFlag = setIn;
		}
		public void SetDxfOutputScaleFactor(ref double setIn)
		{
			this.dxfOutputScaleFactor = setIn;
		}
		public void SetDxfSheetRangeType(ref int setIn)
		{
			this.dxfSheetRangeType = setIn;
		}
		public void SetDxfSheetRange(ref string setIn)
		{
			this.dxfSheetRange = setIn;
		}
		public void SetDxfAllSheetPaperSpace(ref bool setIn)
		{
			this.dxfAllSheetPaperSpace = setIn;
		}
		public void SetIgesOutputSolidSurface(ref bool setIn)
		{
			this.igesOutputSolidSurface = setIn;
		}
		public void SetIgesExportCurve(ref bool setIn)
		{
			this.igesExportCurve = setIn;
		}
		public void SetIgesOutputWireFrame(ref bool setIn)
		{
			this.igesOutputWireFrame = setIn;
		}
		public void SetIgesExportSketch(ref bool setIn)
		{
			this.igesExportSketch = setIn;
		}
		public void SetIgesOutputGeometryAccuracy(ref bool setIn)
		{
			this.igesOutputGeometryAccuracy = setIn;
		}
		public void SetIgesOutputAsmFile(ref bool setIn)
		{
			this.igesOutputAsmFile = setIn;
		}
		public void SetIgesOutputAsmFileFormat(ref bool setIn)
		{
			this.igesOutputAsmFileFormat = setIn;
		}
		public void SetIgesExportSplitPeriodic(ref bool setIn)
		{
			this.igesExportSplitPeriodic = setIn;
		}
		public void SetIgesRep(ref int setIn)
		{
			this.igesRep = setIn;
		}
		public void SetIgesSystem(ref int setIn)
		{
			this.igesSystem = setIn;
		}
		public void SetIgesCurveRep(ref int setIn)
		{
			this.igesCurveRep = setIn;
		}
		public void SetPdfInColor(ref bool setIn)
		{
			this.pdfInColor = setIn;
		}
		public void SetPdfEmbedFonts(ref bool setIn)
		{
			this.pdfEmbedFonts = setIn;
		}
		public void SetPdfHighQuality(ref bool setIn)
		{
			this.pdfHighQuality = setIn;
		}
		public void SetPdfPrintHeaderFooter(ref bool setIn)
		{
			this.pdfPrintHeaderFooter = setIn;
		}
		public void SetPdfUsePrinterLineWeights(ref bool setIn)
		{
			this.pdfUsePrinterLineWeights = setIn;
		}
		public void SetpdfHighQualityShadedEdges(ref bool setIn)
		{
			this.pdfHighQualityShadedEdges = setIn;
		}
		public void SetpdfIncludeLayersNotPrint(ref bool setIn)
		{
			this.pdfIncludeLayersNotPrint = setIn;
		}
		public void SetpdfIncludeDrawingsPaperColor(ref bool setIn)
		{
			this.pdfIncludeDrawingsPaperColor = setIn;
		}
		public void SetIncludeDrawingsPaperColor(ref bool setIn)
		{
			this.IncludeDrawingsPaperColor = setIn;
		}
		public void SetpdfGeometryDPI(ref int setIn)
		{
			this.pdfGeometryDPI = setIn;
		}
		public void SetpdfOleDPI(ref int setIn)
		{
			this.pdfOleDPI = setIn;
		}
		public void Set3DPDFAccuracy(ref int setIn)
		{
			this.i3DPDFAccuracy = setIn;
		}
		public void Set3DPDFCompressTess(ref bool setIn)
		{
			this.b3DPDFCompressTess = setIn;
		}
		public void Set3DPDFType(ref int setIn)
		{
			this.i3DPDFType = setIn;
		}
		public void SetAcisGeometryPreference(ref int setIn)
		{
			this.acisGeometryPreference = setIn;
		}
		public void SetAcisSketchEntities(ref int setIn)
		{
			this.acisSketchEntities = setIn;
		}
		public void SetAcisOutputVersion(ref int setIn)
		{
			this.acisOutputVersion = setIn;
		}
		public void SetAcisOutputUnits(ref int setIn)
		{
			this.acisOutputUnits = setIn;
		}
		public void SetAcisFaceEdgeProps(ref bool setIn)
		{
			this.acisFaceEdgeProps = setIn;
		}
		public void SetAcisSplitPeriodicFaces(ref bool setIn)
		{
			this.acisSplitPeriodicFaces = setIn;
		}
		public void SetAcisMultiToSingleBody(ref bool setIn)
		{
			this.acisMultiToSingleBody = setIn;
		}
		public void SetStepGeometryPreference(ref int setIn)
		{
			this.stepGeometryPreference = setIn;
		}
		public void SetStepType(ref int setIn)
		{
			this.stepType = setIn;
		}
		public void SetStepConfigData(ref bool setIn)
		{
			this.stepConfigData = setIn;
		}
		public void SetStepFaceEdgeProps(ref bool setIn)
		{
			this.stepFaceEdgeProps = setIn;
		}
		public void SetStepSplitPeriodicFaces(ref bool setIn)
		{
			this.stepSplitPeriodicFaces = setIn;
		}
		public void SetStepExp3DCurveFeatures(ref bool setIn)
		{
			this.stepExp3DCurveFeatures = setIn;
		}
		public void SetparasolidVersion(ref int setIn)
		{
			this.parasolidVersion = setIn;
		}
		public void SetparasolidFlattenAsm(ref bool setIn)
		{
			this.parasolidFlattenAsm = setIn;
		}
		public void SetVrmlVersion(ref int setIn)
		{
			this.vrmlVersion = setIn;
		}
		public void SetVrmlUnits(ref int setIn)
		{
			this.vrmlUnits = setIn;
		}
		public void SetVrmlSaveAllComponents(ref bool setIn)
		{
			this.vrmlSaveAllComponents = setIn;
		}
		public void SetSTLBinaryFormat(ref int setIn)
		{
			this.stlBinaryFormat = setIn;
		}
		public void SetSTLExportUnits(ref int setIn)
		{
			this.stlExportUnits = setIn;
		}
		public void SetSTLQuality(ref int setIn)
		{
			this.stlQuality = setIn;
		}
		public void SetSTLDeviation(ref double setIn)
		{
			this.stlDeviation = setIn;
		}
		public void SetSTLAngleTolerance(ref double setIn)
		{
			this.stlAngleTolerance = setIn;
		}
		public void SetSTLDontTranslate(ref bool setIn)
		{
			this.stlDontTranslate = setIn;
		}
		public void Set3DMFExportUnits(ref int setIn)
		{
			this.d3mfExportUnits = setIn;
		}
		public void Set3DMFQuality(ref int setIn)
		{
			this.d3mfQuality = setIn;
		}
		public void Set3DMFDeviation(ref double setIn)
		{
			this.d3mfDeviation = setIn;
		}
		public void Set3DMFAngleTolerance(ref double setIn)
		{
			this.d3mfAngleTolerance = setIn;
		}
		public void Set3DMFShow3MFInfo(ref bool setIn)
		{
			this.d3mfShow3MFInfo = setIn;
		}
		public void Set3DMFIncludeMaterials(ref bool setIn)
		{
			this.d3mfIncludeMaterials = setIn;
		}
		public void Set3DMFIncludeAppearances(ref bool setIn)
		{
			this.d3mfIncludeAppearances = setIn;
		}
		public void Set3DMFIncludeDecals(ref bool setIn)
		{
			this.d3mfIncludeDecals = setIn;
		}
		public void SetAMFCompressFile(ref bool setIn)
		{
			this.amfCompressFile = setIn;
		}
		public void SetAMFExportUnits(ref int setIn)
		{
			this.amfExportUnits = setIn;
		}
		public void SetAMFQuality(ref int setIn)
		{
			this.amfQuality = setIn;
		}
		public void SetAMFDeviation(ref double setIn)
		{
			this.amfDeviation = setIn;
		}
		public void SetAMFAngleTolerance(ref double setIn)
		{
			this.amfAngleTolerance = setIn;
		}
		public void SetAMFIncludeMaterials(ref bool setIn)
		{
			this.amfIncludeMaterials = setIn;
		}
		public void SetAMFIncludeColors(ref bool setIn)
		{
			this.amfIncludeColors = setIn;
		}
		public void SetincludeLayersNotPrint(ref bool setIn)
		{
			this.includeLayersNotPrint = setIn;
		}
		public void Setzoom2Fit(ref bool setIn)
		{
			this.zoom2Fit = setIn;
		}
		public void SetimageType(ref int setIn)
		{
			this.imageType = setIn;
		}
		public void SetprintCapture(ref int setIn)
		{
			this.printCapture = setIn;
		}
		public void SetiDPI(ref int setIn)
		{
			this.iDPI = setIn;
		}
		public void SetpaperImazeSize(ref int setIn)
		{
			this.paperImazeSize = setIn;
		}
		public void SetiWidth(ref int setIn)
		{
			this.iWidth = setIn;
		}
		public void SetiHeight(ref int setIn)
		{
			this.iHeight = setIn;
		}
		public void SetiUnits(ref int setIn)
		{
			this.iUnits = setIn;
		}
		public void SetJpgCompression(ref int setIn)
		{
			this.jpgCompression = setIn;
		}
		public void SetTifCompression(ref int setIn)
		{
			this.tifCompression = setIn;
		}
		public void SetSheetType(ref int setIn)
		{
			this.sheetType = setIn;
		}
		public void SetTextPadding(ref bool setIn)
		{
			this.textPadding = setIn;
		}
		public void SetUseSheetSize(ref bool setIn)
		{
			this.useSheetSize = setIn;
		}

		/// <summary>
		/// Returns true when the document opened and the export succeeded; otherwise it returns
		/// false with a reason in returnedErrString. File type detection by modBOUtilities decides
		/// which document type OpenDoc6 is given. A file type matching none of the three leaves
		/// Part null, so the run stops at the open check.
		/// </summary>
		public bool RunSolidWorksExport(string docNameIn, ref string returnedErrString)
		{
			bool retVal = false;
			try
			{
				string filetype = null;
				int longstatus = 0;
				int longwarnings = 0;
				bool openOK = false;
				modBOUtilities Util = new modBOUtilities();

				returnedErrString = "";
				filetype = Util.GetFileType(docNameIn);

				// These formats are produced from what the window shows, so the frame is maximized
				// first. Every exit that this method reaches through swApp sets it back to normal.
				if (this.exportFileType == "tif" || this.exportFileType == "psd" || this.exportFileType == "jpg" || this.exportFileType == "png" || this.exportFileType == "dxf" || this.exportFileType == "dwg" || this.exportFileType == "pdf")
				{
					this.swApp.FrameState = (int)swWindowState_e.swWindowMaximized;
				}

				longwarnings = 0;
				if (filetype == "SW_PART_TYPE" || filetype == "SW_PART_TYPE_OLD")
				{
					// Silent opening suppresses dialogs. longstatus and longwarnings receive the
					// open result codes; only longwarnings is examined below.
					this.Part = this.swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref longstatus, ref longwarnings);
				}
				else if (filetype == "SW_ASSEMBLY_TYPE" || filetype == "SW_ASSEMBLY_TYPE_OLD")
				{
					this.Part = this.swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref longstatus, ref longwarnings);
				}
				else if (filetype == "SW_DRAWING_TYPE" || filetype == "SW_DRAWING_TYPE_OLD")
				{
					this.Part = this.swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref longstatus, ref longwarnings);
				}

				// The view-only check below can still clear this flag.
				openOK = true;

				// Bitmask test: any warning word with the view-only bit set is refused, even if
				// the document did open.
				if ((longwarnings & ((int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions)) != 0)
				{
					returnedErrString = "File '" + docNameIn + "' has view-only restriction.";
					openOK = false;
				}

				// This early return skips the failure handling at the end of the method, so
				// returnedErrString stays empty unless the view-only check filled it.
				if (!openOK || Part == null)
				{
					this.Part = null;
					this.swApp.CloseDoc(docNameIn);
					this.swApp.FrameState = (int)swWindowState_e.swWindowNormal;
					return false;
				}

				// Activating the document makes it the active one in SolidWorks, and the returned
				// reference replaces the one from OpenDoc6 for the rest of the run.
				this.Part = (IModelDoc2)this.swApp.ActivateDoc(docNameIn);
				var doc = this.Part.Extension;

				if (this.Part != null)
				{
					// Success is assumed from here and withdrawn only if the save fails or an
					// exception is caught.
					retVal = true;

					// The following blocks write application-level user preferences rather than
					// document settings, so each value persists in SolidWorks after the run. Only
					// the block matching exportFileType runs.
					if (this.exportFileType == "dxf" || this.exportFileType == "dwg")
					{
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfVersion, this.dxfSaveFormat);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfOutputFonts, this.dxfFontTrueType);
						if (this.dxfLineStyleAutocadStdFlag)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfOutputLineStyles, (int)swDxfStandards_e.swDxfStandard_AutoCAD);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfOutputLineStyles, (int)swDxfStandards_e.swDxfStandard_SolidWorks);
						}

						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swDxfMapping, this.dxfMappingFlag);
						// Silent mode is always forced on so the export shows no prompt, whatever
						// dxfDontShowMappingFlag holds.
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swDxfSilentMode, true);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfMappingFileIndex, (int)swDxfMappingType_e.swDxfMapping_Library);
						this.swApp.SetUserPreferenceStringListValue((int)swUserPreferenceStringListValue_e.swDxfFirstMappingFile, this.dxfMappingFileName);

						// When no-scale is chosen the scale factor is not written, so
						// dxfOutputScaleFactor is ignored.
						if (this.dxfOutputNoScaleFlag)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfOutputNoScale, (int)swDxfOutputScaleType_e.swDxf_OutputNoScale);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfOutputNoScale, (int)swDxfOutputScaleType_e.swDxf_UserDefinedScale);
							this.swApp.SetUserPreferenceDoubleValue((int)swUserPreferenceDoubleValue_e.swDxfScaleFactor, this.dxfOutputScaleFactor);
						}
						//- Set the sheet range/paper space options. Default value for each preference 
						//shown in (); taken into
						//account that when the preference mapping is inverse, it takes the next value 
						//in the range.
						//  - Gui option(Sheet Range Type):
						//            ---------------------
						//            - First X Sheets (All Sheets) (0):All Sheets
						//            - Custom Sheet Range (1):Custom Range
						//            - Visible Sheets Only (2):Visible Sheets

						//  - API Preference value(Sheet Range Type):
						//            -------------------------
						//            - Visible Sheets Only (0):swDxfSheetRange_VisibleOnly
						//            - All Sheets (1):swDxfSheetRange_All
						//            - Custom Range (2):swDxfSheetRange_Custom

						if (this.dxfSheetRangeType == 0)
						{
							dxfSheetRangeType = 1;
						}
						else if (1 == dxfSheetRangeType)
						{
							dxfSheetRangeType = 2;
						}
						else
						{
							dxfSheetRangeType = 0;
						}
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swDxfSheetRange, this.dxfSheetRangeType);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swDxfAllSheetsAsPaperSpace, this.dxfAllSheetPaperSpace);
					}
					if (this.exportFileType == "wrl")
					{
						// Zero selects the older VRML version constant; any other value selects
						// version 2.
						if (this.vrmlVersion == 0)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportVRMLVersion, (int)swVRMLVersion_e.swVRMLVersion_97LTR);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportVRMLVersion, (int)swVRMLVersion_e.swVRMLVersion_2);
						}
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportVRMLCustomUnit, this.vrmlUnits);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportWrlWithAssemStructure, this.vrmlSaveAllComponents);
					}
					if (this.exportFileType == "x_t" || this.exportFileType == "x_b")
					{
						// InvariantCulture makes the "." in the table parse the same on any system
						// locale. The (int) cast drops the fraction, so "19.1" becomes 19.
						int n = (int)(System.Convert.ToDouble(this.arrayPSver[this.parasolidVersion], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportParasolidVersion, n);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportParasolidFlattenAssembly, this.parasolidFlattenAsm);
					}
					if (this.exportFileType == "igs")
					{
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesExportSolidModelsAsSurfaces, this.igesOutputSolidSurface);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportIgesExportSolidModelsAs, this.igesRep);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesExportWireframesAsSolids, this.igesOutputWireFrame);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportIgesExportWireframesAs, this.igesCurveRep);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesExportCurvesAsSurfaces, this.igesExportCurve);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesExportSketchesAsCurves, this.igesExportSketch);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesOutputGeometryAccuracy, this.igesOutputGeometryAccuracy);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesOutputAssemblyFile, this.igesOutputAsmFile);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesOutputAssemblyFileFormat, this.igesOutputAsmFileFormat);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportIgesEntityToOutput, this.igesSystem);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportIgesOutputSplinePeriodicSurfaces, this.igesExportSplitPeriodic);
					}
					if (this.exportFileType == "pdf")
					{
						// A 3D PDF only gets the tessellation accuracy and compression settings;
						// the 2D colour, font, line-weight and layer options are left as they
						// were.
						if (this.i3DPDFType != 0)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportPdfTessellationQuality, this.i3DPDFAccuracy);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfTessellationCompress, this.b3DPDFCompressTess);
						}
						else
						{
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfIncludeInColor, this.pdfInColor);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfEmbedFonts, this.pdfEmbedFonts);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfHighQualityGeometry, this.pdfHighQuality);
							// The DPI settings are written only for high-quality output; otherwise
							// the previous preference values remain.
							if (this.pdfHighQuality)
							{
								this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportPdfShadedDraftDpi, System.Convert.ToInt32(this.s_pdfDPIOptions[this.pdfGeometryDPI]));
								this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportPdfOleDpi, System.Convert.ToInt32(this.s_pdfOLEDPIOptions[this.pdfOleDPI]));
							}
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfPrintHeaderFooter, this.pdfPrintHeaderFooter);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfUsePrinterLineWeights, this.pdfUsePrinterLineWeights);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfIncludeAllLayers, this.pdfIncludeLayersNotPrint);
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swExportPdfIncludePaperColor, this.pdfIncludeDrawingsPaperColor);
						}
					}
					if (this.exportFileType == "step")
					{
						// Zero prefers surfaces; any other value prefers solids, and
						// acisGeometryPreference equal to 1 then replaces that with the
						// sheet-metal preference.
						if (this.stepGeometryPreference == 0)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportFormatsGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSurface);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportFormatsGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSolid);
							if (this.acisGeometryPreference == 1)
							{
								this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportFormatsGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSheetMetal);
							}
						}
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swStepExportType, this.stepType);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swStepExportConfigData, this.stepConfigData);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swStepExportStoreFaceEdgeProps, this.stepFaceEdgeProps);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swStepExportStoreSplineSurface, this.stepSplitPeriodicFaces);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swStepExportExplicitDrafting, this.stepExp3DCurveFeatures);
					}
					if (this.exportFileType == "sat")
					{
						if (this.acisGeometryPreference == 0)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swAcisOutputGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSurface);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swAcisOutputGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSolid);
							if (this.acisSketchEntities != 0)
							{
								this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swAcisOutputGeometryPreference, (int)swExportFormatsGeometryPreference_e.swExportFormats_PreferSheetMetal);
							}
						}
						// The stored ACIS version is 22 minus the chosen index; for example, index
						// 0 gives 22 and index 3 gives 19.
						int n = 22 - this.acisOutputVersion;
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swACISVersionToSave, n);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swACISOutputUnits, this.acisOutputUnits);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swACISStoreFaceEdgeProps, this.acisFaceEdgeProps);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swACISStoreSplineSurface, this.acisSplitPeriodicFaces);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swACISColoredFaceEdgeProps, this.acisMultiToSingleBody);
					}
					if (this.exportFileType == "stl")
					{
						// Zero means binary output; any other value writes the toggle as false.
						if (this.stlBinaryFormat == 0)
						{
							//Binary
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTLBinaryFormat, true);
						}
						else
						{
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTLBinaryFormat, false);
						}
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportSTLUnits, this.stlExportUnits);
						// The stored quality is one more than the chosen index, so index 0 is
						// written as 1. The 3MF and AMF blocks below apply the same offset to the
						// same preference.
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swSTLQuality, this.stlQuality + 1);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTLExportMeshOnly, this.stlDontTranslate);
					}
					if (this.exportFileType == "3mf")
					{
						// 3MF and AMF reuse the STL unit and quality preferences, so whichever of
						// these formats ran last leaves its values there.
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportSTLUnits, this.d3mfExportUnits);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swSTLQuality, this.d3mfQuality + 1);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTL3MFInfo, this.d3mfShow3MFInfo);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTL3MFIncludeMaterials, this.d3mfIncludeMaterials);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTL3MFIncludeAppearances, this.d3mfIncludeAppearances);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTL3MFIncludeDecals, this.d3mfIncludeDecals);
					}
					if (this.exportFileType == "amf")
					{
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swAMFCompressed, this.amfCompressFile);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swExportSTLUnits, this.amfExportUnits);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swSTLQuality, this.amfQuality + 1);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swAMFStoreMaterialIds, this.amfIncludeMaterials);
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swAMFStoreColors, this.amfIncludeColors);
					}
					if (this.exportFileType == "psd" || this.exportFileType == "jpg" || this.exportFileType == "png" || this.exportFileType == "tif")
					{
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTLNoHiddenLinesInActiveView, this.IncludeDrawingsPaperColor);
						// Image exports share the TIFF preference set; psd, jpg, png and tif all
						// read the image type, capture mode and DPI from here.
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffImageType, this.imageType);
						if (filetype == "SW_DRAWING_TYPE" || filetype == "SW_DRAWING_TYPE_OLD")
						{
							//PrintCapture 1=Include entire paper; 2=Capture visible only
							this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swTiffIncludeLayersNotToPrint, this.includeLayersNotPrint);
						}
						this.printCapture = 1;
						if (this.printCapture == 1)
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffScreenOrPrintCapture, 1);
							// The DPI index selects the text from s_psdDPIOptions, which is
							// converted to an int; paperImazeSize is passed on unchanged as the
							// paper size preference.
							string newValue = this.s_psdDPIOptions[this.iDPI];
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffPrintDPI, System.Convert.ToInt32(newValue));
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffPrintPaperSize, this.paperImazeSize);
						}
						else
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffScreenOrPrintCapture, 0);
							string newValue = this.s_psdScreenSizeWidth[this.paperImazeSize];
							this.swApp.SetUserPreferenceDoubleValue((int)swUserPreferenceDoubleValue_e.swExportImgWidth, System.Convert.ToInt32(newValue));
							string newValue2 = this.s_psdScreenSizeHeight[this.paperImazeSize];
							this.swApp.SetUserPreferenceDoubleValue((int)swUserPreferenceDoubleValue_e.swExportImgHeight, System.Convert.ToInt32(newValue2));
						}
						if (this.exportFileType == "jpg")
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swJPGQuality, this.jpgCompression);
						}
						if (this.exportFileType == "tif")
						{
							this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffCompressionScheme, this.tifCompression);
							if (filetype == "SW_DRAWING_TYPE" || filetype == "SW_DRAWING_TYPE_OLD")
							{
								//0-All sheets, 1-current sheet only
								if (this.sheetType == 0)
								{
									this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swColorsUseBinaryOutput, true);
								}
								else
								{
									this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swColorsUseBinaryOutput, false);
								}
								this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSTLAppendFeatureName, this.textPadding);
								this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swColorsForceBlackTextInJPEG, this.useSheetSize);
							}

						}
						// The print scale factor is always reset to 100 for image exports.
						this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSilentMode, true);
						this.swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swTiffPrintScaleFactor, 100);
					}

					// This must happen before Save_File, which reads exportFolderPath.
					if (this.exportToOriginalFolderFlag)
					{
						this.exportFolderPath = this.taskFileDir;
					}
					else
					{
						this.exportFolderPath = this.outputFolderPath;
					}

					// The base name comes from the document path and overwrites whatever
					// SetTaskFileNameOnly stored; for example, a document path ending in
					// "Bracket.SLDPRT" gives "Bracket".
					this.taskFileNameOnly = Path.GetFileNameWithoutExtension(docNameIn);
					if (this.exportFileType == "dxf" || this.exportFileType == "dwg")
					{
						// DXF/DWG is written only for drawings; a part or assembly is reported as
						// not exported. Only the current sheet is exported, whatever the sheet range
						// settings.
						if ((int)(this.Part.GetType()) == (int)swDocumentTypes_e.swDocDRAWING)
						{
							openOK = Export_File_1(this.taskFileNameOnly, this.exportFileType);
						}
						else
						{
							openOK = false;
						}
					}
					else
					{
						// Non-DXF formats are written as one file named after the document; for
						// example, "Bracket" with "step" becomes "Bracket.step" in
						// exportFolderPath.
						openOK = Save_File(this.taskFileNameOnly + "." + this.exportFileType);
					}

					this.swApp.FrameState = (int)swWindowState_e.swWindowNormal;
					if (!openOK)
					{
						returnedErrString = "Document could not be exported/saved.";
						retVal = false;
					}

					this.Part = null;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including an out-of-range index into the option tables, ends up
				// here with its message and the method name as the error text.
				retVal = false;
				returnedErrString = ex.Message + " in function RunSolidworksExport.";
			}

			if (retVal == false)
			{
				if (this.swApp != null)
				{
					// On failure the document is closed so the next task does not find it already
					// open, and the window is set back to normal; on success the document stays open.
					this.swApp.CloseDoc(docNameIn);
					this.swApp.FrameState = (int)swWindowState_e.swWindowNormal;
				}

				if (returnedErrString == "")
				{
					// Err() reports the Visual Basic error state, which no C# failure above sets,
					// so the text may be empty apart from the suffix.
					returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function RunSolidworksExport.";
				}
			}

			// Cleared on every path so Save_File and the Export_File_* methods cannot act on this
			// document after the run.
			this.Part = null;
			return retVal;
		}

		/// <summary>
		/// Exports every sheet of the drawing in Part, activating and rebuilding each one before it
		/// is saved. It stops at the first failed save and returns false; an exception also gives
		/// false. The last sheet processed stays active afterwards.
		/// </summary>
		public bool Export_File_0(string taskFileNameOnly, string exportFileType)
		{
			bool functionReturnValue = false;
			// The cast assumes Part is a drawing; for any other document type it throws before the
			// try block is entered.
			IDrawingDoc draw = (IDrawingDoc)Part;
			try
			{
				int i = 0;
				long numSheets = 0;
				string[] nameSheets = null;
				string saveFileName = null;

				functionReturnValue = false;
				numSheets = draw.GetSheetCount();

				nameSheets = (string[])draw.GetSheetNames();

				for (i = 0; i <= numSheets - 1; i++)
				{
					draw.ActivateSheet(nameSheets[i]);
					Part.ForceRebuild3(false);
					// With several sheets each file gets the sheet's 1-based position and name;
					// for example, base "Frame", index 1 and sheet "Sheet2" give
					// "Frame_2_Sheet2.dxf". A single-sheet drawing gets the plain "Frame.dxf".
					if (numSheets > 1)
					{
						saveFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, System.Convert.ToString(i + 1), nameSheets[i], exportFileType);
					}
					else
					{
						saveFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
					}
					if (!Save_File(saveFileName))
					{
						return functionReturnValue;
					}
				}
				functionReturnValue = true;
			}
			catch
			{

			}

			return functionReturnValue;
		}

		/// <summary>
		/// Exports only the drawing's current sheet, without changing which sheet is active. It
		/// returns the result of Save_File if the current sheet's name is found in the sheet list,
		/// and false if the name is missing or anything throws.
		/// </summary>
		public bool Export_File_1(string taskFileNameOnly, string exportFileType)
		{
			bool functionReturnValue = false;
			dynamic currentSheet = null;
			IDrawingDoc sheets = (IDrawingDoc)Part;
			try
			{
				int i = 0;
				int numSheets = 0;
				string[] nameSheets = null;
				string thisSheet = null;
				string saveFileName = null;

				functionReturnValue = false;
				numSheets = sheets.GetSheetCount();
				nameSheets = (string[])sheets.GetSheetNames();
				// Late-bound via dynamic, so GetName is resolved at run time on the returned sheet
				// object.
				currentSheet = sheets.GetCurrentSheet();
				thisSheet = currentSheet.GetName();
				currentSheet = null;

				for (i = 0; i <= numSheets - 1; i++)
				{
					if (nameSheets[i] == thisSheet)
					{
						// The file is named after the document alone, with no sheet suffix, even
						// for multi-sheet drawings.
						saveFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
						return Save_File(saveFileName);
					}
				}
			}
			catch
			{

			}
			currentSheet = null;
			return functionReturnValue;
		}

		/// <summary>
		/// Exports the sheets listed in sheetRange, a comma-separated list of 1-based sheet numbers
		/// or ranges such as "1-3,5". The text "INVALID_TOKEN" makes it return false at once.
		/// Entries that are reversed or fall outside 1..sheet count are skipped, and a non-numeric
		/// entry throws FormatException to the caller because this method has no try block.
		/// </summary>
		public bool Export_File_2(string sheetRange, string taskFileNameOnly, string exportFileType)
		{

			// The cast assumes Part is a drawing; for any other document type it throws.
			IDrawingDoc sheets = (IDrawingDoc)Part;
			bool retVal = false;
			int i = 0;
			long numSheets = 0;
			string[] nameSheets = null;
			string saveSheetFileName = null;
			string sheetRangeTmp = null;

			int loopDelim = 0;
			string loopString = null;
			int dashLocation = 0;
			int upperSheetIndex = 0;
			int lowerSheetIndex = 0;


			retVal = false;
			sheetRangeTmp = sheetRange;
			if (sheetRangeTmp == "INVALID_TOKEN")
			{
				return retVal;
			}

			numSheets = sheets.GetSheetCount();
			nameSheets = (string[])sheets.GetSheetNames();

			// IndexOf plus one gives a 1-based comma position, where 0 means no comma. For "1-3,5"
			// this is 4, so loopString becomes "1-3" and the rest becomes "5".
			loopDelim = sheetRangeTmp.IndexOf(",") + 1;
			while (loopDelim > 0)
			{

				loopString = sheetRangeTmp.Substring(0, loopDelim - 1);
				sheetRangeTmp = sheetRangeTmp.Substring(loopDelim);


				// For "1-3" the dash position is 2, so the lower bound is parsed from "1" and the
				// upper bound from "3"; an entry without a dash is a single sheet with equal
				// bounds.
				dashLocation = loopString.IndexOf("-") + 1;

				if (dashLocation > 0)
				{

					lowerSheetIndex = (int)System.Convert.ToInt32(loopString.Substring(0, dashLocation - 1));
					upperSheetIndex = (int)System.Convert.ToInt32(loopString.Substring(dashLocation));
				}
				else
				{

					lowerSheetIndex = (int)System.Convert.ToInt32(loopString);
					upperSheetIndex = lowerSheetIndex;
				}

				//If inputs aren't valid,, dont process, don't change search range
				if (upperSheetIndex >= lowerSheetIndex && upperSheetIndex <= numSheets && lowerSheetIndex >= 1)
				{
					// The 1-based sheet numbers become 0-based array indexes, so "1-3" visits
					// nameSheets[0] to nameSheets[2].
					for (i = lowerSheetIndex - 1; i <= upperSheetIndex - 1; i++)
					{
						sheets.ActivateSheet(nameSheets[i]);
						Part.ForceRebuild3(false);
						if (numSheets > 1)
						{
							saveSheetFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, System.Convert.ToString(i + 1), nameSheets[i], exportFileType);
						}
						else
						{
							saveSheetFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
						}
						// The result of each save is not checked, so the final true return only
						// says the list was walked.
						Save_File(saveSheetFileName);
					}
				}

				loopDelim = sheetRangeTmp.IndexOf(",") + 1;
			}

			// Handles the text after the last comma, or the whole string if it had none. A
			// trailing comma leaves an empty remainder, which is skipped.
			if (!String.IsNullOrEmpty(sheetRangeTmp))
			{

				dashLocation = sheetRangeTmp.IndexOf("-") + 1;

				if (dashLocation > 0)
				{

					lowerSheetIndex = System.Convert.ToInt32(sheetRangeTmp.Substring(0, dashLocation - 1));
					upperSheetIndex = System.Convert.ToInt32(sheetRangeTmp.Substring(dashLocation));
				}
				else
				{

					lowerSheetIndex = System.Convert.ToInt32(sheetRangeTmp);
					upperSheetIndex = lowerSheetIndex;
				}

				//If inputs aren't valid,, dont process, don't change search range
				if (upperSheetIndex >= lowerSheetIndex && upperSheetIndex <= numSheets && lowerSheetIndex >= 1)
				{
					for (i = lowerSheetIndex - 1; i <= upperSheetIndex - 1; i++)
					{
						sheets.ActivateSheet(nameSheets[i]);
						Part.ForceRebuild3(false);
						if (numSheets > 1)
						{
							saveSheetFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, System.Convert.ToString(i + 1), nameSheets[i], exportFileType);
						}
						else
						{
							saveSheetFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
						}
						Save_File(saveSheetFileName);

					}
				}

			}

			retVal = true;

			return retVal;
		}

		/// <summary>
		/// Writes Part to exportFolderPath with the given file name, choosing the SaveAs call by
		/// exportFileType. It returns true only when that call reports success, and any exception
		/// gives false. Each successful save is recorded through the warning logger.
		/// </summary>
		public bool Save_File(string exportFileName)
		{
			bool functionReturnValue = false;
			try
			{
				int status = 0;
				int warnings = 0;
				string filePathName = null;
				string outputString = null;

				functionReturnValue = false;

				// The working directory is moved to the output folder before saving, and it is not
				// set back afterwards.
				swApp.SetCurrentWorkingDirectory(this.exportFolderPath);
				// The folder and name are joined with a backslash, so a folder path that already
				// ends in one produces a doubled separator.
				filePathName = this.exportFolderPath + "\\" + exportFileName;
				Part.GraphicsRedraw2();


				// Image formats are zoomed to fit because the image is taken from the view.
				if (this.exportFileType == "tif" || this.exportFileType == "psd" || this.exportFileType == "jpg" || this.exportFileType == "png")
				{
					Part.ViewZoomtofit();
					functionReturnValue = Part.SaveAs4(filePathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews, ref status, ref warnings);
				}
				else if (this.exportFileType == "dxf" || this.exportFileType == "dwg" || this.exportFileType == "vda" || this.exportFileType == "3dxml" || this.exportFileType == "XAML" || this.exportFileType == "cgr" || this.exportFileType == "hsf" || this.exportFileType == "hcg" || this.exportFileType == "ai" || this.exportFileType == "wrl")
				{
					Part.ViewZoomtofit();
					// SaveAs3 returns an error code, not success: 0 means written.
					functionReturnValue = Part.SaveAs3(filePathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, 0) == 0;
				}
				else if (this.exportFileType == "pdf")
				{
					Part.ViewZoomtofit();
					// The PDF export data object comes from the application and is passed to
					// Extension.SaveAs. Only the 3D switch is changed here; the other PDF options
					// come from the preferences set in RunSolidWorksExport.
					ExportPdfData ExportData = (ExportPdfData)this.swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);
					// toggle in 3D PDF (exporttofile) mode
					if (this.i3DPDFType != 0)
					{
						ExportData.ExportAs3D = true;
					}
					functionReturnValue = this.Part.Extension.SaveAs(filePathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent,
						   ExportData, ref status, ref warnings);
				}
				else
				{
					functionReturnValue = Part.SaveAs4(filePathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews, ref status, ref warnings);
				}

				if (functionReturnValue)
				{
					// The path is wrapped in ExportFilePath tags so the log line carries the
					// written file; WarningOut adds its "Export Warning: " prefix in front.
					outputString = "<ExportFilePath>" + filePathName + "</ExportFilePath>";
					this.WarningOut(ref outputString);
				}

			}
			catch
			{

			}

			return functionReturnValue;
		}

		/// <summary>
		/// Returns whatever the warning logger's Log call returns for the prefixed message.
		/// </summary>
		public bool WarningOut(ref string warningString)
		{
			return this.m_warningLogger.Log("Export Warning: " + warningString);
		}

		/// <summary>
		/// Logs through the debug logger, which the constructor creates disabled.
		/// </summary>
		public bool DebugOut(ref string message)
		{
			return this.m_debugLogger.Log(message);
		}

		/// <summary>
		/// Both loggers are created here; the warning logger is enabled and the debug logger is
		/// disabled. SetErrorFilePath relies on the warning logger already existing.
		/// </summary>
		private void Class_Initialize_Renamed()
		{
			this.m_debugLogger = new clsLogger();
			this.m_warningLogger = new clsLogger();
			this.m_debugLogger.IsEnabled = false;
			this.m_warningLogger.IsEnabled = true;

			this.swApp = null;
		}
		public clsExportFilesTask()
		{
			Class_Initialize_Renamed();
		}
		/// <summary>
		/// The finalizer drops the references to the loggers and the application object.
		/// </summary>
		private void Class_Terminate_Renamed()
		{
			this.m_debugLogger = null;
			this.m_warningLogger = null;
			this.swApp = null;
		}
		~clsExportFilesTask()
		{
			Class_Terminate_Renamed();
		}
	}
}
