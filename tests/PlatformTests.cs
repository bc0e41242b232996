/*
 * Tests the platform utilities and the derived-output task against a PlatformServer started in the
 * same process, with an alternate login and registry settings. SignedIn writes a settings file
 * with a free loopback port, a tenant, the on-premise flag, two users and any object lines. It
 * starts the server and signs the first user in. The tests then search for records that lack an
 * output format, request upload tickets, and check that a successful derived-output run flips
 * isDSDOuptodate for the matching format.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Microsoft.Win32;
using Platform;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    /// <summary>The platform jobs against the platform stand-in, started in-process on a free port.</summary>
    public class PlatformTests
    {
        /// <summary>
        /// Both ids are 32 hex characters, and derived-output documents carry one in their file
        /// name after an underscore.
        /// </summary>
        const string DrawingId = "4A5F0C2E9B7D4E1F8A6C3B2D1E0F9A8B", AssemblyId = "0B1C2D3E4F5A6B7C8D9E0F1A2B3C4D5E";
        // The cad origin the searches keep: the CAD system's own name, as its namespace spells it.
        static readonly string Native = typeof(SldWorks).Namespace.Split('.')[0];

        static string Obj(string type, string id, string state = "RELEASED", string owner = "alice", string space = "Common Space", string origin = null, string formats = "")
        {
            // Fields, in order: type, id, title T+id, name N+id, revision A.1, maturity state,
            // owner, collaborative space, cad origin, and the formats already derived. The
            // defaults give a released object of the first user in Common Space with native origin
            // and no formats.
            return "object=" + type + "|" + id + "|T" + id + "|N" + id + "|A.1|" + state + "|" + owner + "|" + space + "|" + (origin ?? Native) + "|" + formats;
        }

        static string Record(string id)
        {
            // Builds a record as title, name, revision and id joined by underscores, the shape the
            // searches return. For example D1 gives TD1_ND1_A.1_D1.
            return "T" + id + "_N" + id + "_A.1_" + id;
        }

        /// <summary>Starts the stand-in (which points the settings at itself) and signs alice in.</summary>
        static PlatformServer SignedIn(Workspace ws, bool onPremise, params string[] objects)
        {
            // Binding to port 0 lets the system pick a free loopback port, which is read back and
            // released so the server can use it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The user line's third field is 0 for the first user and 1 for the second. The login
            // tests expect a different result for each.
            string settings = ws.Doc("platform.txt", new[] { "port=" + port, "tenant=r1000000000001", "onpremise=" + (onPremise ? 1 : 0),
                "user=alice|secret|0|ctx::Leader.Company.Common Space", "user=bob|secret2|1|ctx::Leader.Company.Common Space" }.Concat(objects).ToArray());
            PlatformServer server = PlatformServer.Start(settings);
            // A verifyLogin result of 0 means the sign-in worked. Every test using SignedIn
            // depends on this stored login.
            Assert.Equal(0, swPlatformUtils.verifyLogin("secret"));
            return server;
        }

        static bool Derive(Workspace ws, string doc, string type, out string error, Action<clsGenerateDerivedOutputTask> setup = null)
        {
            var task = new clsGenerateDerivedOutputTask();
            ISldWorks app = ws.Session;
            task.SetSolidWorks(ref app);
            ws.App.SetCurrentWorkingDirectory(ws.Dir);
            // Save-to-original is on and the working directory is the workspace, so outputs are
            // written next to the document unless a setup callback changes this.
            string log = ws.File("derived.log"), dir = ws.Dir;
            bool original = true;
            // Step type 214 matches the platform format STEP AP214 that the assembly test checks.
            int stepType = 214;
            task.SetErrorFilePath(ref log);
            task.SetExportFileType(ref type);
            task.SetExportToOriginalFolderFlag(ref original);
            task.SetTaskFileDir(ref dir);
            task.SetStepType(ref stepType);
            setup?.Invoke(task);
            error = null;
            return task.RunGenerateDerivedOutPutTask(doc, ref error);
        }

        [Fact]
        public void Login_answers_by_its_outcome_and_a_good_one_is_stored()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true))
            {
                // An empty password gives 1 and a wrong one gives 2. The second user's correct
                // password gives 4. Empty credentials with the third argument true give 0 by
                // reusing the stored login.
                Assert.Equal(1, swPlatformUtils.verifyLogin("", "alice"));
                Assert.Equal(2, swPlatformUtils.verifyLogin("wrong", "alice"));
                Assert.Equal(4, swPlatformUtils.verifyLogin("secret2", "bob"));
                Assert.Equal(0, swPlatformUtils.verifyLogin("", "", true));
            }
        }

        [Fact]
        public void Search_lists_the_out_of_date_records_of_the_collab_space_and_owner()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", "D1"), Obj("Drawing", "D2", formats: "PDF"), Obj("Drawing", "D3", owner: "bob"),
                Obj("Drawing", "D4", space: "Other Space"), Obj("Drawing", "D5", origin: "other"), Obj("Product", "P1")))
            {
                // Maturity 0 with owner flag 0 keeps only D1 for PDF. D2 already has PDF, D3 has
                // another owner, D4 is in another space, D5 has a non-native origin, and P1 is a
                // product.
                Assert.Equal(new[] { Record("D1") }, swPlatformUtils.Get3DspaceXCADFiles(out bool upToDate, "Common Space", 0, 0, "PDF"));
                Assert.True(upToDate);
                // Owner flag 1 also admits other owners, so D3 joins D1.
                Assert.Equal(new[] { Record("D1"), Record("D3") }, swPlatformUtils.Get3DspaceXCADFiles(out upToDate, "Common Space", 0, 1, "PDF"));
                // A STEP search returns only the product, and upToDate comes back false here.
                Assert.Equal(new[] { Record("P1") }, swPlatformUtils.Get3DspaceXCADFiles(out upToDate, "Common Space", 0, 0, "STEP AP214"));
                Assert.False(upToDate);
            }
        }

        [Fact]
        public void Search_pages_on_while_a_page_is_full()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Enumerable.Range(1, 5).Select(i => Obj("Drawing", "D" + i)).ToArray()))
            {
                // With two results per page, the five records arrive as pages of 2, 2 and 1. The
                // search must stop only at the page that is not full and still return all five in
                // order. The value is removed in finally so other tests use the default page size.
                Registry.CurrentUser.CreateSubKey(@"Software\swBackOfficeTask\Platform").SetValue("ResultsPerPageForDerivedOutput", 2);
                try
                {
                    Assert.Equal(Enumerable.Range(1, 5).Select(i => Record("D" + i)), swPlatformUtils.Get3DspaceXCADFiles(out bool upToDate, "Common Space", 0, 0, "PDF"));
                }
                finally
                {
                    Registry.CurrentUser.CreateSubKey(@"Software\swBackOfficeTask\Platform").DeleteValue("ResultsPerPageForDerivedOutput");
                }
            }
        }

        [Fact]
        public void Maturity_keeps_released_released_or_frozen_or_in_work_records()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", "R"), Obj("Drawing", "F", "FROZEN"), Obj("Drawing", "W", "IN_WORK")))
            {
                // Maturity 0 keeps released records, 1 keeps released or frozen, and 2 keeps
                // in-work records only.
                Assert.Equal(new[] { Record("R") }, swPlatformUtils.Get3DspaceXCADFiles(out bool upToDate, "Common Space", 0, 0, "DXF"));
                Assert.Equal(new[] { Record("R"), Record("F") }, swPlatformUtils.Get3DspaceXCADFiles(out upToDate, "Common Space", 1, 0, "DXF"));
                Assert.Equal(new[] { Record("W") }, swPlatformUtils.Get3DspaceXCADFiles(out upToDate, "Common Space", 2, 0, "DXF"));
            }
        }

        [Fact]
        public void Checked_in_file_makes_the_derived_output_read_in_sync()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", DrawingId)))
            {
                string file = ws.Doc("bracket.pdf", "a derived pdf");
                Assert.False(swPlatformUtils.isDSDOuptodate(DrawingId, "PDF"));
                // Requesting the upload ticket with the file registers PDF for the drawing, so the
                // PDF check turns true while DXF stays false.
                Assert.Contains("\"format\":\"PDF\"", swPlatformUtils.GetTicketforFCSupload(DrawingId, file));
                Assert.True(swPlatformUtils.isDSDOuptodate(DrawingId, "PDF"));
                Assert.False(swPlatformUtils.isDSDOuptodate(DrawingId, "DXF"));
            }
        }

        [Fact]
        public void Requests_the_platform_refuses_to_connect_answer_empty_out_of_date_or_Failed()
        {
            // On-premise is off, so requests go to the configured service URLs instead of the
            // on-premise path.
            using (var ws = new Workspace())
            using (SignedIn(ws, false, Obj("Drawing", DrawingId)))
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\swBackOfficeTask\Platform"))
            {
                // The document service, then the compass, at a loopback port that nothing listens on.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                string closed = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                // The current URLs are kept and restored in finally, because the settings key is
                // shared by the other tests.
                object space = key.GetValue("SpaceURL"), compass = key.GetValue("CompassURL");
                key.SetValue("SpaceURL", closed + "space");
                try
                {
                    HttpClient client = new HttpClient();
                    // A refused connection must give empty strings, false or "Failed" rather than
                    // throw.
                    Assert.Equal("", swPlatformUtils.getSecurityContext(client));
                    Assert.Equal("", swPlatformUtils.getCSRFToken(client));
                    Assert.False(swPlatformUtils.isDrawingDOuptodate(client, DrawingId, "PDF"));
                    Assert.False(swPlatformUtils.isDSDOuptodate(AssemblyId, "STEP AP214"));
                    Assert.Equal("Failed", swPlatformUtils.uploadDerivedOutputFiletoPlatform(DrawingId, ws.Doc("bracket.pdf", "a derived pdf"), 214));
                    // The compass URL is closed only now, since the earlier calls still need it to
                    // find the service.
                    key.SetValue("CompassURL", closed + "compass");
                    Assert.Equal("", swPlatformUtils.getDerivedFormatAccessURL(client));
                }
                finally
                {
                    key.SetValue("SpaceURL", space);
                    key.SetValue("CompassURL", compass);
                }
            }
        }

        [Fact]
        public void Repeated_ticket_requests_leave_one_value_of_each_default_header_on_the_client()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, false))
            {
                HttpClient client = new HttpClient();
                string url = "", ticket = "";
                // Both ticket calls run twice with different CSRF tokens, to show that the default
                // headers are replaced rather than added to.
                foreach (string token in new[] { "CSRF-1", "CSRF-2" })
                {
                    swPlatformUtils.getCheckInTicketUsingDFA(client, ref url, ref ticket);
                    swPlatformUtils.getCheckInTicketUsing3DSpace(client, DrawingId, token, ref url, ref ticket);
                }
                Assert.Single(client.DefaultRequestHeaders.GetValues("SecurityContext"));
                Assert.Single(client.DefaultRequestHeaders.Accept);
                Assert.Single(client.DefaultRequestHeaders.GetValues("X-Requested-With"));
                // Only the CSRF header from the second round is kept.
                Assert.Equal(new[] { "CSRF-2" }, client.DefaultRequestHeaders.GetValues("ENO_CSRF_TOKEN"));
            }
        }

        [Fact]
        public void Derived_output_of_a_drawing_is_uploaded_on_premise_and_the_local_files_deleted()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", DrawingId)))
            {
                // The view has an empty model path. The id after the underscore in the file name
                // selects the platform object.
                string doc = ws.Doc("bracket_" + DrawingId + ".SLDDRW", "sheet=Sheet1", "view=Sheet1|Drawing View1|0.1|0.1|2|");
                Assert.True(Derive(ws, doc, "dxf", out string error), error);
                // On success, error holds the upload response, which names the format.
                Assert.Contains("\"format\":\"DXF\"", error);
                Assert.True(swPlatformUtils.isDSDOuptodate(DrawingId, "DXF"));
                // After the upload, every local file starting with bracket_ is gone, the source
                // drawing included.
                Assert.Empty(Directory.GetFiles(ws.Dir, "bracket_*"));
            }
        }

        [Fact]
        public void Derived_output_goes_to_the_output_folder_and_that_file_is_uploaded()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", DrawingId)))
            {
                // The output folder is not created before the first run.
                string doc = ws.Doc("bracket_" + DrawingId + ".SLDDRW", "sheet=Sheet1"), output = ws.File("out");
                Action<clsGenerateDerivedOutputTask> toOutput = t => { bool original = false; t.SetExportToOriginalFolderFlag(ref original); t.SetOutputFolderPath(ref output); };
                // Without the output folder, nothing is written, the fixed message comes back and
                // the source document is kept.
                Derive(ws, doc, "pdf", out string error, toOutput);
                Assert.Equal("Document could not be exported/saved.", error);
                Assert.True(File.Exists(doc));
                Directory.CreateDirectory(output);
                Assert.True(Derive(ws, doc, "pdf", out error, toOutput), error);
                Assert.True(swPlatformUtils.isDSDOuptodate(DrawingId, "PDF"), error);
                // Once the folder exists, the PDF is written there, uploaded and then deleted.
                Assert.Empty(Directory.GetFiles(output));
            }
        }

        [Fact]
        public void Derived_output_that_is_not_written_or_throws_says_why()
        {
            using (var ws = new Workspace())
            {
                // No platform server runs here. An assembly cannot be exported as DXF, so the run
                // fails before any upload and the file is kept.
                string assembly = ws.Doc("gearbox_" + AssemblyId + ".SLDASM", "configuration=Default");
                Derive(ws, assembly, "dxf", out string error);
                Assert.Equal("Document could not be exported/saved.", error);
                Assert.True(File.Exists(assembly));
                string drawing = ws.Doc("bracket_" + DrawingId + ".SLDDRW", "sheet=Sheet1");
                // High-quality PDF with DPI 9 throws, and the message ends with the method name.
                Assert.False(Derive(ws, drawing, "pdf", out error, t => { bool on = true; int dpi = 9; t.SetPdfHighQuality(ref on); t.SetpdfGeometryDPI(ref dpi); }));
                Assert.EndsWith(" in function RunGenerateDerivedOutPutTask.", error);
                // The document is closed even after the exception.
                Assert.Null(ws.App.ActiveDoc);
            }
        }

        [Fact]
        public void Derived_outputs_of_a_cloud_platform_go_through_its_file_access_service()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, false, Obj("Drawing", DrawingId), Obj("Product", AssemblyId)))
            {
                string drawing = ws.Doc("bracket_" + DrawingId + ".SLDDRW", "sheet=Sheet1");
                // On-premise is off, so both uploads go through the file access service and update
                // the drawing's PDF state.
                Assert.True(Derive(ws, drawing, "pdf", out string error), error);
                Assert.True(swPlatformUtils.isDSDOuptodate(DrawingId, "PDF"), error);
                string assembly = ws.Doc("gearbox_" + AssemblyId + ".SLDASM", "configuration=Default");
                Assert.True(Derive(ws, assembly, "step", out error), error);
                // The step export is registered as STEP AP214 from the step type 214 set in
                // Derive, not as AP203.
                Assert.True(swPlatformUtils.isDSDOuptodate(AssemblyId, "STEP AP214"), error);
                Assert.False(swPlatformUtils.isDSDOuptodate(AssemblyId, "STEP AP203"));
            }
        }

        [Fact]
        public void Upload_the_platform_refuses_ends_in_Failed()
        {
            using (var ws = new Workspace())
            using (SignedIn(ws, true, Obj("Drawing", DrawingId)))
            {
                // The file name carries the assembly id, which the server does not know. The
                // upload is refused and error is "Failed".
                string doc = ws.Doc("bracket_" + AssemblyId + ".SLDDRW", "sheet=Sheet1");
                Derive(ws, doc, "pdf", out string error);
                Assert.Equal("Failed", error);
            }
        }
    }
}
