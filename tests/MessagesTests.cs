/*
 * Checks the Messages queue. Static requests are polled each cycle and dynamic ones are sent once,
 * and LoadRequests moves them into Requests. The tests show that adding or removing a static
 * request takes effect only at the next LoadRequests call, and that adds from another thread
 * during loading are neither lost nor doubled. They also check that ParseResponses strips the
 * frames and joins the parts of a split read.
 */
using System.Linq;
using System.Threading.Tasks;
using HRR.Model.Communication;
using Xunit;

namespace HRR.Tests
{
    public class MessagesTests
    {
        [Fact]
        public void StaticRequestIsQueuedOnceAndLeavesAtTheNextLoadAfterItsRemoval()
        {
            var messages = new Messages();

            messages.AddStaticRequest(Request.RequestType.ReadProcessData);
            messages.LoadRequests();
            // A second add of a type already in the static list is expected to leave one entry,
            // and after two loads Requests holds two requests, all static.
            messages.AddStaticRequest(Request.RequestType.ReadProcessData);
            messages.LoadRequests();

            Assert.Equal(2, messages.Requests.Count);
            Assert.All(messages.Requests, m => Assert.True(m.Static));

            // Removal waits for the next load: Requests keeps its two requests until LoadRequests
            // runs without the type.
            messages.RemoveStaticRequest(Request.RequestType.ReadProcessData);
            Assert.Equal(2, messages.Requests.Count);
            messages.LoadRequests();
            Assert.Empty(messages.Requests);
        }

        [Fact]
        public void StaticRequestRemovedAndAddedAgainBeforeTheNextLoadStaysPolled()
        {
            var messages = new Messages();
            messages.AddStaticRequest(Request.RequestType.ReadReceivedCustomerCommunication);
            messages.LoadRequests();

            // Removing and re-adding before a load leaves the type polled, so the load still
            // queues its six requests.
            messages.RemoveStaticRequest(Request.RequestType.ReadReceivedCustomerCommunication);
            messages.AddStaticRequest(Request.RequestType.ReadReceivedCustomerCommunication);
            messages.LoadRequests();

            Assert.Equal(6, messages.Requests.Count);
        }

        [Fact]
        public async Task RequestsAddedWhileACycleLoadsThemAreAllLoadedOnce()
        {
            var messages = new Messages();
            // A second thread adds 100000 dynamic requests while this thread keeps loading, so
            // adds and loads interleave.
            var adding = Task.Run(() =>
            {
                for (int i = 0; i < 100000; i++)
                    messages.AddDynamicRequest(Request.RequestType.SetOperationRequest, "0001");
            });
            while (!adding.IsCompleted)
                messages.LoadRequests();

            await adding;
            // A final load picks up whatever was added after the last load inside the loop.
            messages.LoadRequests();

            Assert.Equal(100000, messages.Requests.Count);
        }

        [Fact]
        public void DynamicReadReusesThePrebuiltFramesAndWritesAreBuiltFromTheContent()
        {
            var messages = new Messages();

            // ReadSettings is expected to use the frames built for its 80 registers at 8600, while
            // SetOperationRequest is framed from the value 0001 at 8C04.
            messages.AddDynamicRequest(Request.RequestType.ReadSettings);
            messages.AddDynamicRequest(Request.RequestType.SetOperationRequest, "0001");
            messages.LoadRequests();

            var reads = messages.Requests.Where(m => m.Type == Request.RequestType.ReadSettings).Select(m => m.Content);
            Assert.Equal(MessageParser.BuildRequests(MessageParser.RegisterOperations.ReadMultiple, "8600", 80), reads);
            Assert.Equal(":65068C04000104", messages.Requests.Last().Content);
            Assert.DoesNotContain(messages.Requests, m => m.Static);
        }

        [Fact]
        public void ParseResponsesStripsTheFramesAndJoinsTheOnesOfASplitReadInOrder()
        {
            var messages = new Messages();
            // Removing ':650410' and 'XX' leaves 0000 to 0008, and the second part adds 0009 and
            // 000A; the first part's data runs past its byte count, which stripping ignores.
            messages.Responses.Add(new Message { Type = Request.RequestType.ReadOperationTimes, Content = ":6504100000000100020003000400050006000700" + "08XX" });
            messages.Responses.Add(new Message { Type = Request.RequestType.ReadAlarmStatus, Content = ":65040400AA00BBXX" });
            // The second part of the split ReadOperationTimes read arrives after a response of
            // another type, yet is joined to the first part.
            messages.Responses.Add(new Message { Type = Request.RequestType.ReadOperationTimes, Content = ":650404000900" + "0AXX" });

            messages.ParseResponses();

            // The split read counts once, in the place of its first part.
            Assert.Equal(2, messages.Responses.Count);
            Assert.Equal("0000000100020003000400050006000700080009000A", messages.Responses[0].Content);
            Assert.Equal("00AA00BB", messages.Responses[1].Content);
        }
    }
}
