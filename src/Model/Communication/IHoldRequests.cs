/*
 * Contract for an object that keeps request and response Message lists and lets callers add
 * requests by type, with optional content, or add and remove static ones.
 */
using System.Collections.Generic;

namespace HRR.Model.Communication
{
    public interface IHoldRequests
    {
        List<Message> Responses { get; }

        List<Message> Requests { get; }

        void AddDynamicRequest(Request.RequestType type, string content = "");

        void AddStaticRequest(Request.RequestType type);

        void RemoveStaticRequest(Request.RequestType type);
    }
}
