// Stand-in for the CAD system's motion studies (not the real product): the manager a document's
// extension hands out, its studies ("motionstudy=name" items) and their AVI parameters. Saving a
// study to AVI writes a text rendering of the document with the study, the parameters and the
// size and place of the document's view.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public class StandInMotionStudyManager : LateBound
    {
        readonly ModelDocument doc;

        internal StandInMotionStudyManager(ModelDocument doc)
        {
            this.doc = doc;
        }

        public string[] GetMotionStudyNames()
        {
            return doc.Values("motionstudy").ToArray();
        }

        public object GetMotionStudy(string name)
        {
            return GetMotionStudyNames().Contains(name) ? new StandInMotionStudy(doc, name) : null;
        }

        public bool ActivateMotionStudy(string name)
        {
            return GetMotionStudyNames().Contains(name);
        }

        public object CreateAVIParameter()
        {
            return new StandInAviParameter();
        }
    }

    public class StandInAviParameter : LateBound
    {
        public int ImageSize { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int RendererType { get; set; }
        public int OutputType { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public bool SaveEntireAnimation { get; set; }
        public double FramePerSecond { get; set; }
    }

    public class StandInMotionStudy : LateBound
    {
        readonly ModelDocument doc;
        readonly string name;

        internal StandInMotionStudy(ModelDocument doc, string name)
        {
            this.doc = doc;
            this.name = name;
        }

        public bool SaveToAVI(string fileName, object parameters)
        {
            StandInAviParameter p = (StandInAviParameter)parameters;
            IModelView view = doc.ActiveView;
            string extra = string.Join(Environment.NewLine, "motionstudy=" + name,
                string.Format(CultureInfo.InvariantCulture, "avi={0}x{1}|{2} fps|{3}-{4}|entire {5}|output {6}", p.ScreenWidth, p.ScreenHeight, p.FramePerSecond, p.StartTime, p.EndTime, p.SaveEntireAnimation, p.OutputType),
                "frame=" + view.FrameWidth + "x" + view.FrameHeight + "+" + view.FrameLeft + "+" + view.FrameTop);
            File.WriteAllText(doc.Session.FullPath(fileName), doc.Rendering("AVI", extra));
            return true;
        }

        /// <summary>The stand-in renders at once, so it is never still playing.</summary>
        public bool IsPlaying()
        {
            return false;
        }
    }
}
