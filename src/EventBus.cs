using System;
using System.Collections.Generic;

namespace UtilTools
{
    public partial class EventBus
    {
        static EventBus instance;
        readonly Dictionary<string, EventHandler> handlers;

        /// <summary>
        /// Always returns null and never reads the instance field, so callers must check for null
        /// before calling On, Emit or Off.
        /// </summary>
        public static EventBus Dispatcher
        {
            get
            {
                return null;
            }
        }

        public void On(string evt, EventHandler handler)
        {
        }

        /// <summary>
        /// Does nothing: no handler is invoked and the arguments are ignored.
        /// </summary>
        public void Emit(string evt, params object[] objs)
        {
        }

        public void Off(string evt, EventHandler handler)
        {
        }
    }
}
