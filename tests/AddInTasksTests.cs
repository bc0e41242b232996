/*
 * Drives four add-in task classes (simulation update, design check, CircuitWorks build and
 * animation render) against the session and paths a Workspace supplies, then checks the files they
 * leave behind. Every helper keeps the same order: hand the task the session through
 * SetSolidWorks, fill its settings through ref setters, then call its Run method with the document
 * path and a ref error string. The helpers hold that setup, so each Fact varies only the inputs
 * under test. Documents are text files of key=value lines written by ws.Doc. Results are read back
 * as lines in the saved documents, reports and AVI file, and as whether the session still answers
 * after a run.
 */
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    public class AddInTasksTests
    {
        /// <summary>
        /// The setters take ref arguments, so each value needs a local. doc goes through
        /// SetTaskFilePathName by ref before it is passed to Run, so Run receives whatever value
        /// the setter leaves in it. The studies string is handed over unparsed.
        /// </summary>
        static bool Simulate(Workspace ws, string doc, string studies)
        {
            var task = new clsUpdateSimulationTask();
            ISldWorks app = ws.Session;
            string clsid = StandInAddIns.SimulationClsid, errors = ws.File("errors.log"), error = null;
            task.SetSolidWorks(ref app);
            task.Set_CLSID_COSMOSWORKSADDIN(ref clsid);
            task.SetErrorFilePath(ref errors);
            task.SetTaskFilePathName(ref doc);
            task.SetStudiesToRun(ref studies);
            return task.RunSolidWorksUpdateSimulation(doc, ref error);
        }

        [Fact]
        public void Simulation_update_runs_the_named_studies_and_saves_their_results()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("lever.SLDPRT", "study=Static 1|0", "study=Frequency 1|1", "study=Thermal 1|2");
                // The studies argument is read as name|number pairs, here Static 1 with 3 and
                // Thermal 1 with 2. The expected result lines carry the number from this argument
                // (Static 1|3, not the document's Static 1|0). Frequency 1 is not named, so it
                // gets no result line.
                Assert.True(Simulate(ws, part, "Static 1|3|Thermal 1|2"));
                string saved = File.ReadAllText(part);
                Assert.Contains("studyresult=Static 1|3", saved);
                Assert.Contains("studyresult=Thermal 1|2", saved);
                Assert.DoesNotContain("studyresult=Frequency 1", saved);
                Assert.Contains("version=33000", saved);
            }
        }

        [Fact]
        public void Simulation_runs_nothing_for_an_unknown_study_and_every_study_when_none_is_named()
        {
            using (var ws = new Workspace())
            {
                string part = ws.Doc("lever.SLDPRT", "study=Static 1|0", "study=Frequency 1|1");
                // Naming a study the document lacks matches nothing: the run still reports success
                // but must write no studyresult line at all.
                Assert.True(Simulate(ws, part, "Buckling 9|0"));
                Assert.DoesNotContain("studyresult=", File.ReadAllText(part));
                string assembly = ws.Doc("arm.SLDASM", "study=Static 1|0", "study=Frequency 1|1");
                // An empty list means every study. With no number given, each result keeps the
                // document's own number (0 and 1).
                Assert.True(Simulate(ws, assembly, ""));
                Assert.Contains("studyresult=Static 1|0", File.ReadAllText(assembly));
                Assert.Contains("studyresult=Frequency 1|1", File.ReadAllText(assembly));
            }
        }

        /// <summary>
        /// The standard is itself written as a document that asks for units=mm and a Material
        /// property of Steel, where 30 is the text code in swCustomInfoType_e. The reports folder
        /// must exist before the run. The binder flag is fixed off, and autoCorrect is passed
        /// through unchanged.
        /// </summary>
        static bool DesignCheck(Workspace ws, string name, bool autoCorrect)
        {
            var task = new clsDesignCheckerTask();
            ISldWorks app = ws.Session;
            string doc = ws.File(name), standard = ws.Doc("company.swstd", "units=mm", "property=|Material|30|Steel"), reports = ws.File("reports"), dir = ws.Dir, error = null;
            bool binder = false;
            Directory.CreateDirectory(reports);
            task.SetSolidWorks(ref app);
            task.SetTaskFileName(ref name);
            task.SetTaskFilePathName(ref doc);
            task.SetWorkingDir(ref dir);
            task.SetSaveAsFileName(ref reports);
            task.SetInputStandardStr(ref standard);
            task.SetAddReportToDesignBinderFlag(ref binder);
            task.SetAutoCorrectAllFailuresFlag(ref autoCorrect);
            return task.RunSolidWorksDesignChecker(doc, ref error);
        }

        [Fact]
        public void Design_check_reports_corrects_and_saves_the_document_and_passes_it_once_corrected()
        {
            using (var ws = new Workspace())
            {
                ws.Doc("lever.SLDPRT", "units=inch", "property=|Material|30|Steel");
                // The document already has the Material property, so only the units check fails.
                // Even with auto-correct on, this run returns false. It writes
                // reports/lever_DesignCheck.txt and a two-line DesignCheckerReport.txt in the
                // working folder (the summary, then 1), and it saves units=mm into the document.
                // The second run then finds nothing to fail and returns true.
                Assert.False(DesignCheck(ws, "lever.SLDPRT", true));
                Assert.Contains("1 failed; units=mm (is inch)", ws.Read("reports/lever_DesignCheck.txt"));
                Assert.Equal(new[] { "Design check of lever.SLDPRT: 1 failed; units=mm (is inch)", "1" }, File.ReadAllLines(ws.File("DesignCheckerReport.txt")));
                Assert.Contains("units=mm", ws.Read("lever.SLDPRT"));
                Assert.True(DesignCheck(ws, "lever.SLDPRT", true));
            }
        }

        [Fact]
        public void Design_check_without_auto_correct_fails_on_a_failed_check_and_passes_a_clean_document()
        {
            using (var ws = new Workspace())
            {
                ws.Doc("lever.SLDPRT", "units=inch");
                // This document also lacks the Material property, so two checks fail. Without
                // auto-correct the file must stay exactly as written: units=inch and nothing else.
                Assert.False(DesignCheck(ws, "lever.SLDPRT", false));
                Assert.StartsWith("Design check of lever.SLDPRT: 2 failed", ws.Read("DesignCheckerReport.txt"));
                Assert.Equal("units=inch", ws.Read("lever.SLDPRT").Trim());
                ws.Doc("plate.SLDPRT", "units=mm", "property=|Material|30|Steel");
                // A document that meets both rules passes with 0 failed. DesignCheckerReport.txt
                // must then start with this run's line, not with the earlier lever one.
                Assert.True(DesignCheck(ws, "plate.SLDPRT", false));
                Assert.StartsWith("Design check of plate.SLDPRT: 0 failed", ws.Read("DesignCheckerReport.txt"));
            }
        }

        /// <summary>
        /// Only the session is set. paths is handed straight to Run as the tests build it: a
        /// semicolon-separated list of files or folders.
        /// </summary>
        static bool CircuitWorks(Workspace ws, string paths)
        {
            var task = new clsCircuitWorksBuild();
            ISldWorks app = ws.Session;
            string error = null;
            task.SetSolidWorks(ref app);
            return task.RunSolidWorkCircuitWorks(paths, ref error);
        }

        [Fact]
        public void CircuitWorks_builds_an_assembly_beside_each_listed_ECAD_file()
        {
            using (var ws = new Workspace())
            {
                string board = ws.Doc("board.emn", ".HEADER"), panel = ws.Doc("panel.idf", ".HEADER"), notes = ws.Doc("notes.txt", "x");
                // Only the ECAD files (.emn and .idf here) are built. Each one yields an assembly
                // with the same base name in the same folder, holding an ecad= line with the
                // source path. notes.txt yields nothing.
                Assert.True(CircuitWorks(ws, board + ";" + panel + ";" + notes));
                Assert.Contains("ecad=" + board, ws.Read("board.SLDASM"));
                Assert.Contains("ecad=" + panel, ws.Read("panel.SLDASM"));
                Assert.False(File.Exists(ws.File("notes.SLDASM")));
            }
        }

        [Fact]
        public void CircuitWorks_folder_entry_builds_each_ECAD_file_under_it()
        {
            using (var ws = new Workspace())
            {
                ws.Doc("boards/main.brd", ".HEADER");
                ws.Doc("boards/io/front.idf", ".HEADER");
                ws.Doc("boards/readme.txt", "x");
                // A folder entry is searched through its subfolders too. main.brd and io/front.idf
                // each get an assembly beside them and readme.txt is skipped, so exactly two
                // .SLDASM files exist anywhere under the workspace.
                Assert.True(CircuitWorks(ws, ws.File("boards")));
                Assert.Contains("ecad=" + ws.File("boards/main.brd"), ws.Read("boards/main.SLDASM"));
                Assert.Contains("ecad=" + ws.File("boards/io/front.idf"), ws.Read("boards/io/front.SLDASM"));
                Assert.Equal(2, Directory.GetFiles(ws.Dir, "*.SLDASM", SearchOption.AllDirectories).Length);
            }
        }

        [Fact]
        public void CircuitWorks_builds_a_listed_upper_case_ECAD_file_and_skips_an_empty_entry()
        {
            using (var ws = new Workspace())
            {
                string board = ws.Doc("BOARD.EMN", ".HEADER");
                // The upper-case .EMN extension must still be recognised. The trailing semicolon
                // leaves an empty entry that must not make the run fail.
                Assert.True(CircuitWorks(ws, board + ";"));
                Assert.Contains("ecad=" + board, ws.Read("BOARD.SLDASM"));
            }
        }

        /// <summary>
        /// Renders a copy of lever.SLDPRT under tmp that holds two motion studies. study picks
        /// which one to render, and deleteTemp ("1" or "0") is passed as a string like every other
        /// setting. The expected frame=800x600+10+20 shows that position is read as width, height,
        /// left, top. The out folder must exist before the run. error is an out parameter, so it is
        /// assigned before being passed by ref to Run.
        /// </summary>
        static bool Render(Workspace ws, string study, string deleteTemp, out string error, string fps = "7.5")
        {
            var task = new clsRenderAnimationAviTask();
            ISldWorks app = ws.Session;
            string log = ws.File("render.log"), doc = ws.Doc("tmp/lever.SLDPRT", "motionstudy=Motion Study 1", "motionstudy=Animation 1"), name = "lever.SLDPRT",
                temp = ws.File("tmp"), avi = ws.File("out/lever.avi"), width = "640", height = "480", output = "0", start = "0", end = "0",
                position = "800, 600, 10, 20";
            Directory.CreateDirectory(ws.File("out"));
            task.SetSolidWorks(ref app);
            task.SetErrorFilePath(ref log);
            task.SetTaskFilePathName(ref doc);
            task.SetTaskFileName(ref name);
            task.SetTaskFileDir_2B_del(ref temp);
            task.SetTaskRenderAnimationView(ref study);
            task.SetTaskRenderAnimationName(ref avi);
            task.SetTaskRenderAnimationWidth(ref width);
            task.SetTaskRenderAnimationHeight(ref height);
            task.SetTaskRenderAnimationOutPutType(ref output);
            task.SetTaskRenderAnimationTimeStart(ref start);
            task.SetTaskRenderAnimationTimeEnd(ref end);
            task.SetTaskRenderAnimationAVI_FPS(ref fps);
            task.SetTaskDeleteTempFiles(ref deleteTemp);
            task.SetTaskViewPosition(ref position);
            error = null;
            return task.RunSolidWorksRenderAnimationTask(doc, ref error);
        }

        [Fact]
        public void Animation_render_saves_the_study_to_AVI_exits_and_removes_the_temporary_folder()
        {
            using (var ws = new Workspace())
            {
                // Success also requires that tmp is removed (deleteTemp "1") and that the session
                // is gone: reading ActiveDoc afterwards is expected to throw COMException.
                Assert.True(Render(ws, "Animation 1", "1", out string error), error);
                string avi = ws.Read("out/lever.avi");
                Assert.Contains("motionstudy=Animation 1", avi);
                // The AVI text must record the size, frame rate, time range and output type
                // exactly as set, 640x480 at 7.5 fps over 0-0 with output 0.
                Assert.Contains("avi=640x480|7.5 fps|0-0|entire True|output 0", avi);
                Assert.Contains("frame=800x600+10+20", avi);
                Assert.False(Directory.Exists(ws.File("tmp")));
                Assert.Throws<COMException>(() => ws.App.ActiveDoc);
            }
        }

        [Fact]
        public void Animation_render_of_a_study_the_document_lacks_writes_no_AVI()
        {
            using (var ws = new Workspace())
            {
                // Explode 1 is not one of the document's studies, so the run fails. It writes no
                // AVI and logs no SaveToAVI step, and with deleteTemp "0" the tmp copy stays in
                // place.
                Assert.False(Render(ws, "Explode 1", "0", out string error));
                Assert.False(File.Exists(ws.File("out/lever.avi")));
                Assert.DoesNotContain("SaveToAVI", ws.Read("render.log"));
                Assert.True(File.Exists(ws.File("tmp/lever.SLDPRT")));
            }
        }

        [Fact]
        public void Animation_render_that_throws_logs_and_returns_the_cause_and_exits()
        {
            using (var ws = new Workspace())
            {
                // "fast" is not a number. The run is expected to catch the failure rather than
                // throw: it returns false with an error ending in the method name, logs that error
                // after "Render_Task_Error : ", and still shuts the session down.
                Assert.False(Render(ws, "Animation 1", "0", out string error, "fast"));
                Assert.EndsWith(" in RunSolidWorksRenderAnimationTask.", error);
                Assert.Contains("Render_Task_Error : " + error, ws.Read("render.log"));
                Assert.Throws<COMException>(() => ws.App.ActiveDoc);
            }
        }
    }
}
