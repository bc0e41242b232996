/*
 * Prints a SolidWorks part, assembly or drawing through the SolidWorks API, using settings pushed
 * in beforehand by the setter methods. The caller supplies the application through SetSolidWorks,
 * then calls the setters, then RunSolidWorksPrint. That method opens the file read-only and hides
 * toolbars. Unless default printing is requested, it also applies the page setup and print
 * specification, parses the page-range text and picks an output file name for PDF or XPS printers,
 * and then it prints. Every exit from RunSolidWorksPrint sets m_swApp to null, so SetSolidWorks
 * has to be called again before each print. Warnings go through a logger that is enabled from
 * construction; debug output goes through one that is disabled.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Drawing.Printing;
using Microsoft.VisualBasic;


namespace swBackOfficeTask
{
	internal class clsPrintFiles
	{
		const int ForReading = 1;
		const int ForWriting = 2;
		const int ForAppending = 8;
		private object pdmwConn; // IPDMWDataObject


        // Constants specifying Tristate constant values.
        const int TristateUseDefault = -2;
        const int TristateTrue = -1;
        const int TristateFalse = 0;


		const long MAX_TOOLBARS = 50;
		
		private clsLogger m_debugLogger;
		
		
		private clsLogger m_warningLogger;
		
		// Inputs
		private string printingDir;
		// from PDM Standard Printer, also in the task
		private string taskFileType; // { DWG | DXF | PDF | <blank> }  // from PDM Standard Printer, also in the task
		/// <summary>
		/// Printer names containing either entry are swapped for Microsoft Print to PDF before
		/// printing; the match is a substring test, so a queue named e.g. "CutePDF Writer (2)" also
		/// matches.
		/// </summary>
		private string[] ThirdPartyPrinter = new string[] {"PDFCreator", "CutePDF Writer"};
		/// <summary>
		/// perform printing to local drive rather than server, because of 3rd party PDF printer conflict
		/// </summary>
		/// <remarks>
		/// e.g. PDFCreator prompts for output file rather than opening a PDF file in the specified folder
		/// </remarks>
		private bool printToLocalFolder;

		
		private string printPrinter; // from PDM Standard Printer
		private string printUseDefault; // from PDM Standard Printer
        
		// Page setup inputs:
		private string pageSetupUseDefault; // from PDM Standard Printer
		private int pageSetupPaperSize; // phase 3
		private int pageSetupPaperLength; // phase 3
		private int pageSetupPaperWidth; // phase 3
		private int pageSetupPaperSource; // phase 3
		private int pageSetupPaperOrientation; // phase 3
		private int pageSetupDrawingColor; // phase 3
		private bool pageSetupHighQuality; // phase 3
		private bool pageSetupScaleDraftEdges; // phase 3
		private bool pageSetupScaleMethod; // phase 3
		private double pageSetupScaleFactor; // phase 3
		
		// Print selections:
		private string printRange; // phase 3
		private string printPageRange; // phase 3
		private int printCopies; // phase 3
		private int printCollate; // phase 3
		private int printBackGround; // phase 3
		private bool printConvertToPrecise; // phase 3
		private bool printCrossHatch; // phase 3
		private bool printWhiteItemsBlack; // phase 3
		private bool printGrid;
		private bool printZoneLines;
		
		// solidworks objects
		private SldWorks m_swApp;
		
		public void SetPrintingDirectory(ref string setIn)
		{
            printingDir = setIn;
		}

		/// <summary>
		/// When true, PDF or XPS output is written beside the source file, with the extension
		/// appended to its full name; when false it goes into printingDir under the source file
		/// name.
		/// </summary>
		public void SetPrintToLocalFolder(ref bool setIn)
		{
			printToLocalFolder = setIn;
		}
		
		/// <summary>
		/// Relies on the warning logger created by the constructor; it is enabled there, so setting
		/// the path is all that is needed.
		/// </summary>
		public void SetPrintWarningFilePath(ref string setIn)
		{
			// open write out to warning file
			m_warningLogger.FilePath = setIn;
		}
		
		public void SetTaskFileType(ref string setIn)
		{
			taskFileType = setIn;
		}
		
		public void SetPrintPrinter(ref string setIn)
		{
			printPrinter = setIn;
		}
		
		public void SetPrintUseDefault(ref string setIn)
		{
			printUseDefault = setIn;
		}
		
		public void SetPageSetupUseDefault(ref string setIn)
		{
			pageSetupUseDefault = setIn;
		}
		
		public void SetPageSetupPaperSize(ref int setIn)
		{
			pageSetupPaperSize = setIn;
		}

		public void SetPageSetupPaperLength(ref int setIn)
		{
			pageSetupPaperLength = setIn;
		}

		public void SetPageSetupPaperWidth(ref int setIn)
		{
			pageSetupPaperWidth = setIn;
		}

		public void SetPageSetupPaperSource(ref int setIn)
		{
			pageSetupPaperSource = setIn;
		}
		
		public void SetPageSetupPaperOrientation(ref int setIn)
		{
			pageSetupPaperOrientation = setIn;
		}
		
		public void SetPageSetupDrawingColor(ref int setIn)
		{
			pageSetupDrawingColor = setIn;
		}
		
		public void SetPageSetupHighQuality(ref bool setIn)
		{
			pageSetupHighQuality = setIn;
		}
		
		public void SetPageSetupScaleDraftEdges(ref bool setIn)
		{
			pageSetupScaleDraftEdges = setIn;
		}

		public void SetPageSetupScaleFactor(ref double setIn)
		{
			pageSetupScaleFactor = setIn;
		}
		
		public void SetPageSetupScaleMethod(ref bool setIn)
		{
			pageSetupScaleMethod = setIn;
		}
		
		/// <summary>
		/// Stored as text; RunSolidWorksPrint parses printPageRange only when this is "1", and any
		/// other value prints pages 1 to 250.
		/// </summary>
		public void SetPrintRange(ref int setIn)
		{
			printRange = Convert.ToString(setIn);
		}
		
		public void SetPrintPageRange(ref string setIn)
		{
			printPageRange = setIn;
		}
		
		public void SetPrintCopies(ref int setIn)
		{
			printCopies = setIn;
		}

		public void SetPrintCollate(ref int setIn)
		{
			printCollate = setIn;
		}
		
		public void SetPrintBackGround(ref int setIn)
		{
			printBackGround = setIn;
		}
		
		public void SetPrintConvertToPrecise(ref bool setIn)
		{
			printConvertToPrecise = setIn;
		}
		
		public void SetPrintCrossHatch(ref bool setIn)
		{
			printCrossHatch = setIn;
		}
		
		public void SetPrintWhiteItemsBlack(ref bool setIn)
		{
			printWhiteItemsBlack = setIn;
		}
		
		public void SetPrintGrid(ref bool setIn)
		{
			printGrid = setIn;
		}
		
		public void SetPrintZoneLines(ref bool setIn)
		{
			printZoneLines = setIn;
		}
		
		public void CleanUp()
		{
		}
		
		/// <summary>
		/// Walks the installed printers and returns the first one the system reports as default, or
		/// an empty string when none is.
		/// </summary>
		private string GetDefaultPrinter()
		{
			PrinterSettings Settings = new PrinterSettings();
			
			foreach (string printerName in PrinterSettings.InstalledPrinters)
			{
				Settings.PrinterName = printerName;

				if (Settings.IsDefaultPrinter)
				{
					return printerName;
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Returns true once the document is activated and printed. Returns false, with the cause
		/// in returnedErrString, for unknown file types, view-only files, open failures and any
		/// exception while setting up or printing.
		/// </summary>
		public bool RunSolidWorksPrint(string docNameIn, ref string returnedErrString)
		{
			bool functionReturnValue = false;
			IModelDoc2 printDoc = null;
			ModelDocExtension printDocExt;
			PageSetup printPageSetup;
			PrintSpecification printSpec;
			bool [] ToolbarCurrentSettings = null;
			
			try
			{
				string fileExt = null;
				int printErrors = 0, printWarnings = 0;

				int i = 0;
				bool keepRun = false;
				string printerName = null;
				
				string printRangeString = null;
				string subPrintRangeString = null;
				short printFunc = 0;
				short subPrintFunc = 0;
				short fromPage = 0;
				short toPage = 0;
				// Maximum 30 elements
				int[] bgPrintRange = null;
				bgPrintRange = null;
				
				modMainClassMod mainClass = new modMainClassMod();
				
				modBOUtilities boUtil = new modBOUtilities();
				// initialize return Err String
				returnedErrString = "";
				// detect file extension using GetFileType
				fileExt = boUtil.GetFileType(docNameIn);

				m_swApp.SetUserPreferenceToggle(610, printGrid); // display grid printout
                m_swApp.SetUserPreferenceToggle(611, printZoneLines); // display zone lines printout

				//open doc silently and read-only
				printWarnings = 0;
				// Only the six type strings below open a document; any other extension leaves
				// printDoc null, which the null check further down reports as could not be opened.
				if (fileExt == "SW_PART_TYPE"|| fileExt == "SW_PART_TYPE_OLD")
				{
					printDoc = m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocPART, (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly), "", ref printErrors, ref printWarnings);
				}
				else if (fileExt == "SW_ASSEMBLY_TYPE" || fileExt == "SW_ASSEMBLY_TYPE_OLD")
				{
					printDoc = m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocASSEMBLY, (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly), "", ref printErrors, ref printWarnings);
				}
				else if (fileExt == "SW_DRAWING_TYPE" || fileExt == "SW_DRAWING_TYPE_OLD")
				{
					printDoc = m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocDRAWING, (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly), "", ref printErrors, ref printWarnings);
				}
				keepRun = true;
				
				// A view-only load can still return a document, so this flag is checked separately
				// and stops the run even when printDoc is not null.
				if ((printWarnings & (int) swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) != 0)
				{
					returnedErrString = "File '" + docNameIn + "' has view-only restriction.";
					keepRun = false;
				}

				if (!keepRun || printDoc == null)
				{
					if (returnedErrString == "")
					{
						returnedErrString = "File '" + docNameIn + "' could not be opened.";
					}
					// Closing by name and dropping the application reference happen before the
					// early return, so this path skips the shared cleanup after the catch.
					m_swApp.CloseDoc(docNameIn);
					m_swApp = null;
					return false;
				}
								
				//diable all solidworks toolbars
				printDoc.SetFeatureManagerWidth(30);
				// Visibility of toolbars 0 to 28 is saved and all of them are hidden, then
				// restored after printing, or by the catch if an exception occurs in between.
				ToolbarCurrentSettings = new bool[29];
				// Toolbars are hidden on the opened document, but ActivateDoc below replaces
				// printDoc, and the restore loops use that activated document.
				for (i = 0; i <= 28; i++)
				{
					ToolbarCurrentSettings[i] = printDoc.GetToolbarVisibility(i);
					printDoc.SetToolbarVisibility(i, false);
				}
				
				// ActivateDoc returns the document by name; a null result leaves
				// functionReturnValue false with no message, which the cleanup after the catch
				// fills in.
				printDoc = m_swApp.ActivateDoc(docNameIn);
                
				if (printDoc != null)
				{
					functionReturnValue = true;
					printerName = printPrinter;
                    for (int ind = 0; ind <= ThirdPartyPrinter.Length - 1; ind++)
                    {
                        // A null printPrinter throws here, and the catch turns that into a false
                        // result with the exception message.
                        if (printerName.Contains(ThirdPartyPrinter[ind]))
                        {
                            printerName = @"Microsoft Print to PDF";
                            break;
                        }
                    }
					
					printDocExt = printDoc.Extension;
					printDocExt.UsePageSetup = (int) swPageSetupInUse_e.swPageSetupInUse_DrawingSheet;
					printPageSetup = (PageSetup) printDoc.PageSetup;

                    //set up page setup parameters
                    if (printUseDefault != "TRUE")
					{
						// A false scale method means fit to page; true applies
						// pageSetupScaleFactor as an explicit scale.
						if (!pageSetupScaleMethod)
						{
							printPageSetup.ScaleToFit = true;
						}
						else
						{
							printPageSetup.Scale2 = pageSetupScaleFactor;
						}
						
						printPageSetup.HighQuality = pageSetupHighQuality;
						printPageSetup.ScaleDraftEdges = pageSetupScaleDraftEdges;
                        // The stored colour value is one less than what PageSetup is given, so 0
                        // is sent as 1.
                        printPageSetup.DrawingColor = pageSetupDrawingColor + 1;
						printPageSetup.PrinterPaperSize = pageSetupPaperSize;
					    printPageSetup.PrinterPaperWidth = pageSetupPaperWidth;
						printPageSetup.PrinterPaperLength = pageSetupPaperLength;
						printPageSetup.PrinterPaperSource = pageSetupPaperSource;
                        printPageSetup.Orientation = pageSetupPaperOrientation;

                        //set up print specifications
						printSpec = (PrintSpecification) printDocExt.GetPrintSpecification();
						
						printSpec.PrinterQueue = "";
						printSpec.PrintToFile = false;
						printSpec.NumberOfCopies = printCopies;
						// Convert.ToBoolean maps 0 to false and any other integer to true.
						printSpec.Collate = System.Convert.ToBoolean(printCollate);
						printSpec.PrintBackground = System.Convert.ToBoolean(printBackGround);
						printSpec.ConvertToHighQuality = printConvertToPrecise;
						printSpec.PrintCrossHatchOnOutOfDateViews = printCrossHatch;
						printSpec.PrintWhiteItemsBlack = printWhiteItemsBlack;
                        
                        
						// Any value other than "1" prints the fixed range 1 to 250 with scale
						// method 0, ignoring printPageRange.
						if (printRange != "1")
						{
							printSpec.AddPrintRange(1, 250);
							printSpec.ScaleMethod = 0;
						}
						else
						{
							// printPageRange is a comma list of single pages or from-to pairs. For
							// "1-3,5,7-6,9" the loop accepts 1-3 and 5-5, drops 7-6 because its
							// end is below its start, and leaves "9" for the last-range step,
							// giving bgPrintRange {1,3,5,5,9,9}.
							printRangeString = printPageRange;
							
							
							i = 0;
							// Adding one to IndexOf turns the comma position into a 1-based index,
							// so 0 means no comma is left; a non-numeric piece makes ToInt16
							// throw, and the catch reports it.
							fromPage = System.Convert.ToInt16(printRangeString.IndexOf(",") + 1);
							// i counts accepted ranges only, so the loop stops after 30 of them,
							// whatever the number of rejected ones.
							while (fromPage > 0 && i < 30)
							{
								// Maximum 30 different ranges
								subPrintRangeString = printRangeString.Substring(0, fromPage - 1);
								printRangeString = printRangeString.Substring(fromPage);
								toPage = System.Convert.ToInt16(subPrintRangeString.IndexOf("-") + 1);
								if (toPage > 0)
								{
									subPrintFunc = System.Convert.ToInt16(subPrintRangeString.Substring(0, toPage - 1));
									printFunc = System.Convert.ToInt16(subPrintRangeString.Substring(toPage));
								}
								else
								{
									subPrintFunc = System.Convert.ToInt16(subPrintRangeString);
									printFunc = System.Convert.ToInt16(subPrintRangeString);
								}
								if (printFunc >= subPrintFunc) // check if range is valid
								{
									//update the ranges array
									Array.Resize(ref bgPrintRange, 2 * i + 2);
									bgPrintRange[2 * i] = subPrintFunc;
									bgPrintRange[2 * i + 1] = printFunc;
									i = System.Convert.ToInt16(i + 1);
								}
								fromPage = System.Convert.ToInt16(printRangeString.IndexOf(",") + 1);
							}

							// last page range
							if (System.String.IsNullOrEmpty(printRangeString) == false)
							{
							// this section parses page range syntax
							toPage = System.Convert.ToInt16(printRangeString.IndexOf("-") + 1);
							// The text after the last comma, or the whole string when there was no
							// comma, is parsed the same way as each loop item.
							if (toPage > 0)
							{
								subPrintFunc = System.Convert.ToInt16(printRangeString.Substring(0, toPage - 1));
								printFunc = System.Convert.ToInt16(printRangeString.Substring(toPage));
							}
							else
							{
								subPrintFunc = System.Convert.ToInt16(printRangeString);
								printFunc = System.Convert.ToInt16(printRangeString);
							}
							if (printFunc >= subPrintFunc) // check if range is valid
							{
								//update the ranges array
								Array.Resize(ref bgPrintRange, 2 * i + 2);
								bgPrintRange[2 * i] = subPrintFunc;
								bgPrintRange[2 * i + 1] = printFunc;
								i = System.Convert.ToInt16(i + 1);
							}
							}
							
							// With no accepted range, the last parsed pair is passed unchanged;
							// for an empty printPageRange both values are still 0.
							if (bgPrintRange != null)
							{
								for (int r = 0; r < bgPrintRange.Length; r += 2)
								{
									printSpec.AddPrintRange(bgPrintRange[r], bgPrintRange[r + 1]);
								}
							}
							else
							{
								printSpec.AddPrintRange(subPrintFunc, printFunc);
							}
							printSpec.ScaleMethod = 3;
						}

                        

                        // XPS is tested before PDF. For docNameIn C:\a\b.slddrw and a PDF printer,
                        // local output is C:\a\b.slddrw.pdf, otherwise printingDir\b.slddrw.pdf;
                        // any other printer leaves printFileName null.
                        int last_q = printerName.IndexOf(@"PDF");
                        int last_s = printerName.IndexOf(@"XPS Document");

						string printFileName = null;
						if (last_s > -1)
						{
                            printFileName = docNameIn;
                            if (printToLocalFolder)
                                printFileName += ".xps";
                            else
                                printFileName = printingDir + "\\" + System.IO.Path.GetFileName(printFileName) + ".xps";
                        }
                        else if (last_q > -1)
						{
                            printFileName = docNameIn;
                            if (printToLocalFolder)
                                printFileName += ".pdf";
                            else
                                printFileName = printingDir + "\\" + System.IO.Path.GetFileName(printFileName) + ".pdf";
                        }

						printDocExt.PrintOut4(printerName, printFileName, printSpec);
                        
                        printSpec.RestoreDefaults(); // this may be unnecessary
						printSpec.ResetPrintRange();
					}
					else
					{
						// Default printing uses pages 1 to 250 with the chosen copies and collate
						// flag and no printer name, so none of the page setup or print
						// specification values above apply.
						printDocExt.PrintOut(1, 250, printCopies, printCollate != 0, "", "");
					}
					
					//enable all solidworks toolbars
					for (i = 0; i <= 28; i++)
					{
						printDoc.SetToolbarVisibility(i, ToolbarCurrentSettings[i]);
					}
					
					printSpec = null;
					printDoc = null;
					// Closes every open document, not only the printed one, and then drops the
					// application reference.
					m_swApp.CloseAllDocuments(true);
					m_swApp = null;
				}
			}
			catch (Exception ex)
			{
				// Only a saved visibility is put back; before it is saved nothing was hidden.
				if (printDoc != null && ToolbarCurrentSettings != null)
				{
					for (int t = 0; t <= 28; t++)
					{
						printDoc.SetToolbarVisibility(t, ToolbarCurrentSettings[t]);
					}
				}
				functionReturnValue = false;
				returnedErrString = ex.Message + " in function RunSolidworksPrint.";
			}
			
			// Reached after success, a failed activation or an exception; only failures close the
			// document by name here, since the success path already closed everything and set
			// m_swApp to null.
			if (!functionReturnValue)
			{
				// clean up
				if (m_swApp != null)
				{
					printSpec = null;
					m_swApp.CloseDoc(docNameIn);
					m_swApp = null;
				}
				if (returnedErrString == "")
				{
					// Only when no message was set, as after a null ActivateDoc, does the text
					// come from the Visual Basic Err object.
					returnedErrString = Information.Err().Description + " in function RunSolidworksPrint.";
				}
			}
			
			// to avoid "Modes has changed" bug
			printSpec = null;
			m_swApp = null;
			printDoc = null;
			return functionReturnValue;
		}
		
		public bool DebugOut(ref string message)
		{
			// As constructed, the debug logger is disabled, so this writes nothing and returns
			// true.
			return m_debugLogger.Log(message);
		}

		public bool WarningOut(ref string warningString)
		{
			// Prefixes each line; returns false when the file cannot be opened or written.
			return m_warningLogger.Log("PDMWorks Print Warning: " + warningString);
		}
		
		private void Class_Initialize_Renamed()
		{
			m_debugLogger = new clsLogger();
			m_warningLogger = new clsLogger();
			
			m_debugLogger.IsEnabled = false;
			m_warningLogger.IsEnabled = true;
			
			// init solidworks objects
			m_swApp = null;

		}
		public clsPrintFiles()
		{
			Class_Initialize_Renamed();
		}
		
		
		private void Class_Terminate_Renamed()
		{
			// close down
			m_debugLogger = null;
			m_warningLogger = null;
			
			// clean up solidworks objects
			m_swApp = null;
		}
		
		/// <summary>
		/// The finalizer only drops references; it does not close SolidWorks documents.
		/// </summary>
		~clsPrintFiles()
		{
			Class_Terminate_Renamed();
		}

		/// <summary>
		/// Casts the interface to the SldWorks class; an object of another type throws
		/// InvalidCastException.
		/// </summary>
		public void SetSolidWorks(ref ISldWorks objSolidWorks)
		{
			m_swApp = null;
			m_swApp = (SldWorks) objSolidWorks;
		}

	}
}
