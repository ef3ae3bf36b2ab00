/*
 * Answer to an authentication challenge: a response choice plus the user name and password to
 * supply.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class ContinueWithAuthRequestChallengeResponse
  {
    public string Response { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }
  }
}
