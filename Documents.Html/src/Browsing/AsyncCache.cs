/*
 * Lets callers await a value that some other code will store under a key. Each getter registers a
 * TaskCompletionSource as a waiter, then looks in the value dictionary, and finally waits through
 * TaskTimeout. Set writes the value first and then completes every waiter for that key. Only
 * GetAsync supplies a callback that throws HtmlException with the formatted message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using GrapeCity.Documents.Html;

namespace GrapeCity.Documents.Browsing
{
  internal class AsyncCache<TKey, TValue>
  {
    private readonly ConcurrentDictionary<TKey, TValue> values;
    private readonly ConcurrentDictionary<TKey, ICollection<TaskCompletionSource<TValue>>> waiters;
    private readonly string timeoutMessageFormat;

    /// <summary>
    /// The dictionary is the caller's own object, so values other code stores there are found by
    /// the getters. Only Set completes waiters, however.
    /// </summary>
    public AsyncCache(ConcurrentDictionary<TKey, TValue> values, string timeoutMessageFormat)
    {
      this.values = values;
      this.timeoutMessageFormat = timeoutMessageFormat;
      this.waiters = new ConcurrentDictionary<TKey, ICollection<TaskCompletionSource<TValue>>>();
    }

    internal async Task<TValue> GetAsync(TKey key)
    {
      // RunContinuationsAsynchronously keeps the awaiting code from running inline inside Set's
      // completion loop.
      TaskCompletionSource<TValue> tcs = new TaskCompletionSource<TValue>(TaskCreationOptions.RunContinuationsAsynchronously);
      // Registering before the lookup covers a Set that runs after a miss; without this order,
      // that Set would find no waiter and this call would wait for nothing.
      this.AddWaiter(key, tcs);
      TValue value;
      if (this.values.TryGetValue(key, out value))
      {
        this.RemoveWaiter(key, tcs);
        return value;
      }
      // The key becomes argument {0} of the format: for example, the format "Key {0} not found"
      // with key 7 gives "Key 7 not found".
      TValue result = await TaskTimeout.WaitAsync<TValue>(tcs.Task, () => { this.RemoveWaiter(key, tcs); throw new HtmlException(string.Format(CultureInfo.CurrentCulture, this.timeoutMessageFormat, key)); }, 1000).ConfigureAwait(false);
      this.RemoveWaiter(key, tcs);
      return result;
    }

    internal async Task<TValue> GetWithoutTimeoutAsync(TKey key)
    {
      TaskCompletionSource<TValue> tcs = new TaskCompletionSource<TValue>(TaskCreationOptions.RunContinuationsAsynchronously);
      this.AddWaiter(key, tcs);
      TValue value;
      if (this.values.TryGetValue(key, out value))
      {
        this.RemoveWaiter(key, tcs);
        return value;
      }
      TValue result = await TaskTimeout.WaitAsync<TValue>(tcs.Task, () => this.RemoveWaiter(key, tcs), 1000).ConfigureAwait(false);
      this.RemoveWaiter(key, tcs);
      return result;
    }

    internal void Set(TKey key, TValue value)
    {
      this.values[key] = value;
      ICollection<TaskCompletionSource<TValue>> collection;
      if (!this.waiters.TryGetValue(key, out collection))
        return;
      // Waiters are completed here but not removed. Each getter removes its own, and TrySetResult
      // ignores any that are already complete.
      foreach (TaskCompletionSource<TValue> completionSource in collection)
        completionSource.TrySetResult(value);
    }

    private void AddWaiter(TKey key, TaskCompletionSource<TValue> waiter)
    {
      // GetOrAdd creates one WaiterList per key on first use, and that list stays in the
      // dictionary even after it becomes empty.
      this.waiters.GetOrAdd(key, _ => new WaiterList<TaskCompletionSource<TValue>>()).Add(waiter);
    }

    /// <summary>
    /// Returns false when the key has no list or the waiter is not in it. The getters ignore the
    /// result.
    /// </summary>
    private bool RemoveWaiter(TKey key, TaskCompletionSource<TValue> waiter)
    {
      ICollection<TaskCompletionSource<TValue>> collection;
      return this.waiters.TryGetValue(key, out collection) && collection.Remove(waiter);
    }
  }
}
