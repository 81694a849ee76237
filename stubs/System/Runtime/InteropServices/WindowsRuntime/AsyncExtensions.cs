// Stand-in for the WinRT interop AsTask(token): the awaited Windows members here return Task, so
// AsTask ends the wait when the token is cancelled, as a cancelled WinRT operation does.
using System.Threading;
using System.Threading.Tasks;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class AsyncExtensions
    {
        public static async Task AsTask(this Task task, CancellationToken cancellationToken)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetCanceled()))
            {
                await await Task.WhenAny(task, cancelled.Task);
            }
        }

        public static async Task<TResult> AsTask<TResult>(this Task<TResult> task, CancellationToken cancellationToken)
        {
            await ((Task)task).AsTask(cancellationToken);
            return task.Result;
        }
    }
}
