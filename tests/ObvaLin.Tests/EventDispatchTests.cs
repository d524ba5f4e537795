/*
 * Checks that an event fired again from inside its own listener, or a dispatch made from inside a
 * handler, still reaches every listener and leaves the outer call's id, data and removals intact.
 */
using System.Collections.Generic;
using Xunit;

namespace ObvaLin.Tests
{
    public class EventDispatchTests
    {
        [Fact]
        public void AnEventFiredAgainFromAHandlerGivesEachListenerEachValue()
        {
            var changed = new Event<int>();
            var seen = new List<int>();
            changed.AddListener(value => { if (value == 1) changed.Fire(2); });
            changed.AddListener(seen.Add);
            changed.Fire(1);
            // Fire(1) makes the first listener fire 2, which reaches the second listener first;
            // the outer call then goes on, so the list holds 2 and then 1.
            Assert.Equal(new[] { 2, 1 }, seen);
        }

        [Fact]
        public void ADispatchFromACallbackLeavesTheOuterDispatchItsDataAndRemovals()
        {
            var events = new EventDispatcher<string>();
            var calls = new List<string>();
            EventHandler<string> later = (id, data) => calls.Add("later " + data);
            events.AddEventListener(0, (id, data) => { events.DispatchEvent(1, "inner"); events.RemoveEventListener(0, later); });
            events.AddEventListener(0, (id, data) => calls.Add(id + " " + data));
            events.AddEventListener(0, later);
            events.AddEventListener(1, (id, data) => calls.Add(id + " " + data));
            events.DispatchEvent(0, "outer");
            // The first handler removes later before its turn in the outer dispatch, so later
            // never runs, while the second handler still sees id 0 and "outer".
            Assert.Equal(new[] { "1 inner", "0 outer" }, calls);
        }
    }
}
