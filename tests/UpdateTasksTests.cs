/*
 * Drives the back-office update, conversion and 3DEXPERIENCE transition tasks against a new CAD
 * session per test and checks what each one leaves behind: the .dat result files, BMP images, the
 * warnings log, the session journal and the saved document text. Fixture documents are plain
 * key=value lines written by Workspace.Doc, so a save shows up as changed lines, such as
 * version=32000 becoming version=33000. UpdateTask and ConversionTask configure a task through its
 * ref setters before any Run call is made. Private entry points are reached through RunPrivate by
 * reflection, and each test disposes its Workspace, which exits the session and deletes the
 * folder.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    public class UpdateTasksTests
    {
        static clsUpdateFileTask UpdateTask(Workspace ws, string fileName, bool rebuildAll = false)
        {
            var task = new clsUpdateFileTask();
            // The setters take ref parameters, so every value is first copied into a local of the
            // exact parameter type; a property or literal cannot be passed by ref.
            ISldWorks app = ws.Session;
            string updating = ws.File("upd"), data = ws.File("data"), warnings = ws.File("warnings.log");
            Directory.CreateDirectory(updating);
            Directory.CreateDirectory(data);
            task.SetSolidWorks(ref app);
            task.SetUpdatingDirectory(ref updating);
            task.SetDataDirectory(ref data);
            task.SetFileName(ref fileName);
            task.SetWarningFilePath(ref warnings);
            task.SetbRebuildAllFeatures(ref rebuildAll);
            return task;
        }

        /// <summary>
        /// Trims each line so that stray spaces around a written value do not break the exact
        /// comparisons in the tests.
        /// </summary>
        static string[] Lines(Workspace ws, string name)
        {
            return File.ReadAllLines(ws.File(name)).Select(l => l.Trim()).ToArray();
        }

        /// <summary>
        /// Calls a non-public instance method shaped (string doc, ref string error) and returns its
        /// bool result; if no such method exists, GetMethod returns null and the call throws.
        /// </summary>
        static bool RunPrivate(object task, string method, string doc, out string error)
        {
            object[] args = { doc, "" };
            bool result = (bool)task.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, args);
            // Reflection copies a by-ref argument back into the args array, so the error text is
            // only visible here, after Invoke returns.
            error = (string)args[1];
            return result;
        }

        /// <summary>
        /// All four entry points are expected to fail with the same document-manager error and
        /// leave the file exactly as it was.
        /// </summary>
        [Fact]
        public void Document_manager_gate_refuses_update_conversion_and_transition()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("a.SLDPRT", "version=32000");
                string error = null;
                Assert.False(UpdateTask(ws, "a.SLDPRT").UpdateDocument(part, ref error));
                Assert.Equal("Unable to create swdocumentmgr", error);
                Assert.False(UpdateTask(ws, "a.SLDPRT").Update3DEXPERIENCE_Compatibiliaty(part, ref error));
                Assert.Equal("Unable to create swdocumentmgr", error);
                Assert.False(new clsConversionTask().UpdateDocument(part, ref error));
                Assert.Equal("Unable to create swdocumentmgr", error);
                Assert.False(new cls3DExperienceTransitionTask().Run3DExperienceTransitionTask(part, ref error));
                Assert.Equal("Unable to create swdocumentmgr", error);
                // Proves that nothing was saved: the single original line is still the whole file
                // content.
                Assert.Equal("version=32000", File.ReadAllText(part).Trim());
            }
        }

        [Fact]
        public void Part_update_writes_a_block_per_configuration_then_rebuilds_and_saves()
        {
            using (var ws = new Workspace())
            {
                // No mass values: the mass call fails, so each block ends in twelve zeros.
                string part = ws.Doc("a.SLDPRT", "version=32000", "configuration=Default", "configuration=Long",
                    "feature=Boss-Extrude1|Extrusion|0", "feature=Cut-Extrude1|Cut|2|0|Long", "feature=Fillet1|Fillet|1|0|Long", "body=12|0", "body=6|0");
                string error = null;
                Assert.True(UpdateTask(ws, "a.SLDPRT").RunSolidWorksUpdate(part, ref error));
                // One count line for the two configuration= entries in the fixture.
                Assert.Equal(new[] { "2" }, Lines(ws, "upd/SWBackOfficePartAssemblyConfigCount.dat"));
                string zeros = string.Concat(Enumerable.Repeat("|0", 12));
                // Worked example: Default lists only Boss-Extrude1, since the other two features
                // name Long, so its count is 1 and its failure list is empty (**); Long counts 3
                // and lists the two features with nonzero third fields; 18 is 12 + 6 from the body
                // lines.
                Assert.Equal("Default|1|**|18" + zeros + "|Long|3|*Cut-Extrude1;Fillet1;*|18" + zeros,
                    string.Join("|", Lines(ws, "upd/SWBackOfficePartAssembly.dat")));
                // The journal entry is expected even though the document is a part.
                Assert.Contains("'*** Assembly Config Failure", ws.Journal);
                string saved = File.ReadAllText(part);
                Assert.Contains("version=33000", saved);
                Assert.Contains("rebuild=Rebuild", saved);
            }
        }

        [Fact]
        public void Assembly_block_has_no_edge_count_and_the_mass_of_a_root_with_components()
        {
            using (var ws = new Workspace())
            {
                ws.Doc("child.SLDPRT", "body=4|0");
                string asm = ws.Doc("top.SLDASM", "component=child.SLDPRT", "mass=1,2,3,4,5,6,7,8,9,10,11,12");
                string error = null;
                // Passes rebuildAll = true, so the saved file should record ForceRebuild3.
                Assert.True(UpdateTask(ws, "top.SLDASM", true).RunSolidWorksUpdate(asm, ref error));
                // Zero features, no failures and -1 where a part would have its edge count; the
                // child's body line does not contribute an edge total.
                Assert.Equal("Default|0|**|-1|1|2|3|4|5|6|7|8|9|10|11|12", string.Join("|", Lines(ws, "upd/SWBackOfficePartAssembly.dat")));
                Assert.Contains("rebuild=ForceRebuild3", File.ReadAllText(asm));
            }
        }

        [Fact]
        public void Drawing_update_writes_each_sheets_failures_and_a_bitmap_per_sheet()
        {
            using (var ws = new Workspace())
            {
                string drawing = ws.Doc("plate.SLDDRW", "sheet=Sheet1", "sheet=Sheet2", "feature=Detail A|DetailView|3|0|Sheet2");
                string error = null;
                Assert.True(UpdateTask(ws, "plate.SLDDRW").RunSolidWorksUpdate(drawing, ref error));
                // One count line for the two sheet= entries in the fixture.
                Assert.Equal(new[] { "2" }, Lines(ws, "upd/SWBackOfficeDrawingSheetCount.dat"));
                // One failure line per sheet, in sheet order: Sheet1 has none (**), and Sheet2
                // lists Detail A because its feature line names Sheet2.
                Assert.Equal(new[] { "**", "*Detail A;*" }, Lines(ws, "upd/SWBackOfficeDrawing.dat"));
                // Bitmaps are named after the document with a double underscore and a 1-based
                // sheet number.
                foreach (string bmp in new[] { "data/plate__1.BMP", "data/plate__2.BMP" })
                {
                    // Disposing the Bitmap releases its hold on the file, so Workspace.Dispose can
                    // delete the folder afterwards.
                    using (var image = new Bitmap(ws.File(bmp))) Assert.Equal(new Size(400, 400), image.Size);
                }
                Assert.Contains("version=33000", File.ReadAllText(drawing));
            }
        }

        [Fact]
        public void Document_reserved_by_another_user_is_reported_with_its_owner()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("a.SLDPRT", "reservedby=alice");
                string error = null;
                // The return value is ignored; only the error text and the warning carrying the
                // owner name from the reservedby line are checked.
                UpdateTask(ws, "a.SLDPRT").RunSolidWorksUpdate(part, ref error);
                Assert.Equal("File was locked by another user", error);
                Assert.Contains("Warning: <ReservedBy>alice</ReservedBy>", ws.Read("warnings.log"));
            }
        }

        [Fact]
        public void Compatibility_update_runs_the_command_on_a_part_and_refuses_a_drawing()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("a.SLDPRT", "version=32000");
                string drawing = ws.Doc("b.SLDDRW", "sheet=Sheet1");
                string error = null;
                // On a part the compatibility update succeeds and the fixture records the command
                // it ran as a command= line.
                Assert.True(UpdateTask(ws, "a.SLDPRT").RunSolidWorks3DEXPERIENCE_CompatibiliatyUpdate(part, ref error));
                Assert.Contains("command=70126|2", File.ReadAllText(part));
                // A drawing is refused, and the assertion on the next line confirms no command
                // line was written.
                Assert.False(UpdateTask(ws, "b.SLDDRW").RunSolidWorks3DEXPERIENCE_CompatibiliatyUpdate(drawing, ref error));
                Assert.DoesNotContain("command=", File.ReadAllText(drawing));
            }
        }

        static clsConversionTask ConversionTask(Workspace ws, bool convertWithMissingRefs)
        {
            var task = new clsConversionTask();
            ISldWorks app = ws.Session;
            string warnings = ws.File("warnings.log"), updating = ws.Dir;
            bool autoBom = true, allConfigs = true;
            int loadRefs = 2;
            task.SetSolidWorks(ref app);
            task.SetWarningFilePath(ref warnings);
            task.SetUpdatingDirectory(ref updating);
            task.SetOptions(ref convertWithMissingRefs, ref autoBom, ref allConfigs);
            task.SetLoadExternalReferences(ref loadRefs);
            return task;
        }

        [Fact]
        public void Conversion_reports_whats_wrong_per_configuration_and_saves_the_document()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("a.SLDPRT", "version=32000", "configuration=Default", "configuration=Long",
                    "feature=Boss-Extrude1|Extrusion|5|1", "feature=Cut-Extrude1|Cut|2|0|Long");
                // The error string doubles as the assertion message, so a failure shows why the
                // run returned false.
                Assert.True(RunPrivate(ConversionTask(ws, true), "RunSolidWorksUpdate", part, out string error), error);
                string warnings = ws.Read("warnings.log");
                // Long is reported because Cut-Extrude1 carries a nonzero third field and names
                // that configuration.
                Assert.Contains("Warning: <configuration>Long</configuration>", warnings);
                // The fixture fields 5 and 1 of Boss-Extrude1 come back as FeatureError 5 and
                // Warning true.
                Assert.Contains("Warning: <WhatsWrong><Feature><FeatureName>Boss-Extrude1</FeatureName><FeatureTypeName>Extrusion</FeatureTypeName><FeatureError>5</FeatureError><Warning>true</Warning></Feature></WhatsWrong>", warnings);
                Assert.Contains("version=33000", File.ReadAllText(part));
                Assert.Equal(0, ws.App.GetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLoadExternalReferences));
            }
        }

        [Fact]
        public void Conversion_refuses_a_document_with_missing_references_and_logs_them()
        {
            using (var ws = new Workspace())
            {
                string drawing = ws.Doc("b.SLDDRW", "version=32000", "sheet=Sheet1", "reference=gone.SLDPRT|1");
                // convertWithMissingRefs is false, so a document with a missing reference is
                // refused instead of converted.
                Assert.False(RunPrivate(ConversionTask(ws, false), "RunSolidWorksUpdate", drawing, out string error));
                Assert.Equal("File is missing references", error);
                string warnings = ws.Read("warnings.log");
                Assert.Contains("Warning: <MissingReferences></MissingReferences>", warnings);
                Assert.Contains("<ExternalReference><FilePath>gone.SLDPRT</FilePath><ExternalReferenceStatus>1</ExternalReferenceStatus></ExternalReference>", warnings);
                // The version line is unchanged, showing the refused document was not saved.
                Assert.Contains("version=32000", File.ReadAllText(drawing));
            }
        }

        [Fact]
        public void Transition_marks_the_document_runs_the_macros_and_writes_the_status_row()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("a.SLDPRT", "version=32000", "configuration=Default", "configuration=Long");
                // Three macro paths joined by ';' with a nonexistent file in the middle; only the
                // two written files are expected to run.
                string macros = ws.Doc("one.swp", "'") + ";" + ws.File("missing.swp") + ";" + ws.Doc("two.swp", "'");
                var task = new cls3DExperienceTransitionTask();
                ISldWorks app = ws.Session;
                string warnings = ws.File("warnings.log"), status = ws.File("status.csv"), data = ws.Dir;
                bool on = true;
                task.SetSolidWorks(ref app);
                task.SetWarningFilePath(ref warnings);
                task.SetTaskStatusFileName(ref status);
                task.SetDataDir(ref data);
                task.SetNeedUpgradeCustomProperties(ref on);
                task.SetNeed3DExpCompatiblity(ref on);
                task.SetNeedRebuildDataMark(ref on);
                task.SetNeedDisplayDataMark(ref on);
                task.SetNeedMacro(ref on);
                task.SetMacroFile(ref macros);
                Assert.True(RunPrivate(task, "RunSolidWorksTask", part, out string error), error);
                string saved = File.ReadAllText(part);
                // One largedesignreviewmark line is expected per configuration, along with one
                // line for each other enabled option and the version change from the save.
                foreach (string mark in new[] { "customproperties=upgraded", "command=70126|2", "rebuildsavemark=2", "largedesignreviewmark=Default", "largedesignreviewmark=Long", "version=33000" })
                    Assert.Contains(mark, saved);
                Assert.Contains("' RunMacro " + ws.File("one.swp") + " .main", ws.Journal);
                Assert.Contains("' RunMacro " + ws.File("two.swp") + " .main", ws.Journal);
                Assert.DoesNotContain("missing.swp", ws.Journal);
                // The status file is expected to begin with a row keyed by the full document path
                // followed by a comma.
                Assert.StartsWith(part + ",", File.ReadAllText(status));
            }
        }

        /// <summary>
        /// Reuses one task for several documents to show that the macro list is not consumed by the
        /// first run, and that a leading ';' does not stop the following path from running.
        /// </summary>
        [Fact]
        public void Transition_runs_every_macro_for_each_file_and_after_a_leading_separator()
        {
            using (var ws = new Workspace())
            {
                var task = new cls3DExperienceTransitionTask();
                ISldWorks app = ws.Session;
                string warnings = ws.File("warnings.log"), macros = ws.Doc("one.swp", "'") + ";" + ws.Doc("two.swp", "'"), leading = ";" + ws.Doc("three.swp", "'");
                bool on = true;
                task.SetSolidWorks(ref app);
                task.SetWarningFilePath(ref warnings);
                task.SetNeedMacro(ref on);
                task.SetMacroFile(ref macros);
                Assert.True(RunPrivate(task, "RunSolidWorksTask", ws.Doc("a.SLDPRT", "version=32000"), out string error), error);
                Assert.True(RunPrivate(task, "RunSolidWorksTask", ws.Doc("b.SLDPRT", "version=32000"), out error), error);
                // Counts journal lines, one per document, so one.swp must have run exactly twice.
                Assert.Equal(2, ws.Journal.Split('\n').Count(l => l.Contains("RunMacro " + ws.File("one.swp"))));
                // The macro list can be replaced between runs; the new list starts with an empty
                // entry before three.swp.
                task.SetMacroFile(ref leading);
                // Reopens a.SLDPRT, which the first run has already saved, with only the new macro
                // list set.
                Assert.True(RunPrivate(task, "RunSolidWorksTask", ws.File("a.SLDPRT"), out error), error);
                Assert.Contains("RunMacro " + ws.File("three.swp"), ws.Journal);
            }
        }
    }
}
