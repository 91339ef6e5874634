// Stand-in for the Flash player plug-in (pumpkin.display.MovieClip, pumpkin.swf): blank placeholder clips with a made-up timeline. Not the real plug-in.
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.swf;

namespace pumpkin.swf
{
    public class MovieClipPlayer
    {
        public delegate void FrameCallback(CEvent e);
    }
}

namespace pumpkin.display
{
    // The art of a clip is missing, so its timeline is made up from the way the code uses it:
    // once any label is used, the clip has "start" first, every other label used in the order
    // first used, and "end" last, each label LabelLength frames long. "end" comes after every
    // numbered frame asked for. A clip whose code uses no label has just its numbered frames.
    // A clip the code never moves plays once on its own, as a Flash clip without a stop() does,
    // over UnmovedLength frames (or its labels, if the code only hangs scripts on them).
    // Frames count from 1, as in Flash.
    public class MovieClip : Sprite
    {
        private const int LabelLength = 5;
        private const int UnmovedLength = 60;

        private readonly string classPath = "";
        private readonly List<string> middleLabels = new List<string>();
        private readonly Dictionary<string, MovieClipPlayer.FrameCallback> frameScripts = new Dictionary<string, MovieClipPlayer.FrameCallback>();
        private bool hasLabels;
        private int highestNumberedFrame = 1;
        private int frame = 1;
        private int direction = 1;
        private bool playing = true;
        private bool moved;

        public MovieClip()
        {
        }

        // classPath is "file.swf:ClassName"; the clip is a blank placeholder of that class.
        public MovieClip(string classPath)
        {
            this.classPath = classPath ?? "";
        }

        public int currentFrame
        {
            get { return frame; }
        }

        // The label in force at the current frame, or "" on a clip that has no labels.
        public string currentLabel
        {
            get
            {
                string label = "";
                foreach (string candidate in AllLabels())
                {
                    if (LabelFrame(candidate) <= frame)
                    {
                        label = candidate;
                    }
                }
                return label;
            }
        }

        internal bool IsPlaying
        {
            get { return playing; }
        }

        internal override string DisplayName
        {
            get
            {
                if (name != "")
                {
                    return name;
                }
                int colon = classPath.LastIndexOf(':');
                return colon >= 0 ? classPath.Substring(colon + 1) : classPath;
            }
        }

        public int getFrameLabel(string label)
        {
            return FrameOf(label);
        }

        // One script per label; a later one replaces the earlier.
        public void addFrameScript(string label, MovieClipPlayer.FrameCallback callback)
        {
            FrameOf(label);
            frameScripts[label] = callback;
        }

        public void gotoAndStop(string label)
        {
            frame = FrameOf(label);
            stop();
        }

        public void gotoAndStop(int frameNumber)
        {
            frame = NumberedFrame(frameNumber);
            stop();
        }

        // A goto runs no frame script on the frame it lands on; playing on runs the scripts of
        // the labelled frames reached after it.
        public void gotoAndPlay(string label)
        {
            frame = FrameOf(label);
            play();
        }

        public void gotoAndPlay(int frameNumber)
        {
            frame = NumberedFrame(frameNumber);
            play();
        }

        public void play()
        {
            playing = moved = true;
            direction = 1;
        }

        public void playBackwards()
        {
            playing = moved = true;
            direction = -1;
        }

        public void stop()
        {
            playing = false;
            moved = true;
        }

        // One rendered frame: a playing clip moves one frame, stops when it reaches either end,
        // and runs the script of the label starting at the frame it reached. The script may move
        // or restart the clip.
        internal void Advance()
        {
            if (!playing)
            {
                return;
            }
            int next = frame + direction;
            if (next < 1 || next > TotalFrames)
            {
                playing = false;
                return;
            }
            frame = next;
            if (frame == 1 || frame == TotalFrames)
            {
                playing = false;
            }
            string label = currentLabel;
            MovieClipPlayer.FrameCallback callback;
            if (LabelFrame(label) == frame && frameScripts.TryGetValue(label, out callback) && callback != null)
            {
                CEvent e = new CEvent("enterFrame");
                e.currentTarget = this;
                callback(e);
            }
        }

        private int TotalFrames
        {
            get { return hasLabels ? EndFrame + LabelLength - 1 : moved ? highestNumberedFrame : System.Math.Max(highestNumberedFrame, UnmovedLength); }
        }

        private int EndFrame
        {
            get { return System.Math.Max(1 + LabelLength * (middleLabels.Count + 1), highestNumberedFrame + 1); }
        }

        private IEnumerable<string> AllLabels()
        {
            if (!hasLabels)
            {
                yield break;
            }
            yield return "start";
            foreach (string label in middleLabels)
            {
                yield return label;
            }
            yield return "end";
        }

        private int LabelFrame(string label)
        {
            if (label == "start")
            {
                return 1;
            }
            if (label == "end")
            {
                return EndFrame;
            }
            return 1 + LabelLength * (middleLabels.IndexOf(label) + 1);
        }

        // The first frame of a label, adding the label (before "end") the first time it is used.
        // A clip standing in "end" keeps its place in "end" when "end" moves on.
        private int FrameOf(string label)
        {
            label = label ?? "";
            hasLabels = true;
            if (label != "start" && label != "end" && !middleLabels.Contains(label))
            {
                int oldEnd = EndFrame;
                middleLabels.Add(label);
                if (frame >= oldEnd)
                {
                    frame += EndFrame - oldEnd;
                }
            }
            return LabelFrame(label);
        }

        private int NumberedFrame(int frameNumber)
        {
            frameNumber = System.Math.Max(1, frameNumber);
            highestNumberedFrame = System.Math.Max(highestNumberedFrame, frameNumber);
            return frameNumber;
        }
    }
}
