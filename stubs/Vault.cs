// Stand-in for the document vault server (not the real product): its connection object behind the
// ProgId "PDMWorks.PDMWConnection" and the internal interface the update task casts it to. The
// vault is a folder ($VAULT_STANDIN_FOLDER, else vaultStandIn in the temp folder): "vault.txt"
// lists the computer it answers as, its users, the revisions of each document (oldest first) and
// their references; "<revision>/<name>" holds each revision's file. README.md shows the layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace Interop.PDMWorksInternal
{
    public interface IPDMWConnectionInternal
    {
        int ReplaceFile(string path, string comment, string revision, int oldDates);
        void LockServerForUser(string user);
        void UnlockServerForUser();
    }
}

namespace PDMWorks
{
    [ProgId("PDMWorks.PDMWConnection")]
    public class PDMWConnection : LateBound, Interop.PDMWorksInternal.IPDMWConnectionInternal
    {
        string folder;

        /// <summary>A path as the callers build it ("folder" + "\\" + "name") names a file here too.</summary>
        internal static string Local(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        internal string Folder
        {
            get
            {
                if (folder == null) throw new COMException("Not logged in to the vault.");
                return folder;
            }
        }

        /// <summary>The '|'-separated fields of every "key=" line of vault.txt.</summary>
        internal IEnumerable<string[]> Lines(string key)
        {
            return File.ReadAllLines(Path.Combine(Folder, "vault.txt")).Where(l => l.StartsWith(key + "="))
                .Select(l => l.Substring(key.Length + 1).Split('|'));
        }

        public void Login(string user, string password, string computer, long requestPort, long dataPort)
        {
            string path = Environment.GetEnvironmentVariable("VAULT_STANDIN_FOLDER") ?? Path.Combine(Path.GetTempPath(), "vaultStandIn");
            if (!File.Exists(Path.Combine(path, "vault.txt"))) throw new COMException("No vault at " + path + ".");
            folder = path;
            string locker = File.Exists(Path.Combine(path, "lock")) ? File.ReadAllText(Path.Combine(path, "lock")) : user;
            if (Lines("computer").Any(f => string.Equals(f[0], computer, StringComparison.OrdinalIgnoreCase))
                && Lines("user").Any(f => f[0] == user && f.Length > 1 && f[1] == password) && locker == user) return;
            folder = null;
            throw new COMException("Login of '" + user + "' to the vault on '" + computer + "' refused.");
        }

        public void Logout()
        {
            folder = null;
        }

        public VaultUsers Users
        {
            get { return new VaultUsers(this); }
        }

        /// <summary>The latest revision of a document, or null when the vault has none.</summary>
        public VaultDocument GetSpecificDocument(string name)
        {
            return Revisions(name).LastOrDefault();
        }

        public VaultDocument GetSpecificDocument(string name, string revision)
        {
            return Revisions(name).FirstOrDefault(d => d.Revision == revision);
        }

        internal List<VaultDocument> Revisions(string name)
        {
            return Lines("document").Where(f => string.Equals(f[0], name, StringComparison.OrdinalIgnoreCase))
                .Select(f => new VaultDocument(this, f[0], f.Length > 1 ? f[1] : "", f.Length > 2 ? f[2] : "")).ToList();
        }

        /// <summary>
        /// Stores the file as the content of its document's revision and records the comment; with
        /// oldDates the stored file keeps its former modification time. 0 on success.
        /// </summary>
        public int ReplaceFile(string path, string comment, string revision, int oldDates)
        {
            path = Local(path);
            VaultDocument document = GetSpecificDocument(Path.GetFileName(path), revision);
            if (document == null || !File.Exists(path)) return 1;
            DateTime old = File.Exists(document.Content) ? File.GetLastWriteTime(document.Content) : DateTime.Now;
            Directory.CreateDirectory(Path.GetDirectoryName(document.Content));
            File.Copy(path, document.Content, true);
            File.SetLastWriteTime(document.Content, oldDates != 0 ? old : DateTime.Now);
            File.AppendAllText(Path.Combine(Folder, "vault.txt"), "comment=" + document.Name + "|" + revision + "|" + comment + Environment.NewLine);
            return 0;
        }

        /// <summary>While the server is locked for a user, no other user can log in.</summary>
        public void LockServerForUser(string user)
        {
            File.WriteAllText(Path.Combine(Folder, "lock"), user);
        }

        public void UnlockServerForUser()
        {
            File.Delete(Path.Combine(Folder, "lock"));
        }
    }

    public class VaultUsers : LateBound
    {
        readonly PDMWConnection connection;

        internal VaultUsers(PDMWConnection connection)
        {
            this.connection = connection;
        }

        public VaultUser Item(string name)
        {
            string[] fields = connection.Lines("user").FirstOrDefault(f => f[0] == name);
            if (fields == null) throw new COMException("No vault user '" + name + "'.");
            return new VaultUser { IsAdmin = fields.Length > 2 && fields[2] == "1" };
        }
    }

    public class VaultUser : LateBound
    {
        public bool IsAdmin { get; set; }
    }

    public class VaultReference : LateBound
    {
        public string Name { get; set; }
        public string Revision { get; set; }
    }

    /// <summary>One revision of a document in the vault.</summary>
    public class VaultDocument : LateBound
    {
        readonly PDMWConnection connection;

        internal VaultDocument(PDMWConnection connection, string name, string revision, string project)
        {
            this.connection = connection;
            Name = name;
            Revision = revision;
            Project = project;
        }

        public string Name { get; private set; }
        public string Revision { get; private set; }
        public string Project { get; private set; }

        internal string Content
        {
            get { return Path.Combine(connection.Folder, Revision, Name); }
        }

        /// <summary>The file's size; 0 when the vault holds no file for this revision.</summary>
        public long Size
        {
            get { return File.Exists(Content) ? new FileInfo(Content).Length : 0; }
        }

        /// <summary>The file version its "version=" line names, -1 when it names none.</summary>
        public int SolidWorksVersion
        {
            get
            {
                string line = File.Exists(Content) ? File.ReadAllLines(Content).FirstOrDefault(l => l.StartsWith("version=")) : null;
                int version;
                return line != null && int.TryParse(line.Substring(8), out version) ? version : -1;
            }
        }

        public object[] Revisions
        {
            get { return connection.Revisions(Name).ToArray<object>(); }
        }

        public List<VaultReference> References
        {
            get
            {
                return connection.Lines("reference").Where(f => f.Length > 3 && string.Equals(f[0], Name, StringComparison.OrdinalIgnoreCase) && f[1] == Revision)
                    .Select(f => new VaultReference { Name = f[2], Revision = f[3] }).ToList();
            }
        }

        /// <summary>Writes this revision's file into the folder under its own name.</summary>
        public void Save(string folder)
        {
            folder = PDMWConnection.Local(folder);
            Directory.CreateDirectory(folder);
            File.Copy(Content, Path.Combine(folder, Name), true);
        }
    }
}
