/*
 * Exercises clsApplication's harness calls, plus the static DevLog and JournalErrors helpers. Most
 * tests open a document through OpenDoc6 with the type codes of swDocumentTypes_e (1 part, 2
 * assembly, 3 drawing). They then call one or more methods and check the return value, the journal
 * text in ws.Journal, or the files written to the workspace. Several tests also check that the
 * document ends on the sheet, configuration or edit mode it started in. The timer, registry and
 * journal-layout tests need no document.
 */
using System.IO;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    /// <summary>The harness calls work on the document the host has opened in the session.</summary>
    public class ApplicationTests
    {
        /// <summary>
        /// Options 1 is the silent flag in swOpenDocOptions_e. The later ActiveDoc reads rely on
        /// this open making the document active. The result and install paths both point at the
        /// workspace, so files the calls write land there. NotNull stops the test at once if the
        /// open fails.
        /// </summary>
        static clsApplication Open(Workspace ws, string doc, int type)
        {
            int errors = 0, warnings = 0;
            Assert.NotNull(ws.App.OpenDoc6(doc, type, 1, "", ref errors, ref warnings));
            return new clsApplication { ResultPath = ws.Dir, SWPath = ws.Dir };
        }

        [Fact]
        public void ComponentCount_journals_the_root_components_under_an_information_header()
        {
            using (var ws = new Workspace())
            {
                // pin.SLDPRT is written first so that both component lines name a real file. The
                // journal must then report ComponentCount 2 under the header.
                ws.Doc("pin.SLDPRT", "body=3|0");
                clsApplication app = Open(ws, ws.Doc("top.SLDASM", "component=pin.SLDPRT", "component=pin.SLDPRT"), 2);
                Assert.Equal(0, app.ComponentCount());
                // Carriage returns are stripped so the expected block can use \n whatever line
                // ends the journal writes.
                Assert.Contains("'                  Information (ST)\n'   ---------------------------------------------\n'   ComponentCount 2", ws.Journal.Replace("\r", ""));
            }
        }

        [Fact]
        public void Features_journals_features_and_the_annotations_of_every_drawing_view()
        {
            using (var ws = new Workspace())
            {
                // The sheet and View1 each carry a type 6 annotation and View2 a type 2. The
                // journal is expected to show Note Qty 2 and DatumTag Qty 1, so annotations on the
                // sheet and on every view are all counted.
                clsApplication app = Open(ws, ws.Doc("plate.SLDDRW", "sheet=Sheet1", "view=Sheet1|Drawing View1|0.1|0.1|2|a.SLDPRT",
                    "view=Sheet1|Drawing View2|0.2|0.1|2|a.SLDPRT", "feature=Sheet Format1|SheetFormat|0",
                    "annotation=Sheet1|6", "annotation=Drawing View1|6", "annotation=Drawing View2|2"), 3);
                // The stand-in installation (the test's folder) ships samples/appComm/swconst.bas.
                app.SWPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
                Assert.Equal(0, app.Features());
                string journal = ws.Journal;
                Assert.Contains("'      SheetFormat    Qty: 1", journal);
                Assert.Contains("'      Note     Qty: 2", journal);
                Assert.Contains("'      DatumTag     Qty: 1", journal);
                Assert.Contains("'   End Feature List", journal);
            }
        }

        [Fact]
        public void Features_leaves_out_annotation_types_the_constants_file_does_not_name()
        {
            using (var ws = new Workspace())
            {
                // Only the type 6 annotation is expected, as Note Qty 1. Type 19 is not named in
                // the constants file, so it must be left out rather than counted or reported.
                clsApplication app = Open(ws, ws.Doc("a.SLDPRT", "feature=Boss1|Extrusion|0", "annotation=|19", "annotation=|6"), 1);
                app.SWPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
                Assert.Equal(0, app.Features());
                Assert.Contains("'      Extrusion    Qty: 1", ws.Journal);
                Assert.Contains("'      Note     Qty: 1", ws.Journal);
            }
        }

        [Fact]
        public void View_checks_leave_drawings_with_and_without_views_as_they_were()
        {
            using (var ws = new Workspace())
            {
                // ViewCutPaste, InsertBOM and CreateSectionView must leave the drawing as found:
                // one sheet and two views.
                clsApplication app = Open(ws, ws.Doc("plate.SLDDRW", "sheet=Sheet1", "view=Sheet1|Drawing View1|0.1|0.1|2|a.SLDPRT",
                    "view=Sheet1|Drawing View2|0.2|0.1|2|a.SLDPRT"), 3);
                var drawing = (DrawingDoc)ws.App.ActiveDoc;
                Assert.Equal(0, app.ViewCutPaste());
                app.InsertBOM();
                Assert.Equal(0, app.CreateSectionView());
                Assert.Equal(new[] { "Sheet1" }, drawing.GetSheetNames());
                // GetFirstView yields the sheet's own view, so the first drawing view is the one
                // after it. Exactly one more must follow, and no third.
                var firstView = (View)((View)drawing.GetFirstView()).GetNextView();
                Assert.NotNull(firstView.GetNextView());
                Assert.Null(((View)firstView.GetNextView()).GetNextView());

                // A drawing with no views must not make the calls fail. They still return 0, and
                // TraceLog.log holds InsertBOM's exit line and no "Failed" entry.
                Open(ws, ws.Doc("bare.SLDDRW", "sheet=Sheet1"), 3);
                Assert.Equal(0, app.ViewCutPaste());
                Assert.Equal(0, app.CreateSectionView());
                Assert.Equal(new[] { "Sheet1" }, ((DrawingDoc)ws.App.ActiveDoc).GetSheetNames());
                string log = File.ReadAllText(ws.File("TraceLog.log"));
                Assert.Contains("InsertBOM - Exit", log);
                Assert.DoesNotContain("Failed", log);
            }
        }

        [Fact]
        public void Sheet_walk_and_sheet_bitmaps_end_on_the_sheet_and_in_the_mode_they_started_in()
        {
            using (var ws = new Workspace())
            {
                clsApplication app = Open(ws, ws.Doc("plate.SLDDRW", "sheet=Sheet1", "sheet=Sheet2"), 3);
                // dynamic is needed because EditTemplate and GetEditSheet are not members of the
                // DrawingDoc interface, so they are bound at run time. The drawing starts on
                // Sheet2 in template editing, and ActivateSheets must hand it back in that mode.
                dynamic drawing = ws.App.ActiveDoc;
                drawing.ActivateSheet("Sheet2");
                drawing.EditTemplate();
                Assert.Equal(0, app.ActivateSheets());
                Assert.False(drawing.GetEditSheet());
                string prefix = ws.File("sheet");
                // Bitmap names are the prefix plus the sheet number, e.g. sheet1.BMP. Each must be
                // 400 by 400 pixels, and the walk must end back on Sheet2.
                app.GetBMPInSheets(ref prefix);
                Assert.Equal("Sheet2", drawing.GetCurrentSheet().GetName());
                foreach (string bmp in new[] { "sheet1.BMP", "sheet2.BMP" })
                {
                    using (var image = new System.Drawing.Bitmap(ws.File(bmp))) Assert.Equal(new System.Drawing.Size(400, 400), image.Size);
                }
            }
        }

        [Fact]
        public void Configuration_walks_end_in_the_active_configuration_when_it_is_not_the_first()
        {
            using (var ws = new Workspace())
            {
                // Cut1's line names configuration C. The part is switched to B so that the active
                // configuration is not the first one walked.
                clsApplication app = Open(ws, ws.Doc("a.SLDPRT", "configuration=A", "configuration=B", "configuration=C",
                    "feature=Cut1|Cut|2|0|C", "body=4|0"), 1);
                ModelDoc2 part = ws.App.ActiveDoc;
                part.ShowConfiguration2("B");
                Assert.Equal(0, app.ActivateConfigs());
                Assert.Equal("B", ((Configuration)part.GetActiveConfiguration()).Name);
                Assert.True(app.FailedFeatInCongs(ws.Dir));
                Assert.Equal("B", ((Configuration)part.GetActiveConfiguration()).Name);
                // The count file holds 3. The .dat file gives each configuration a block starting
                // with its name: A at row 0 with ** two rows later (nothing failed), C at row 32
                // with *Cut1;* at 34. Each block therefore spans 16 rows.
                Assert.Equal("3", ws.Read("SWBackOfficePartAssemblyConfigCount.dat").Trim());
                string[] blocks = File.ReadAllLines(ws.File("SWBackOfficePartAssembly.dat"));
                Assert.Equal(new[] { "A", "**", "C", "*Cut1;*" }, new[] { blocks[0], blocks[2], blocks[32], blocks[34] });
            }
        }

        [Fact]
        public void Timer_reports_the_milliseconds_between_start_and_stop()
        {
            var app = new clsApplication();
            app.StartTimer();
            System.Threading.Thread.Sleep(50);
            string change = app.StopTimer();
            Assert.StartsWith("Timer Change = ", change);
            // Substring(15) skips the 15 characters of "Timer Change = ". The 40 to 5000 range
            // allows for a 50 ms sleep that wakes early or a slow machine.
            Assert.InRange(int.Parse(change.Substring(15)), 40, 5000);
        }

        [Fact]
        public void Dev_log_flag_stored_as_a_number_string_turns_logging_on()
        {
            // The class reads the flag once; reading it first keeps the rest of the run as it was.
            bool logging = DevLog.isEnabledLogDev;
            // Stores the flag as the string "1" under the current user's key to check that
            // GetValueLogDev accepts a string. The finally block then restores or deletes the
            // earlier value so the registry is left as found. The last assert checks that the
            // cached isEnabledLogDev was not changed.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SolidWorks\SolidWorks 2026\General"))
            {
                object before = key.GetValue("sldDevLog");
                key.SetValue("sldDevLog", "1");
                try
                {
                    Assert.True(DevLog.GetValueLogDev());
                }
                finally
                {
                    if (before == null) key.DeleteValue("sldDevLog"); else key.SetValue("sldDevLog", before);
                }
            }
            Assert.Equal(logging, DevLog.isEnabledLogDev);
        }

        [Fact]
        public void Headers_are_centred_between_dash_rules_unless_longer_than_45_characters()
        {
            using (var ws = new Workspace())
            {
                int pid = 0;
                bool multi = false;
                string header = new string('H', 46);
                JournalErrors.WarningHeaderToJournal(ref pid, ref multi);
                // "Warning (ST)" is centred between two rules. The 46-character header is longer
                // than 45, so it follows the three-space prefix uncentred.
                JournalErrors.MessageHeaderToJournal(ref header, ref pid, ref multi);
                string rule = "'   ---------------------------------------------";
                Assert.Equal(string.Join("\n", "", rule, "'                    Warning (ST)", rule, "", rule, "'   " + header, rule, ""), ws.Journal.Replace("\r", ""));
            }
        }

        [Fact]
        public void Discrepancies_are_journaled_in_the_value_and_pixel_layouts_and_written_to_a_file()
        {
            using (var ws = new Workspace())
            {
                string type = "Mass", ret = "Mass differs", unit = "kg", msg = "'*** WARNING - ", text = "";
                object value = 1.5, baseline = 1.25;
                int pid = 0;
                bool multi = false;
                // value and baseline are boxed doubles printed as 1.5 and 1.25. This call uses the
                // New/BaseLine layout, with the unit after each number.
                JournalErrors.ErrorToJournal(ref type, ref value, ref baseline, ref ret, ref unit, ref pid, ref multi, ref msg);
                type = "Pixel Compare";
                text = "sheet 1";
                // With Pixel Compare and extra text, the layout becomes one line: ret, unit and
                // text separated by four spaces, with no New/BaseLine lines. ret is reused, which
                // is why "Mass differs" appears there.
                JournalErrors.ErrorToJournal(ref type, ref value, ref baseline, ref ret, ref unit, ref pid, ref multi, ref msg, ref text);
                Assert.Equal("\n'*** WARNING - Mass\n'*** Mass differs\n'*** New = 1.5 kg\n'*** BaseLine = 1.25 kg\n\n\n'*** WARNING - Pixel Compare\n'*** Mass differs    kg    sheet 1\n\n",
                    ws.Journal.Replace("\r", ""));

                string perfType = "Rebuild", perf = "12", baseLine = "10", units = "s", file = ws.File("perf.log");
                // SimpleWriteError writes the same layout as the first ErrorToJournal call, but to
                // the given file, and it uses its string values as they are.
                new clsApplication().SimpleWriteError(ref perfType, ref perf, ref baseLine, ref ret, ref units, ref file);
                Assert.Equal("\n'*** WARNING - Rebuild\n'*** Mass differs\n'*** New = 12 s\n'*** BaseLine = 10 s\n\n", ws.Read("perf.log").Replace("\r", ""));
            }
        }
    }
}
