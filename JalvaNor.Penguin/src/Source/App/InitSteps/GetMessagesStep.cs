/*
 * Asks NotificationManager for startup notifications and raises OnError with the callback's
 * exception, or OnComplete when that exception is null; only one of the two events fires per
 * callback.
 */
using System;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    public class GetMessagesStep : IStep
    {
        public event Action OnComplete;
        public event Action<ServiceException> OnError;

        public void Start()
        {
            NotificationManager.Instance.GetStartupNotifications(this.OnGetMessagesComplete);
        }

        private void OnGetMessagesComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                OnError?.Invoke(serviceException);
                // Returning here keeps OnComplete from also firing after an error.
                return;
            }

            OnComplete?.Invoke();
        }
    }
}
