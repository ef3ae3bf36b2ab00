/*
 * A frame's script context: evaluates expressions, and calls functions with arguments, in that
 * context. EvaluateHandle and EvaluateHandleWithArgs return a handle to the result, which stays in
 * the page; EvaluateToken and EvaluateTokenWithArgs return the result by value as a JToken, and
 * EvaluateValue and EvaluateValueWithArgs convert it to T. Promises are awaited. A script that
 * throws fails the call with HtmlException carrying the script's error.
 */
using System.Linq;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;
using GrapeCity.Documents.Html.DevTools;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Browsing
{
  internal class SessionInfo
  {
    private readonly TargetSession session;
    private readonly int contextId;

    internal SessionInfo(TargetSession session, int contextId)
    {
      this.session = session;
      this.contextId = contextId;
    }

    internal async Task<JSHandle> EvaluateHandle(string expression)
    {
      return new JSHandle(session, await Evaluate(expression, false).ConfigureAwait(false));
    }

    internal async Task<JSHandle> EvaluateHandleWithArgs(string function, object[] args)
    {
      return new JSHandle(session, await Call(function, args, false).ConfigureAwait(false));
    }

    internal async Task<JToken> EvaluateToken(string expression)
    {
      return (await Evaluate(expression, true).ConfigureAwait(false)).Value;
    }

    internal async Task<JToken> EvaluateTokenWithArgs(string function, object[] args)
    {
      return (await Call(function, args, true).ConfigureAwait(false)).Value;
    }

    internal async Task<T> EvaluateValue<T>(string expression)
    {
      var value = await EvaluateToken(expression).ConfigureAwait(false);
      return value == null ? default(T) : value.ToObject<T>();
    }

    internal async Task<T> EvaluateValueWithArgs<T>(string function, object[] args)
    {
      var value = await EvaluateTokenWithArgs(function, args).ConfigureAwait(false);
      return value == null ? default(T) : value.ToObject<T>();
    }

    private async Task<RemoteObject> Evaluate(string expression, bool byValue)
    {
      var response = await session.SendAsync<EvaluateHandleResponse>("Runtime.evaluate", new
      {
        expression,
        contextId,
        returnByValue = byValue,
        awaitPromise = true,
        userGesture = true
      }).ConfigureAwait(false);
      return Check(response);
    }

    private async Task<RemoteObject> Call(string function, object[] args, bool byValue)
    {
      var response = await session.SendAsync<EvaluateHandleResponse>("Runtime.callFunctionOn", new
      {
        functionDeclaration = function,
        executionContextId = contextId,
        arguments = args.Select(arg => new { value = arg }),
        returnByValue = byValue,
        awaitPromise = true,
        userGesture = true
      }).ConfigureAwait(false);
      return Check(response);
    }

    private static RemoteObject Check(EvaluateHandleResponse response)
    {
      var details = response.ExceptionDetails;
      if (details != null)
        throw new HtmlException(details.Exception?.Description ?? details.Exception?.Value ?? details.Text);
      return response.Result;
    }
  }
}
