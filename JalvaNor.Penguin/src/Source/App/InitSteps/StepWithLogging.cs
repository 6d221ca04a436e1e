/*
 * Decorates another IStep. Start logs the inner step's type and then starts it, and the inner
 * step's completion and error events are logged and re-raised as this wrapper's own events.
 * Handlers are attached to the inner step in the constructor, so results are forwarded even if the
 * inner step is started directly rather than through the wrapper.
 */
using System;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    public class StepWithLogging : IStep
    {
        private const string Tag = "STEP";
        private readonly IStep innerStep;

        public event Action OnComplete;
        public event Action<ServiceException> OnError;

        public StepWithLogging(IStep innerStep)
        {
            this.innerStep = innerStep;
            innerStep.OnComplete += StepComplete;
            innerStep.OnError += StepError;
        }
        
        public void Start()
        {
            PLog.Info(Tag, $"Starting step of type {innerStep.GetType()}", "Start");
            innerStep.Start();
        }

        private void StepComplete()
        {
            PLog.Info(Tag, $"Completing step of type {innerStep.GetType()}", "StepComplete");
            OnComplete?.Invoke();
        }
        
        private void StepError(ServiceException exception)
        {
            PLog.Info(Tag, $"Step of type {innerStep.GetType()} failed with error {exception}", "StepError");
            OnError?.Invoke(exception);
        }
    }
}
