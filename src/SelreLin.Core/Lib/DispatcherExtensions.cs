/*
 * Makes a Dispatcher awaitable. The await finishes at once on the dispatcher's thread; on any
 * other thread, BeginInvoke queues the continuation there.
 */
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace SelreLin.Lib;

public static class DispatcherExtensions
{
    /// <summary><c>await dispatcher.SwitchTo();</c> continues on the dispatcher's thread.</summary>
    public static SwitchToAwaitable SwitchTo(this Dispatcher dispatcher) => new(dispatcher);

    public readonly struct SwitchToAwaitable(Dispatcher dispatcher) : INotifyCompletion
    {
        public SwitchToAwaitable GetAwaiter() => this;
        /// <summary>
        /// True skips OnCompleted, so the code after the await runs without yielding.
        /// </summary>
        public bool IsCompleted => dispatcher.CheckAccess();
        public void GetResult() { }
        public void OnCompleted(Action continuation) => dispatcher.BeginInvoke(continuation);
    }
}
