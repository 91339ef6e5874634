// Stand-in for the Flash player plug-in (pumpkin.display): the display list with blank placeholder art. Not the real plug-in.
using System.Collections.Generic;
using UnityEngine;
using pumpkin.events;
using pumpkin.text;

namespace pumpkin.display
{
    public class DisplayObject : EventDispatcher
    {
        private string objectName = "";

        public float x;
        public float y;
        public float alpha = 1;
        public float scaleX = 1;
        public float scaleY = 1;
        public float rotation;
        public bool visible = true;
        public bool mouseEnabled = true;

        public string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public DisplayObjectContainer parent { get; internal set; }

        // The art is missing, so there is nothing to measure.
        public float height
        {
            get { return 0; }
        }

        // Adds this object's and its parents' positions; scale and rotation are ignored.
        public Vector2 localToGlobal(Vector2 point)
        {
            for (DisplayObject d = this; d != null; d = d.parent)
            {
                point.x += d.x;
                point.y += d.y;
            }
            return point;
        }

        // The name shown by the host: the object's name, or the class part of its class path if unnamed.
        internal virtual string DisplayName
        {
            get { return objectName; }
        }
    }

    public class DisplayObjectContainer : DisplayObject
    {
        private readonly List<DisplayObject> children = new List<DisplayObject>();

        public bool mouseChildrenEnabled = true;

        public int numChildren
        {
            get { return children.Count; }
        }

        internal List<DisplayObject> Children
        {
            get { return children; }
        }

        public DisplayObject addChild(DisplayObject child)
        {
            return addChildAt(child, children.Count);
        }

        // An index past the end puts the child on top.
        public DisplayObject addChildAt(DisplayObject child, int index)
        {
            if (child.parent != null)
            {
                child.parent.removeChild(child);
            }
            index = System.Math.Max(0, System.Math.Min(index, children.Count));
            children.Insert(index, child);
            child.parent = this;
            return child;
        }

        // Removing null or an object that is not a child does nothing.
        public DisplayObject removeChild(DisplayObject child)
        {
            if (child != null && children.Remove(child))
            {
                child.parent = null;
            }
            return child;
        }

        public T getChildAt<T>(int index) where T : DisplayObject
        {
            return children[index] as T;
        }

        public DisplayObject getChildByName(string childName)
        {
            return getChildByName<DisplayObject>(childName);
        }

        // The placeholder art has no children of its own: a child asked for by name is made blank
        // the first time (a text field if asked as one, else a clip) and kept.
        public T getChildByName<T>(string childName) where T : DisplayObject
        {
            foreach (DisplayObject child in children)
            {
                if (child.name == childName && child is T)
                {
                    return (T)child;
                }
            }
            DisplayObject made;
            if (typeof(T) == typeof(TextField))
            {
                made = new TextField();
            }
            else
            {
                made = new MovieClip();
            }
            made.name = childName;
            addChild(made);
            return made as T;
        }
    }

    public class Sprite : DisplayObjectContainer
    {
        private readonly Graphics spriteGraphics = new Graphics();

        public Graphics graphics
        {
            get { return spriteGraphics; }
        }
    }

    // The drawing operations of a sprite's art; blank art has none.
    public class Graphics
    {
        public List<GraphicsDrawOP> drawOPs = new List<GraphicsDrawOP>();
    }

    public class GraphicsDrawOP
    {
        public Material material;
        public Rect drawSrcRect;
    }
}
