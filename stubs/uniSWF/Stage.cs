// Stand-in for the Flash player plug-in (pumpkin.display): the stage, the overlay camera behaviour that runs it each frame, and the host's mouse and print calls. Not the real plug-in.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using pumpkin.events;
using pumpkin.text;

namespace pumpkin.display
{
    public class Stage : DisplayObjectContainer
    {
        // The object the pointer was last over; it gets MOUSE_LEAVE when another object is clicked.
        private DisplayObject hovered;

        // One rendered frame: every clip on the stage that is playing moves once. Clips that start
        // playing or join the stage during this pass wait for the next frame; clips taken off the
        // stage during it stop moving.
        public void AdvanceFrame()
        {
            List<MovieClip> clips = new List<MovieClip>();
            CollectPlaying(this, clips);
            foreach (MovieClip clip in clips)
            {
                if (IsOnStage(clip))
                {
                    clip.Advance();
                }
            }
        }

        // Host: "NAME" or "NAME/CHILD/...". NAME is the first object of that name found depth-first
        // through the visible objects of the stage; each CHILD is then found the same way under
        // the object before it. Unnamed clips go by the class part of their class path.
        public DisplayObject FindVisible(string path)
        {
            DisplayObject found = this;
            foreach (string part in path.Split('/'))
            {
                DisplayObjectContainer container = found as DisplayObjectContainer;
                found = container == null ? null : FindVisibleUnder(container, part);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }

        // Host: a mouse click on the object at that path: MOUSE_ENTER, MOUSE_DOWN, MOUSE_UP, CLICK,
        // each bubbling up through the parents. The pointer stays over the object afterwards.
        // False when nothing visible is found there, when the object has mouse events off, or when
        // a parent keeps mouse events from its children.
        public bool Click(string path)
        {
            DisplayObject target = FindVisible(path);
            if (target == null || !target.mouseEnabled)
            {
                return false;
            }
            for (DisplayObjectContainer p = target.parent; p != null; p = p.parent)
            {
                if (!p.mouseChildrenEnabled)
                {
                    return false;
                }
            }
            if (hovered != null && hovered != target && IsOnStage(hovered))
            {
                Send(hovered, MouseEvent.MOUSE_LEAVE);
            }
            hovered = target;
            Send(target, MouseEvent.MOUSE_ENTER);
            Send(target, MouseEvent.MOUSE_DOWN);
            Send(target, MouseEvent.MOUSE_UP);
            Send(target, MouseEvent.CLICK);
            return true;
        }

        // Host: the visible display tree, one line per object, indented two spaces per level:
        // a clip as `name [label]` (or `name [frame N]` when it has no labels), a text field as
        // `name "text"`.
        public string Print()
        {
            StringBuilder text = new StringBuilder();
            PrintChildren(this, 0, text);
            return text.ToString();
        }

        // A mouse event travels from the target up through its parents; the path is fixed before the
        // first listener runs, so a listener that moves the object changes nothing.
        private static void Send(DisplayObject target, string type)
        {
            CEvent e = new CEvent(type);
            List<DisplayObject> path = new List<DisplayObject>();
            for (DisplayObject d = target; d != null; d = d.parent)
            {
                path.Add(d);
            }
            foreach (DisplayObject d in path)
            {
                d.Notify(e);
            }
        }

        private bool IsOnStage(DisplayObject d)
        {
            while (d.parent != null)
            {
                d = d.parent;
            }
            return d == this;
        }

        private static void CollectPlaying(DisplayObjectContainer container, List<MovieClip> clips)
        {
            foreach (DisplayObject child in container.Children)
            {
                MovieClip clip = child as MovieClip;
                if (clip != null && clip.IsPlaying)
                {
                    clips.Add(clip);
                }
                DisplayObjectContainer inner = child as DisplayObjectContainer;
                if (inner != null)
                {
                    CollectPlaying(inner, clips);
                }
            }
        }

        private static DisplayObject FindVisibleUnder(DisplayObjectContainer container, string objectName)
        {
            foreach (DisplayObject child in container.Children)
            {
                if (!child.visible)
                {
                    continue;
                }
                if (child.DisplayName == objectName)
                {
                    return child;
                }
                DisplayObjectContainer inner = child as DisplayObjectContainer;
                DisplayObject found = inner == null ? null : FindVisibleUnder(inner, objectName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void PrintChildren(DisplayObjectContainer container, int depth, StringBuilder text)
        {
            foreach (DisplayObject child in container.Children)
            {
                if (!child.visible)
                {
                    continue;
                }
                text.Append(' ', depth * 2).Append(child.DisplayName);
                MovieClip clip = child as MovieClip;
                TextField field = child as TextField;
                if (clip != null)
                {
                    string label = clip.currentLabel;
                    text.Append(label != "" ? " [" + label + "]" : " [frame " + clip.currentFrame + "]");
                }
                else if (field != null)
                {
                    text.Append(" \"").Append(field.text).Append('"');
                }
                text.Append('\n');
                DisplayObjectContainer inner = child as DisplayObjectContainer;
                if (inner != null)
                {
                    PrintChildren(inner, depth + 1, text);
                }
            }
        }
    }

    // Put on the scene's UICamera object: keeps the stage and moves its playing clips once a frame.
    public class MovieClipOverlayCameraBehaviour : MonoBehaviour
    {
        public static string overlayCameraName;

        private static MovieClipOverlayCameraBehaviour current;
        private Stage stageRoot = new Stage();

        public static MovieClipOverlayCameraBehaviour instance
        {
            get { return current; }
        }

        public Stage stage
        {
            get { return stageRoot; }
        }

        void Awake()
        {
            current = this;
        }

        void LateUpdate()
        {
            stageRoot.AdvanceFrame();
        }
    }
}
