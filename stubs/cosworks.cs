// Stand-in for the CAD system's simulation add-in (not the real product): only the types and
// members the project calls. The studies are the active document's "study=name|solver" items;
// running one records "studyresult=name|solver" in the document, saved with it.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace SolidWorks.Interop.cosworks
{
    public class CwAddincallback : LateBound
    {
        internal CwAddincallback(Session session)
        {
            CosmosWorks = new CosmosWorks(session);
        }

        public CosmosWorks CosmosWorks { get; private set; }
    }

    public class CosmosWorks : LateBound
    {
        readonly Session session;

        internal CosmosWorks(Session session)
        {
            this.session = session;
        }

        public CWModelDoc ActiveDoc
        {
            get { return session.Active == null ? null : new CWModelDoc(session.Active); }
        }
    }

    public class CWModelDoc : LateBound
    {
        internal CWModelDoc(ModelDocument doc)
        {
            StudyManager = new CWStudyManager(doc);
        }

        public CWStudyManager StudyManager { get; private set; }
    }

    public class CWStudyManager : LateBound
    {
        readonly ModelDocument doc;

        internal CWStudyManager(ModelDocument doc)
        {
            this.doc = doc;
            RunSpecifiedStudyOptions = new CWRunSpecStudiesRunMeshOptions();
        }

        public CWRunSpecStudiesRunMeshOptions RunSpecifiedStudyOptions { get; private set; }

        List<Item> Studies()
        {
            return doc.Items.Where(i => i.Key == "study").ToList();
        }

        public int StudyCount
        {
            get { return Studies().Count; }
        }

        public CWStudy GetStudy(int index)
        {
            // Any index from 0 to StudyCount - 1 gives a new, empty CWStudy that is not tied to
            // the study at that index, and any other index gives null. The real add-in returns the
            // study object at that index, with its name and settings.
            return index >= 0 && index < StudyCount ? new CWStudy() : null;
        }

        void Run(string name, string solver)
        {
            doc.Items.RemoveAll(i => i.Key == "studyresult" && i.Field(0) == name);
            doc.Items.Add(new Item("studyresult", name + "|" + solver));
        }

        /// <summary>Runs every study with its own solver.</summary>
        public void RunAllStudies(out int count)
        {
            List<Item> studies = Studies();
            studies.ForEach(s => Run(s.Field(0), s.Field(1)));
            count = studies.Count;
        }

        /// <summary>Runs the studies named in RunSpecifiedStudyOptions that the document has.</summary>
        public void RunSpecifiedStudyByName(out int count)
        {
            List<Tuple<string, int>> studies = RunSpecifiedStudyOptions.Studies.Where(o => Studies().Any(s => s.Field(0) == o.Item1)).ToList();
            studies.ForEach(o => Run(o.Item1, o.Item2.ToString()));
            count = studies.Count;
        }
    }

    public class CWRunSpecStudiesRunMeshOptions : LateBound
    {
        internal readonly List<Tuple<string, int>> Studies = new List<Tuple<string, int>>();

        public void AddStudyOption(string name, int solverType)
        {
            Studies.Add(Tuple.Create(name, solverType));
        }
    }

    public class CWStudy : LateBound { }

    // Declared by the project but not called.
    public class CWBeamManager { }
    public class CWBeamBody { }
    public class CWJoints { }
    public class CWMesh { }
    public class CWMeshControl { }
}
