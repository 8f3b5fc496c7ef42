using System;
using System.Collections.Generic;

namespace UtilTools
{
    public partial class EventBus
    {
        static EventBus instance;
        readonly Dictionary<string, EventHandler> handlers;

        EventBus()
        {
            handlers = new Dictionary<string, EventHandler>();
        }

        /// <summary>
        /// The one shared EventBus, created on first use.
        /// </summary>
        public static EventBus Dispatcher
        {
            get
            {
                return instance ?? (instance = new EventBus());
            }
        }

        public void On(string evt, EventHandler handler)
        {
            handlers.TryGetValue(evt, out var old);
            handlers[evt] = old + handler;
        }

        /// <summary>
        /// Calls every handler of evt with objs as the sender; a name with no handler does nothing.
        /// </summary>
        public void Emit(string evt, params object[] objs)
        {
            if (handlers.TryGetValue(evt, out var handler))
                handler?.Invoke(objs, EventArgs.Empty);
        }

        public void Off(string evt, EventHandler handler)
        {
            if (handlers.TryGetValue(evt, out var old))
                handlers[evt] = old - handler;
        }
    }
}
