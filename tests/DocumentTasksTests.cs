/*
 * Tests the document tasks: drawing creation, eDrawings export, high-quality views, printing,
 * importing, custom property updates and dissection. Each test configures a task through its
 * setters, runs it, then checks the written files, the journal and the application's active
 * document. The helpers CreateDrawing, Print, Import and UpdateProperties make the setter calls a
 * run needs and return the run result, so a test changes only its input documents or one argument.
 * Every test opens its own Workspace in a using block and disposes it at the end.
 */
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    public class DocumentTasksTests
    {
        /// <summary>
        /// Each setter takes its argument by ref, so every value is held in a local first. The
        /// output folder is created before the run and save-to-original is off, so a successful run
        /// is expected to write out/bracket.SLDDRW. error starts as "" and holds whatever message
        /// the run reports.
        /// </summary>
        static bool CreateDrawing(Workspace ws, string template, out string error)
        {
            var task = new clsCreateDrawingsTask();
            ISldWorks app = ws.Session;
            string name = "bracket.SLDPRT", output = ws.File("out"), errors = ws.File("errors.log");
            bool original = false;
            Directory.CreateDirectory(output);
            task.SetSolidWorks(ref app);
            task.SetErrorFilePath(ref errors);
            task.SetDrawTemplateFileName(ref template);
            task.SetTaskFileName(ref name);
            task.SetSaveToOriginalFolderFlag(ref original);
            task.SetOutputFolderPath(ref output);
            error = "";
            return task.RunSolidWorksCreateDrawings(ws.Doc("bracket.SLDPRT", "body=12|0"), ref error);
        }

        [Fact]
        public void New_drawing_fills_the_templates_predefined_views_and_is_saved_under_the_task_name()
        {
            using (var ws = new Workspace())
            {
                // Each of the two sheets gets one predefined view. The Sheet2 entry gives no
                // position, yet the assertions below expect 0.1|0.1 for it, the same as the Sheet1
                // view.
                string template = ws.Doc("b.DRWDOT", "sheet=Sheet1", "sheet=Sheet2", "predefined=Sheet1|Front|0.1|0.1", "predefined=Sheet2|Top");
                Assert.True(CreateDrawing(ws, template, out string error), error);
                string[] saved = File.ReadAllLines(ws.File("out/bracket.SLDDRW"));
                // Each saved view record ends with the full path of the part it shows.
                Assert.Contains("view=Sheet1|Front|0.1|0.1|0|" + ws.File("bracket.SLDPRT"), saved);
                Assert.Contains("view=Sheet2|Top|0.1|0.1|0|" + ws.File("bracket.SLDPRT"), saved);
                // After a successful run, toolbar 3 of the active document must be visible.
                Assert.True(ws.App.ActiveDoc.GetToolbarVisibility(3));
            }
        }

        [Fact]
        public void Template_without_predefined_views_makes_no_drawing()
        {
            using (var ws = new Workspace())
            {
                // The template has a sheet but no predefined entry, so the run must return false
                // and write no drawing.
                Assert.False(CreateDrawing(ws, ws.Doc("b.DRWDOT", "sheet=Sheet1"), out string error));
                Assert.False(File.Exists(ws.File("out/bracket.SLDDRW")));
            }
        }

        [Fact]
        public void Drawing_that_cannot_be_made_or_saved_fails_with_its_cause()
        {
            using (var ws = new Workspace())
            {
                // A missing template makes the run fail with a message that ends in the method
                // name, rather than with a fixed text.
                Assert.False(CreateDrawing(ws, ws.File("missing.DRWDOT"), out string error));
                Assert.EndsWith(" in RunSolidWorksCreateDrawings.", error);
                // An existing read-only drawing sits at the output path, so the second run can
                // build the drawing but not save it, and returns the fixed save message.
                File.SetAttributes(ws.Doc("out/bracket.SLDDRW", "sheet=Old"), FileAttributes.ReadOnly);
                Assert.False(CreateDrawing(ws, ws.Doc("b.DRWDOT", "sheet=Sheet1", "predefined=Sheet1|Front"), out error));
                Assert.Equal("Document could not be saved.", error);
            }
        }

        [Fact]
        public void Edrawings_file_is_written_in_the_chosen_folder_with_the_options_set()
        {
            using (var ws = new Workspace())
            {
                // The eDrawings task takes both a full task path and a task name. Its output
                // setter is spelled SetOutPutFolderPath, unlike the drawing task's
                // SetOutputFolderPath.
                var task = new clsCreateEdrawingsTask();
                ISldWorks app = ws.Session;
                string doc = ws.Doc("a.SLDASM"), name = "a.SLDASM", output = ws.File("out"), errors = ws.File("errors.log");
                bool original = false, on = true;
                Directory.CreateDirectory(output);
                task.SetSolidWorks(ref app);
                task.SetErrorFilePath(ref errors);
                task.SetTaskFilePathName(ref doc);
                task.SetTaskFileName(ref name);
                task.SetSaveToOriginalFolderFlag(ref original);
                task.SetOutPutFolderPath(ref output);
                task.SetEDrawingsOkayToMeasure(ref on);
                task.SetEDrawingsSaveAnimationToAllConfigs(ref on);
                string error = "";
                // The output file name comes from the assembly name with the eDrawings assembly
                // extension: a.SLDASM gives a.EASM.
                Assert.True(task.RunSolidWorksCreateEdrawings(doc, ref error));
                string[] saved = File.ReadAllLines(ws.File("out/a.EASM"));
                // Both options are set on, and the saved file is expected to hold toggle 212 as
                // True and toggle 366 as False.
                Assert.Contains("toggle.212=True", saved);
                Assert.Contains("toggle.366=False", saved);
                // No document may stay open after the export.
                Assert.Null(ws.App.ActiveDoc);
                string missing = ws.File("gone");
                // The same task object is reused with only its output folder changed, to one that
                // was never created. The save fails and returns the fixed message.
                task.SetOutPutFolderPath(ref missing);
                Assert.False(task.RunSolidWorksCreateEdrawings(doc, ref error));
                Assert.Equal("Document could not be saved.", error);
            }
        }

        [Fact]
        public void Every_view_of_every_sheet_is_set_to_high_quality_and_saved()
        {
            using (var ws = new Workspace())
            {
                // Two sheets with one view each. The run must mark every view on every sheet, not
                // only the views on the active sheet.
                string doc = ws.Doc("p.SLDDRW", "sheet=Sheet1", "sheet=Sheet2", "view=Sheet1|V1|0.1|0.1|2|a.SLDPRT", "view=Sheet2|V2|0.1|0.1|3|a.SLDPRT");
                var task = new clsCreateHighQualityViewsTask();
                ISldWorks app = ws.Session;
                task.SetSolidWorks(ref app);
                task.SetTaskFilePathName(ref doc);
                string error = "";
                Assert.True(task.RunSolidWorksCreateHighQualityViews(doc, ref error));
                // The task saves back to the document's own path, so the source file is read again
                // to see the change.
                string[] saved = File.ReadAllLines(doc);
                Assert.Contains("view=Sheet1|V1|0.1|0.1|2|a.SLDPRT|high", saved);
                Assert.Contains("view=Sheet2|V2|0.1|0.1|3|a.SLDPRT|high", saved);
            }
        }

        /// <summary>
        /// Copies and orientation are fixed at 2. The use-default flag is passed as the string
        /// "FALSE", and local printing is off, so files go to the prints folder. Only the printer,
        /// the range mode and the page text vary between calls.
        /// </summary>
        static bool Print(Workspace ws, string doc, string printer, int range, string pages, out string error)
        {
            var task = new clsPrintFiles();
            ISldWorks app = ws.Session;
            string folder = ws.File("prints"), useDefault = "FALSE";
            bool local = false;
            int copies = 2, orientation = 2;
            Directory.CreateDirectory(folder);
            task.SetSolidWorks(ref app);
            task.SetPrintingDirectory(ref folder);
            task.SetPrintToLocalFolder(ref local);
            task.SetPrintPrinter(ref printer);
            task.SetPrintUseDefault(ref useDefault);
            task.SetPrintRange(ref range);
            task.SetPrintPageRange(ref pages);
            task.SetPrintCopies(ref copies);
            task.SetPageSetupPaperOrientation(ref orientation);
            error = "";
            return task.RunSolidWorksPrint(doc, ref error);
        }

        [Fact]
        public void Pdf_printer_writes_a_file_and_a_named_printer_prints_the_custom_pages()
        {
            using (var ws = new Workspace())
            {
                string doc = ws.Doc("p.SLDDRW", "sheet=Sheet1");
                // A PDF printer name with range mode 0 writes a file named after the document plus
                // .pdf. The file records the system PDF printer, pages 1-250 and scale method 0.
                Assert.True(Print(ws, doc, "PDFCreator", 0, "", out string error), error);
                Assert.Contains("print=printer=Microsoft Print to PDF|copies=2|collate=False|ranges=1-250|scalemethod=0|papersize=0|orientation=2", ws.Read("prints/p.SLDDRW.pdf"));
                // Range mode 1 applies the custom pages. Tracing "1-3,5,7-6": 1-3 stays, the
                // single page 5 becomes 5-5, and the reversed 7-6 is dropped, giving
                // ranges=1-3,5-5 with scale method 3.
                Assert.True(Print(ws, doc, "Office Laser", 1, "1-3,5,7-6", out error), error);
                Assert.Contains("' Print p.SLDDRW printer=Office Laser|copies=2|collate=False|ranges=1-3,5-5|scalemethod=3", ws.Journal);
                // The named printer writes no file, so only the earlier PDF is left in the folder.
                Assert.Single(Directory.GetFiles(ws.File("prints")));
            }
        }

        [Fact]
        public void Print_that_fails_gives_its_cause_closes_the_document_and_shows_the_toolbars()
        {
            using (var ws = new Workspace())
            {
                int errors = 0, warnings = 0;
                // Another part is opened first, so the test can check that the task hands the
                // active document back to it after each failed print.
                ModelDoc2 other = ws.App.OpenDoc6(ws.Doc("a.SLDPRT"), 1, 1, "", ref errors, ref warnings);
                string locked = ws.Doc("v.SLDDRW", "sheet=Sheet1", "viewonly=1");
                Assert.False(Print(ws, locked, "Office Laser", 0, "", out string error));
                // A view-only document is refused with a message that quotes its full path.
                Assert.Equal("File '" + locked + "' has view-only restriction.", error);
                Assert.Same(other, ws.App.ActiveDoc);
                // The page text "1-x" cannot be parsed and ends the run in the exception path.
                // That message spells the method RunSolidworksPrint, with a lowercase w.
                Assert.False(Print(ws, ws.Doc("p.SLDDRW", "sheet=Sheet1"), "Office Laser", 1, "1-x", out error));
                Assert.EndsWith(" in function RunSolidworksPrint.", error);
                Assert.Same(other, ws.App.ActiveDoc);
                Assert.True(other.GetToolbarVisibility(3));
            }
        }

        /// <summary>
        /// Unlike the other tasks, the import setters for output and DXF arguments take plain
        /// values. The warnings log, rather than the error log, collects the body-check results.
        /// </summary>
        static bool Import(Workspace ws, string file, string content)
        {
            var task = new clsImportFilesTask();
            ISldWorks app = ws.Session;
            string warnings = ws.File("warnings.log");
            Directory.CreateDirectory(ws.File("out"));
            task.SetSolidWorks(ref app);
            task.SetWarningFilePath(ref warnings);
            task.SetOutputToOriginalFolder(false);
            task.SetOutputFolderPath(ws.File("out"));
            task.SetDxfCmdLineArguments("");
            string error = "";
            return task.RunSolidWorks(ws.Doc(file, content), ref error);
        }

        [Fact]
        public void Imports_are_copied_loaded_body_checked_and_saved_as_their_document_type()
        {
            using (var ws = new Workspace())
            {
                // Two bodies whose second fields are 2 and 1. The single warning written for this
                // import carries the count 3.
                Assert.True(Import(ws, "shaft.igs", "body=10|2\nbody=4|1"));
                Assert.True(Import(ws, "plan.dxf", "sheet=Sheet1"));
                Assert.True(Import(ws, "box.step", "type=assembly"));
                // Each import leaves the source copy next to its output. The output extension
                // follows the loaded document type in lower case: igs gives sldprt, dxf gives
                // slddrw, and a step file typed as an assembly gives sldasm.
                Assert.Equal(new[] { "box.sldasm", "box.step", "plan.dxf", "plan.slddrw", "shaft.igs", "shaft.sldprt" },
                    Directory.GetFiles(ws.File("out")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
                Assert.Equal("Warning: <CheckBodyFailure>3</CheckBodyFailure>", ws.Read("warnings.log").Trim());
                // Every imported document is closed once it has been saved.
                Assert.Null(ws.App.ActiveDoc);
            }
        }

        [Fact]
        public void Rerun_imports_over_the_earlier_copy_and_fails_when_the_output_cannot_be_saved()
        {
            using (var ws = new Workspace())
            {
                Assert.True(Import(ws, "plan.dxf", "sheet=Sheet1"));
                // A second import of the same name replaces both the earlier copy and the earlier
                // output, so the Sheet2 content must win.
                Assert.True(Import(ws, "plan.dxf", "sheet=Sheet2"));
                Assert.Contains("sheet=Sheet2", ws.Read("out/plan.slddrw"));
                File.SetAttributes(ws.File("out/plan.slddrw"), FileAttributes.ReadOnly);
                // A read-only output blocks the save, so this import returns false.
                Assert.False(Import(ws, "plan.dxf", "sheet=Sheet3"));
            }
        }

        [Fact]
        public void Iges_part_without_a_solid_body_is_reported()
        {
            using (var ws = new Workspace())
            {
                // An upper-case IGES part with no body is still saved and reported as a success,
                // but it logs a NoSolidBodyFailure warning with empty content.
                Assert.True(Import(ws, "skin.IGES", "type=part"));
                Assert.Equal("Warning: <NoSolidBodyFailure></NoSolidBodyFailure>", ws.Read("warnings.log").Trim());
                Assert.True(File.Exists(ws.File("out/skin.sldprt")));
            }
        }

        /// <summary>
        /// count is the real number of tokens, while the token array is always padded with empty
        /// strings to exactly 50 entries. Passing more than 50 tokens would make Enumerable.Repeat
        /// throw on its negative count.
        /// </summary>
        static bool UpdateProperties(Workspace ws, string doc, params string[] tokens)
        {
            var task = new clsUpdateCustomPropTask();
            ISldWorks app = ws.Session;
            string errors = ws.File("errors.log");
            int count = tokens.Length;
            task.SetSolidWorks(ref app);
            task.SetErrorFilePath(ref errors);
            task.SetTaskFilePathName(ref doc);
            task.SetNumOfcustomProp(ref count);
            task.SetCustom_Prop_Tokens = tokens.Concat(Enumerable.Repeat("", 50 - tokens.Length)).ToArray();
            string error = "";
            return task.RunSolidWorksUpdateCustomProp(doc, ref error);
        }

        [Fact]
        public void Custom_properties_are_added_or_changed_and_saved()
        {
            using (var ws = new Workspace())
            {
                string doc = ws.Doc("a.SLDPRT", "configuration=Default", "configuration=Long", "property=|Material|30|Steel", "property=Long|Cost|5|1");
                // The fourth token field picks the configuration. Empty targets the file-level
                // property, "*.*" updates Default and Long, and "long" is stored exactly as
                // spelled, in lower case.
                Assert.True(UpdateProperties(ws, doc, "Material|30|Iron||30", "Cost|5|9.5|*.*|5", "Rev|30|B|long|30"));
                string[] saved = File.ReadAllLines(doc);
                Assert.Contains("property=|Material|30|Iron", saved);
                Assert.Contains("property=Default|Cost|5|9.5", saved);
                Assert.Contains("property=Long|Cost|5|9.5", saved);
                Assert.Contains("property=long|Rev|30|B", saved);
            }
        }

        [Fact]
        public void Token_for_an_unknown_configuration_is_logged_the_valid_ones_saved_and_a_read_only_document_fails()
        {
            using (var ws = new Workspace())
            {
                string doc = ws.Doc("a.SLDPRT", "configuration=Default");
                // The valid token is saved and the run still succeeds. The token naming an unknown
                // configuration only adds a line to the error log.
                Assert.True(UpdateProperties(ws, doc, "Rev|30|B|Default|30", "Owner|30|x|Nope|30"));
                Assert.Contains("Custom Props Warning: Error: , changeCustomProps, <InvalidConfiguration>Nope</InvalidConfiguration>", ws.Read("errors.log"));
                Assert.Contains("property=Default|Rev|30|B", File.ReadAllLines(doc));
                File.SetAttributes(doc, FileAttributes.ReadOnly);
                // A read-only document makes the run fail, and the earlier value stays in the
                // file.
                Assert.False(UpdateProperties(ws, doc, "Rev|30|C|Default|30"));
                Assert.DoesNotContain("property=Default|Rev|30|C", File.ReadAllLines(doc));
            }
        }

        [Fact]
        public void Dissection_runs_its_command_on_the_document()
        {
            using (var ws = new Workspace())
            {
                var task = new clsDissectionTask();
                ISldWorks app = ws.Session;
                task.SetSolidWorks(ref app);
                // This task accepts error starting as null. Its journal entry is command 5333
                // followed by the document path.
                string doc = ws.Doc("a.SLDASM"), error = null;
                Assert.True(task.RunSolidWorks(doc, ref error));
                Assert.Contains("' Command 5333|" + doc, ws.Journal);
            }
        }
    }
}
