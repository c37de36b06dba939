/*
 * Keeps the request list for communication cycles and merges the replies. Add and Remove calls
 * only touch BufferedRequests and RemovableStaticRequests, under a lock on BufferedRequests.
 * LoadRequests, run before each cycle, applies the pending removals to Requests and then moves the
 * buffered messages in. Read frames are built once in the constructor and reused, while write
 * frames are built per call. After a cycle, ParseResponses joins replies of the same type into one
 * message.
 */
using HRR.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace HRR.Model.Communication
{
    internal class Messages : IHoldRequests, IProvideMessages
    {
        public List<Message> Requests { get; private set; } = new List<Message>();
        public List<Message> Responses { get; private set; } = new List<Message>();
        private Queue<Message> BufferedRequests { get; set; } = new Queue<Message>();
        /// <summary>
        /// Holds prebuilt frames for ReadMultiple types only, so AddStaticRequest with any other
        /// type throws on the lookup.
        /// </summary>
        private Dictionary<Request.RequestType, string[]> readRequests = new Dictionary<Request.RequestType, string[]>();
        /// <summary>
        /// Removals are deferred until LoadRequests holds the lock.
        /// </summary>
        private List<Request.RequestType> RemovableStaticRequests = new List<Request.RequestType>();

        public Messages()
        {
            GenerateReadRequests();
        }

        /// <summary>
        /// Called before each communication cycle. Pending removals are applied first, then
        /// buffered messages are moved over once no Add or Remove method holds the buffer.
        /// </summary>
        public void LoadRequests()
        {
            lock (BufferedRequests)
            {
                foreach (var type in RemovableStaticRequests)
                {
                    // Removes every message of that type, covering each frame the type produced.
                    Requests.RemoveAll(message => message.Type == type);
                }

                RemovableStaticRequests.Clear();

                while (BufferedRequests.Count != 0)
                {
                    Requests.Add(BufferedRequests.Dequeue());
                }
            }
        }
        public void AddStaticRequest(Request.RequestType type)
        {
            lock (BufferedRequests)
            {
                // If the static request is already in the list, it should not be added; a pending
                // removal of it is withdrawn instead, so that it stays in the list
                if (!RemovableStaticRequests.Remove(type) && !Requests.Exists(message => message.Type == type))
                {
                    // Enqueues one message per prebuilt frame, so a type built into several frames
                    // adds all of them.
                    foreach (string request in readRequests[type])
                    {
                        BufferedRequests.Enqueue(new Message
                        {
                            Type = type,
                            Content = request,
                            Static = true,
                        });
                    }
                }
            }
        }
        public void RemoveStaticRequest(Request.RequestType type)
        {
            lock (BufferedRequests)
            {
                // Duplicate entries do no harm, because LoadRequests removes the type on the first
                // pass and then clears this list.
                RemovableStaticRequests.Add(type);
            }
        }
        public void AddDynamicRequest(Request.RequestType type, string content = "")
        {
            string[] requestsToBeAdded;

            // Reads reuse the prebuilt frames and ignore content. Writes are framed from content
            // at call time, outside the lock.
            if (Request.RequestRegisterOperations[type] == MessageParser.RegisterOperations.ReadMultiple)
            {
                requestsToBeAdded = readRequests[type];
            }
            else
            {
                requestsToBeAdded = MessageParser.BuildRequests(Request.RequestRegisterOperations[type], Request.RequestAddresses[type], Request.RequestRegisterSize[type], content);
            }

            lock (BufferedRequests)
            {
                foreach (string request in requestsToBeAdded)
                {
                    BufferedRequests.Enqueue(new Message
                    {
                        Type = type,
                        Content = request,
                        Static = false,
                    });
                }
            }
        }

        public void ParseResponses()
        {
            List<Message> readResponses = new List<Message>();
            // Get responses that belong to the same request but different register addresses, and merge them
            for (int i = 0; i < Responses.Count; i++)
            {
                Responses[i].Content = MessageParser.ExtractResponse(Responses[i].Content);
                // Replies are appended in list order to the first message of their type, so the
                // frames of one read end up as one continuous content string.
                if (!readResponses.Any(message => message.Type == Responses[i].Type))
                {
                    readResponses.Add(Responses[i]);
                }
                else
                {
                    readResponses.First(message => message.Type == Responses[i].Type).Content += Responses[i].Content;
                }
            }
            // The merged list holds the same objects as the first reply of each type, with their
            // content extended.
            Responses = readResponses;
        }

        private void GenerateReadRequests()
        {
            foreach (var request in Request.RequestRegisterOperations)
            {
                if (request.Value != MessageParser.RegisterOperations.ReadMultiple)
                    continue;

                // Reads are built with empty content.
                readRequests.Add(request.Key, MessageParser.BuildRequests(request.Value, Request.RequestAddresses[request.Key], Request.RequestRegisterSize[request.Key], ""));
            }
        }
    }
}
