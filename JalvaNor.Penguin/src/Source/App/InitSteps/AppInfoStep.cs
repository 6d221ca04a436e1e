/*
 * Runs the application-info request as a coroutine and reports its outcome through two events:
 * OnError with the exception when the request fails, otherwise OnComplete. The result is delivered
 * only once, so handlers must be attached before Start is called.
 */
using System.Collections;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Utils;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    public class AppInfoStep : IStep
    {
        public event System.Action OnComplete;
        public event System.Action<Services.ServiceException> OnError;

        public void Start()
        {
            // The request is handed to UnityThread to run as a coroutine, so Start returns before
            // the outcome is known.
            UnityThread.ExecuteCoroutine(GetApplicationInfo());
        }

        private IEnumerator GetApplicationInfo()
        {
            yield return WapitiController.GetApplicationInfo
            (
                (serviceException) =>
                {
                    // A null exception means every round of the request succeeded.
                    if (serviceException != null)
                    {
                        if (OnError != null)
                        {
                            OnError(serviceException);
                        }
                    }
                    else
                    {
                        if (OnComplete != null)
                        {
                            OnComplete();
                        }
                    }
                }
            );
        }
    }
}
