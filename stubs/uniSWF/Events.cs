// Stand-in for the Flash player plug-in (pumpkin.events): events, listeners and mouse event names. Not the real plug-in.
using System.Collections.Generic;

namespace pumpkin.events
{
    public class CEvent
    {
        public string type;
        public object target;
        public object currentTarget;
        // Mouse events travel from the target up through its parents.
        public bool bubbles;

        public CEvent(string type)
        {
            this.type = type;
        }
    }

    public class MouseEvent : CEvent
    {
        public const string CLICK = "click";
        public const string MOUSE_DOWN = "mouseDown";
        public const string MOUSE_UP = "mouseUp";
        public const string MOUSE_ENTER = "mouseEnter";
        public const string MOUSE_LEAVE = "mouseLeave";

        public MouseEvent(string type) : base(type)
        {
            bubbles = true;
        }
    }

    public class EventDispatcher
    {
        public delegate void EventCallback(CEvent e);

        private readonly Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

        // The dispatcher a bubbling event goes to next; display objects answer their parent.
        protected virtual EventDispatcher BubbleParent
        {
            get { return null; }
        }

        public void addEventListener(string type, EventCallback callback)
        {
            List<EventCallback> list;
            if (!listeners.TryGetValue(type, out list))
            {
                list = new List<EventCallback>();
                listeners[type] = list;
            }
            // As in Flash, the same listener is registered only once.
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        public bool hasEventListener(string type)
        {
            List<EventCallback> list;
            return listeners.TryGetValue(type, out list) && list.Count > 0;
        }

        public void removeAllEventListeners(string type)
        {
            listeners.Remove(type);
        }

        // Calls the listeners of this dispatcher and, for a bubbling event, of each parent in turn.
        // The path is fixed before the first call, so a listener that moves the object changes nothing.
        public void dispatchEvent(CEvent e)
        {
            if (e.target == null)
            {
                e.target = this;
            }
            List<EventDispatcher> path = new List<EventDispatcher>();
            for (EventDispatcher d = this; d != null; d = e.bubbles ? d.BubbleParent : null)
            {
                path.Add(d);
            }
            foreach (EventDispatcher d in path)
            {
                List<EventCallback> list;
                if (!d.listeners.TryGetValue(e.type, out list))
                {
                    continue;
                }
                e.currentTarget = d;
                foreach (EventCallback callback in list.ToArray())
                {
                    callback(e);
                }
            }
        }
    }
}
