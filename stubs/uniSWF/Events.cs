// Stand-in for the Flash player plug-in (pumpkin.events): events, listeners and mouse event names. Not the real plug-in.
using System.Collections.Generic;

namespace pumpkin.events
{
    public class CEvent
    {
        public string type;
        public object currentTarget;

        public CEvent(string type)
        {
            this.type = type;
        }
    }

    public static class MouseEvent
    {
        public const string CLICK = "click";
        public const string MOUSE_DOWN = "mouseDown";
        public const string MOUSE_UP = "mouseUp";
        public const string MOUSE_ENTER = "mouseEnter";
        public const string MOUSE_LEAVE = "mouseLeave";
    }

    public class EventDispatcher
    {
        public delegate void EventCallback(CEvent e);

        private readonly Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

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

        // Calls the listeners of this dispatcher.
        internal void Notify(CEvent e)
        {
            List<EventCallback> list;
            if (listeners.TryGetValue(e.type, out list))
            {
                e.currentTarget = this;
                foreach (EventCallback callback in list.ToArray())
                {
                    callback(e);
                }
            }
        }
    }
}
