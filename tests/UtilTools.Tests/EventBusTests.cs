/*
 * Checks that EventBus.Dispatcher is one shared instance. It also checks that Emit passes its
 * arguments as an object array in the sender slot to every handler registered under the same name.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace UtilTools.Tests
{
    public class EventBusTests
    {
        [Fact]
        public void OnEmitOff()
        {
            var bus = EventBus.Dispatcher;
            Assert.Same(bus, EventBus.Dispatcher);

            var first = new List<object[]>();
            var second = new List<object[]>();
            EventHandler a = (sender, e) => first.Add((object[])sender);
            EventHandler b = (sender, e) => second.Add((object[])sender);
            bus.On("saved", a);
            bus.On("saved", b);

            bus.Emit("saved", 1, "x");
            Assert.Equal(new object[] { 1, "x" }, Assert.Single(first));
            Assert.Equal(new object[] { 1, "x" }, Assert.Single(second));

            // After Off, only the remaining handler runs; emitting a name with no handlers must
            // not throw.
            bus.Off("saved", a);
            bus.Emit("saved", 2);
            Assert.Single(first);
            Assert.Equal(2, second.Count);

            bus.Emit("nobody-listens", 3);
        }
    }
}
