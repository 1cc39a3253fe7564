/*
 * Checks that emitSearch calls every handler added to onEventSearch, in the order they were added,
 * and that emitPageMy reaches none of them.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Xunit;

namespace DallaZa.Tests
{
    public class EventMgrTests
    {
        [Fact]
        public void EmitReachesEveryHandlerOfItsEventOnly()
        {
            var events = new EventMgr();
            var received = new List<string>();
            events.onEventSearch += keyword => received.Add("a:" + keyword);
            events.onEventSearch += keyword => received.Add("b:" + keyword);

            events.emitPageMy("p1");
            events.emitSearch("comfy");

            Assert.Equal(new[] { "a:comfy", "b:comfy" }, received);
        }
    }
}
