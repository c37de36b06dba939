/*
 * Contract for exposing request and response message lists, with steps that load requests and
 * parse responses.
 */
using System.Collections.Generic;

namespace HRR.Model.Communication
{
    public interface IProvideMessages
    {
        List<Message> Requests { get; }

        List<Message> Responses { get; }

        void ParseResponses();

        void LoadRequests();
    }
}
