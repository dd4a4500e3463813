using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Utilitaire pour appeler du code async depuis un contexte synchrone
    /// Permet d'éviter le deadlock présent sur l'event loop de l'UI
    /// </summary>
    internal static class AsyncUtil
    {
        /// <summary>
        /// TaskScheduler.Default runs the delegate on the thread pool rather than on the captured
        /// UI context, so awaits inside it never need the blocked UI thread to resume.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
                TaskCreationOptions.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default);
        /// <summary>
        /// Lance le Task appelé par init sur un nouveau thread pour éviter le deadlock contexte UI et attend le résultat.
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            // Unwrap waits for the inner task, not merely for the delegate to return. GetResult
            // rethrows the original exception instead of an AggregateException.
            _taskFactory
                .StartNew<Task>(task)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Lance le Task appelé par init sur un nouveau thread pour éviter le deadlock contexte UI et attend le résultat.
        /// </summary>
        /// <returns>La valeur du résultat de la Task en question</returns>
        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return _taskFactory
                .StartNew<Task<TResult>>(task)
                .Unwrap<TResult>()
                .GetAwaiter()
                .GetResult();
        }
    }
}
