/*
 * Tests the export task across formats and failure paths. Export sets the error log, the file
 * type, export-to-output-folder and the output folder, then calls the optional setup callback
 * before the run, so a test can override any setting or add options. A successful export writes
 * the file and also logs its path as a warning line. Failed exports must leave no path in the log
 * and must report either a fixed message or an exception message.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Xunit;

namespace swBackOfficeTask.Tests
{
    public class ExportFilesTaskTests
    {
        /// <summary>
        /// ext is a copy because SetExportFileType takes a ref, and the caller's type argument must
        /// stay as passed.
        /// </summary>
        static bool Export(Workspace ws, string doc, string type, out string error, Action<clsExportFilesTask> setup = null)
        {
            var task = new clsExportFilesTask();
            ISldWorks app = ws.Session;
            task.SetSolidWorks(ref app);
            string errors = ws.File("errors.log"), folder = ws.File("out"), ext = type;
            bool original = false;
            task.SetErrorFilePath(ref errors);
            task.SetExportFileType(ref ext);
            task.SetExportToOriginalFolderFlag(ref original);
            task.SetOutputFolderPath(ref folder);
            setup?.Invoke(task);
            error = null;
            return task.RunSolidWorksExport(doc, ref error);
        }

        [Fact]
        public void Part_and_drawing_exports_write_their_files_and_log_the_paths()
        {
            using (var ws = new Workspace())
            {
                // Most tests create the output folder themselves, because Export never creates it.
                System.IO.Directory.CreateDirectory(ws.File("out"));
                string part = ws.Doc("bracket.SLDPRT", "configuration=Default", "feature=Boss-Extrude1|Extrusion|0", "body=12|0");
                string drawing = ws.Doc("plate.SLDDRW", "sheet=Sheet1", "view=Sheet1|Drawing View1|0.1|0.1|2|bracket.SLDPRT");
                foreach (string type in new[] { "step", "pdf", "stl" })
                {
                    Assert.True(Export(ws, part, type, out string error), error);
                    // Each written file records its format in upper case, for example format=STEP
                    // for step.
                    Assert.Contains("format=" + type.ToUpperInvariant(), ws.Read("out/bracket." + type));
                    // The logged path joins the output folder and the file name with a backslash.
                    Assert.Contains("Export Warning: <ExportFilePath>" + ws.File("out") + "\\bracket." + type + "</ExportFilePath>", ws.Read("errors.log"));
                }
                Assert.True(Export(ws, drawing, "dxf", out string dxfError), dxfError);
                Assert.Contains("sheet=Sheet1", ws.Read("out/plate.dxf"));
            }
        }

        [Fact]
        public void View_only_and_missing_documents_are_not_exported()
        {
            using (var ws = new Workspace())
            {
                string locked = ws.Doc("locked.SLDPRT", "viewonly=1");
                Assert.False(Export(ws, locked, "step", out string error));
                Assert.Equal("File '" + locked + "' has view-only restriction.", error);
                Assert.False(Export(ws, ws.File("missing.SLDPRT"), "step", out error));
                // The output folder was never created in this test, so the check passes both when
                // it is absent and when it is empty.
                Assert.False(System.IO.Directory.Exists(ws.File("out")) && System.IO.Directory.GetFiles(ws.File("out")).Length > 0);
            }
        }

        [Fact]
        public void Exports_that_write_no_file_fail_and_log_no_path()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("bracket.SLDPRT", "body=12|0");
                // The output folder does not exist yet, so nothing can be written. The export
                // fails with the fixed message and logs no path.
                Assert.False(Export(ws, part, "step", out string error));
                Assert.Equal("Document could not be exported/saved.", error);
                Assert.DoesNotContain("ExportFilePath", ws.Read("errors.log"));
                System.IO.Directory.CreateDirectory(ws.File("out"));
                // Even with the folder in place, a part cannot be exported as DXF, and the same
                // fixed message is returned.
                Assert.False(Export(ws, part, "dxf", out error));
                Assert.Equal("Document could not be exported/saved.", error);
            }
        }

        [Fact]
        public void Export_that_throws_fails_with_its_cause_and_sets_the_window_back()
        {
            using (var ws = new Workspace())
            {
                System.IO.Directory.CreateDirectory(ws.File("out"));
                string part = ws.Doc("bracket.SLDPRT", "body=12|0");
                // High-quality PDF with a geometry DPI of 9 makes the export throw. The message
                // then ends with the method name.
                Assert.False(Export(ws, part, "pdf", out string error, t => { bool on = true; int dpi = 9; t.SetPdfHighQuality(ref on); t.SetpdfGeometryDPI(ref dpi); }));
                Assert.EndsWith(" in function RunSolidworksExport.", error);
                // Even after the exception, the frame window must be back in its normal state.
                Assert.Equal((int)swWindowState_e.swWindowNormal, ws.App.FrameState);
            }
        }

        [Fact]
        public void Dxf_scale_factor_of_one_replaces_an_earlier_factor()
        {
            using (var ws = new Workspace())
            {
                System.IO.Directory.CreateDirectory(ws.File("out"));
                string drawing = ws.Doc("plate.SLDDRW", "sheet=Sheet1");
                // The drawing is exported twice to the same file, first with factor 2 and then
                // with factor 1. The second run must overwrite the stored factor and not keep the
                // first one.
                foreach (double factor in new[] { 2.0, 1.0 })
                {
                    Assert.True(Export(ws, drawing, "dxf", out string error, t => { double f = factor; t.SetDxfOutputScaleFactor(ref f); }), error);
                }
                // Splitting on '\n' makes the match cover a whole line, so a line such as
                // double.79=1.5 would not count as a match.
                Assert.Contains("double.79=1", ws.Read("out/plate.dxf").Split('\n'));
            }
        }
    }
}
