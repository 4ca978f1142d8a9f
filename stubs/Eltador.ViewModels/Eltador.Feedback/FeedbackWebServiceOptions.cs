// Stand-in for the feedback library: which endpoint its web client uses.
using Eltador.License;

namespace Eltador.Feedback;

public static class FeedbackWebServiceOptions
{
    public static IWebServiceEndpoint UseFeedbackEndpoint(IWebServiceEndpoints endpoints) => endpoints.Feedback;
}
