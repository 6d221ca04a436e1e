using System;
using JalvaNor.Penguin.Services;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    /// <summary>
    /// One initialisation step. Call Start, then wait for either OnComplete or OnError, which
    /// carries the ServiceException.
    /// </summary>
    public interface IStep
    {
        /// <summary>
        /// Occurs when operation completes.
        /// </summary>
        event Action OnComplete;

        /// <summary>
        /// Occurs when operation fails.
        /// </summary>
        event Action<ServiceException> OnError;

        /// <summary>
        /// Start operation
        /// </summary>
        void Start();
    }
}
