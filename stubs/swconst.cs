// Stand-in for the CAD system's constants library (not the real product): only the enums and
// members the project uses. Values follow the project's own nested enums and numeric literals;
// the rest are distinct numbers of the stand-in's own.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1, swOpenDocOptions_ReadOnly = 2 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1, swSaveAsOptions_SaveReferenced = 4, swSaveAsOptions_UpdateInactiveViews = 16 }
    public enum swWindowState_e { swWindowNormal = 0, swWindowMinimized = 1, swWindowMaximized = 2 }
    public enum swRebuildOptions_e { swRebuildAll = 1 }
    public enum swBodyType_e { swSolidBody = 0 }
    public enum swDwgPaperSizes_e { swDwgPaperBsize = 1 }
    public enum swExportDataFileType_e { swExportPdfData = 1 }
    public enum swPageSetupInUse_e { swPageSetupInUse_DrawingSheet = 1 }
    public enum swEdrawingSaveAsOption_e { swEdrawingSaveAll = 2 }
    public enum swDesignCheckOptions_e { DESIGNCHECK_OPTION_SUPPRESS_DIALOGS_ENABLE = 1 }
    public enum swGeneralImportSurfaceSolidEntityOptions_e { }

    // Load warnings are bit flags; the open-status bits of the same meaning share their values.
    public enum swFileLoadWarning_e { swFileLoadWarning_ReadOnly = 2, swFileLoadWarning_SharingViolation = 4, swFileLoadWarning_ViewOnlyRestrictions = 8 }
    public enum swOpenDocStatus_e { swOpenDocStatus_ReadOnlyAccess = 2, swOpenDocStatus_LockedAccess = 4, swOpenDocStatus_ViewOnly = 8 }
    public enum swFileLoadError_e { swFileNotFoundError = 2 }
    public enum swFileSaveError_e
    {
        swGenericSaveError = 1, swReadOnlySaveError = 2, swFileNameEmpty = 4, swFileNameContainsAtSign = 8,
        swFileLockError = 16, swFileSaveFormatNotAvailable = 32, swFileSaveWithRebuildError = 64, swFileSaveAsDoNotOverwrite = 128
    }
    public enum swFileSaveWarning_e { swFileSaveWarning_RebuildError = 1 }
    public enum swExternalReferenceStatus_e { swExternalReferenceBroken = 1, swExternalReferenceOutOfContext = 2, swExternalReferenceDangling = 3 }

    // The type codes the custom-property tokens carry ("30", "64", "3", "5", "11").
    public enum swCustomInfoType_e { swCustomInfoNumber = 3, swCustomInfoDouble = 5, swCustomInfoYesOrNo = 11, swCustomInfoText = 30, swCustomInfoDate = 64 }

    public enum swDxfStandards_e { swDxfStandard_AutoCAD = 0, swDxfStandard_SolidWorks = 1 }
    public enum swDxfOutputScaleType_e { swDxf_OutputNoScale = 0, swDxf_UserDefinedScale = 1 }
    public enum swDxfMappingType_e { swDxfMapping_Library = 0 }
    public enum swExportFormatsGeometryPreference_e { swExportFormats_PreferSurface = 0, swExportFormats_PreferSolid = 1, swExportFormats_PreferSheetMetal = 2 }
    public enum swVRMLVersion_e { swVRMLVersion_97LTR = 0, swVRMLVersion_2 = 1 }

    public enum swUserPreferenceStringListValue_e { swDxfFirstMappingFile = 0 }
    public enum swUserPreferenceDoubleValue_e { swDxfScaleFactor = 79, swExportImgWidth = 2001, swExportImgHeight = 2002 }

    public enum swUserPreferenceIntegerValue_e
    {
        swDxfVersion = 0, swDxfOutputFonts = 1, swDxfMappingFileIndex = 2, swStepExportType = 75,
        swDxfOutputLineStyles = 135, swDxfOutputNoScale = 136, swExportFormatsGeometryPreference = 142,
        swEdrawingsSaveAsSelectionOption = 237, swDxfSheetRange = 253, swExportPdfShadedDraftDpi = 534, swExportPdfOleDpi = 535,
        swLoadExternalReferences = 2001, swExportVRMLVersion, swExportVRMLCustomUnit, swExportParasolidVersion,
        swExportIgesExportSolidModelsAs, swExportIgesExportWireframesAs, swExportIgesEntityToOutput,
        swExportPdfTessellationQuality, swAcisOutputGeometryPreference, swACISVersionToSave, swACISOutputUnits,
        swExportSTLUnits, swSTLQuality, swTiffImageType, swTiffScreenOrPrintCapture, swTiffPrintDPI,
        swTiffPrintPaperSize, swJPGQuality, swTiffCompressionScheme, swTiffPrintScaleFactor
    }

    public enum swUserPreferenceToggle_e
    {
        swDxfMapping = 8, swDxfSilentMode = 21, swExportPdfIncludeInColor = 323, swExportPdfEmbedFonts = 324,
        swExportPdfHighQualityGeometry = 325, swExportPdfPrintHeaderFooter = 326, swExportPdfUsePrinterLineWeights = 327,
        swStepExportStoreSplineSurface = 396, swStepExportStoreFaceEdgeProps = 397, swStepExportConfigData = 403,
        swLockRecentDocumentsList = 455, swDxfAllSheetsAsPaperSpace = 484, swStepExportExplicitDrafting = 497,
        swExportPdfIncludeAllLayers = 581, swExportPdfIncludePaperColor = 773,
        swAutomaticallyUpdateBOM = 2001, swExportWrlWithAssemStructure, swExportParasolidFlattenAssembly,
        swExportIgesExportSolidModelsAsSurfaces, swExportIgesExportWireframesAsSolids, swExportIgesExportCurvesAsSurfaces,
        swExportIgesExportSketchesAsCurves, swExportIgesOutputGeometryAccuracy, swExportIgesOutputAssemblyFile,
        swExportIgesOutputAssemblyFileFormat, swExportIgesOutputSplinePeriodicSurfaces, swExportPdfTessellationCompress,
        swACISStoreFaceEdgeProps, swACISStoreSplineSurface, swACISColoredFaceEdgeProps, swSTLBinaryFormat,
        swSTLExportMeshOnly, swSTL3MFInfo, swSTL3MFIncludeMaterials, swSTL3MFIncludeAppearances, swSTL3MFIncludeDecals,
        swAMFCompressed, swAMFStoreMaterialIds, swAMFStoreColors, swSTLNoHiddenLinesInActiveView,
        swTiffIncludeLayersNotToPrint, swColorsUseBinaryOutput, swSTLAppendFeatureName, swColorsForceBlackTextInJPEG, swSilentMode
    }
}
