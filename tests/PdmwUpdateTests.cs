/*
 * Tests the vault update task against a vault folder set up anew for each test. The constructor
 * points the vault environment variable at the workspace and writes the vault index and the
 * revision files. It sets both drawing revisions to an old modification time, then stores the
 * admin login in the registry. Every update first needs InitPDMWorksAdminConnection to succeed,
 * which locks the vault; UpdateDocument then rebuilds the revisions and releases the lock. Dispose
 * removes the login key before disposing the workspace.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace swBackOfficeTask.Tests
{
    /// <summary>Each test gets a vault in its workspace and the administrator's login in the registry.</summary>
    public class PdmwUpdateTests : IDisposable
    {
        const string LoginKey = @"Software\SolidWorks\Applications\PDMWorks Workgroup\TempAdminUser";
        static readonly DateTime Old = new DateTime(2020, 1, 1);
        readonly Workspace ws = new Workspace();

        public PdmwUpdateTests()
        {
            // The vault index lists two users, only the first with the admin flag 1. It also lists
            // one part and one drawing with revisions A and B, where revision B of the drawing
            // references revision A of the part.
            Environment.SetEnvironmentVariable("VAULT_STANDIN_FOLDER", ws.File("vault"));
            ws.Doc("vault/vault.txt", "computer=localhost", "user=admin|secret|1", "user=viewer|secret|0",
                "document=bracket.SLDPRT|A|P", "document=plate.SLDDRW|A|P", "document=plate.SLDDRW|B|P", "reference=plate.SLDDRW|B|bracket.SLDPRT|A");
            // Every revision starts at version 31000. The tests read a rebuilt file as
            // version=33000.
            ws.Doc("vault/A/bracket.SLDPRT", "version=31000", "feature=Boss-Extrude1|Extrusion|0");
            ws.Doc("vault/A/plate.SLDDRW", "version=31000", "sheet=Sheet1");
            ws.Doc("vault/B/plate.SLDDRW", "version=31000", "sheet=Sheet1", "sheet=Sheet2", "view=Sheet1|Drawing View1|0.1|0.1|2|bracket.SLDPRT", "reference=bracket.SLDPRT|0");
            // Both drawing revisions get the fixed Old time, so a test can tell a rewritten file
            // (newer) from one whose time was kept (equal).
            File.SetLastWriteTime(ws.File("vault/A/plate.SLDDRW"), Old);
            File.SetLastWriteTime(ws.File("vault/B/plate.SLDDRW"), Old);
            Login("admin");
        }

        public void Dispose()
        {
            // The false argument makes the delete a no-op when a test has already removed the key.
            Registry.CurrentUser.DeleteSubKeyTree(LoginKey, false);
            ws.Dispose();
        }

        static void Login(string user)
        {
            // The three values hold the user, the password and the computer, in that order, under
            // the login key the task reads.
            Registry.SetValue(@"HKEY_CURRENT_USER\" + LoginKey, "Temp-1", user);
            Registry.SetValue(@"HKEY_CURRENT_USER\" + LoginKey, "Temp-2", "secret");
            Registry.SetValue(@"HKEY_CURRENT_USER\" + LoginKey, "Temp-3", "localhost");
        }

        /// <summary>
        /// The defaults update only the latest revision, set fresh modification times and skip the
        /// reopen check. Each test overrides only the flags it tests.
        /// </summary>
        clsPdmwUpdate Task(bool latestOnly = true, bool oldTimes = false, bool reOpen = false)
        {
            var task = new clsPdmwUpdate();
            ISldWorks app = ws.Session;
            string dir = ws.File("work"), log = ws.File("warnings.log");
            task.SetSolidWorks(ref app);
            task.SetUpdatingDirectory(ref dir);
            task.SetUpdateWarningFilePath(ref log);
            task.SetUpdateLatestOnly(ref latestOnly);
            task.SetUseOldModTimes(ref oldTimes);
            task.SetDoReOpenCheck(ref reOpen);
            return task;
        }

        /// <summary>
        /// Asserts that the login succeeded before updating, because UpdateDocument depends on the
        /// open admin connection. The result is true on success and null when the document cannot
        /// be fetched.
        /// </summary>
        static object Update(clsPdmwUpdate task, string name, out string error)
        {
            error = null;
            Assert.True(task.InitPDMWorksAdminConnection(ref error), error);
            return task.UpdateDocument(name, ref error);
        }

        [Fact]
        public void Admin_login_locks_the_vault_for_the_admin()
        {
            string error = null;
            Assert.True(Task().InitPDMWorksAdminConnection(ref error), error);
            // The lock file holds the name of the user who locked the vault.
            Assert.Equal("admin", ws.Read("vault/lock"));
        }

        [Fact]
        public void Login_fails_without_credentials_and_for_a_user_not_admin()
        {
            string error = null;
            // With the key gone, the login fails with "Login to Vault Failed2". A user without the
            // admin flag then fails with "User Not Admin". Neither failure leaves a lock.
            Registry.CurrentUser.DeleteSubKeyTree(LoginKey, false);
            Assert.False(Task().InitPDMWorksAdminConnection(ref error));
            Assert.Equal("Login to Vault Failed2", error);
            Login("viewer");
            Assert.False(Task().InitPDMWorksAdminConnection(ref error));
            Assert.Equal("User Not Admin", error);
            Assert.False(File.Exists(ws.File("vault/lock")));
        }

        [Fact]
        public void Update_replaces_the_latest_revision_rebuilt_with_its_sheets_imaged_then_skips_it()
        {
            Assert.Equal(true, Update(Task(), "plate.SLDDRW", out string error));
            Assert.Equal("", error);
            // Only revision B, the latest, is rebuilt to 33000 and given a new time. Revision A
            // keeps 31000.
            Assert.Contains("version=33000", ws.Read("vault/B/plate.SLDDRW"));
            Assert.True(File.GetLastWriteTime(ws.File("vault/B/plate.SLDDRW")) > Old);
            Assert.Contains("version=31000", ws.Read("vault/A/plate.SLDDRW"));
            // The revision comment records the revision letter and the running version string.
            Assert.Contains("comment=plate.SLDDRW|B|File Revision (B) SolidWorks Version (33.1.0)", ws.Read("vault/vault.txt"));
            Assert.True(File.Exists(ws.File("work/bracket.SLDPRT")));
            // The referenced part is copied into the work folder, and one image is written per
            // sheet: revision B's two sheets give plate__1 and plate__2.
            Assert.True(File.Exists(ws.File("work/plate__1.BMP")) && File.Exists(ws.File("work/plate__2.BMP")));
            Assert.False(File.Exists(ws.File("vault/lock")));

            string vault = ws.Read("vault/vault.txt");
            // A second run finds revision B already current. It logs a skip line and leaves the
            // vault index byte-for-byte unchanged.
            Assert.Equal(true, Update(Task(), "plate.SLDDRW", out error));
            Assert.Contains("Skipping file: plate.SLDDRW Revision: B. Already Up To Date", ws.Read("warnings.log"));
            Assert.Equal(vault, ws.Read("vault/vault.txt"));
        }

        [Fact]
        public void Update_of_every_revision_replaces_each_keeping_old_times_when_asked()
        {
            // With latestOnly off, both A and B are rebuilt. With oldTimes on, each keeps exactly
            // the Old time.
            Assert.Equal(true, Update(Task(latestOnly: false, oldTimes: true, reOpen: true), "plate.SLDDRW", out string error));
            Assert.Equal("", error);
            foreach (string rev in new[] { "A", "B" })
            {
                Assert.Contains("version=33000", ws.Read("vault/" + rev + "/plate.SLDDRW"));
                Assert.Equal(Old, File.GetLastWriteTime(ws.File("vault/" + rev + "/plate.SLDDRW")));
                Assert.Contains("comment=plate.SLDDRW|" + rev + "|File Revision (" + rev + ")", ws.Read("vault/vault.txt"));
            }
        }

        [Fact]
        public void Update_of_a_document_missing_from_the_vault_fails_and_unlocks()
        {
            // A name missing from the vault returns null with a retrieval message, and the lock
            // must still be released.
            Assert.Null(Update(Task(), "missing.SLDPRT", out string error));
            Assert.Equal("Error Retrieving Document From Vault", error);
            Assert.False(File.Exists(ws.File("vault/lock")));
        }

        [Fact]
        public void Running_version_and_vault_ports_are_known()
        {
            clsPdmwUpdate task = Task();
            Assert.True(task.GetSolidWorksVersion());
            // The expected data and request ports are 30000 and 40000.
            Assert.Equal(30000L, task.GetDataPort(ws.App));
            Assert.Equal(40000L, task.GetRequestPort(ws.App));
        }
    }
}
