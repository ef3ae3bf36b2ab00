/*
 * Parameters for resuming an intercepted request: the request id, an answer to an authentication
 * challenge, and optional overrides for the raw response, error reason, URL, method, body and
 * headers.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  using System.Collections.Generic;

  internal class ContinueWithAuthRequest
  {
    public string RequestId { get; set; }

    public ContinueWithAuthRequestChallengeResponse AuthChallengeResponse { get; set; }

    public string RawResponse { get; set; }

    public string ErrorReason { get; set; }

    public string Url { get; set; }

    public string Method { get; set; }

    public string PostData { get; set; }

    public Dictionary<string, string> Headers { get; set; }
  }
}
