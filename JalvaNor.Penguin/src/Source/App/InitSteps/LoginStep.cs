/*
 * Logs the current user in again with the token already stored on that user, and turns the login
 * callback into the IStep events, logging the exception before raising OnError. InitCatalogStep
 * runs it only for users who are not the default user.
 */
using System;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    /// <summary>
    /// Automatically logs in the active user. Should be the second action as some web services require a token.
    /// </summary>
    public class LoginStep : IStep
    {
        private const string TAG = "STEP";
		
        public event Action OnComplete;
        public event Action<ServiceException> OnError;
		
        public void Start()
        {
            string token = UserManager.Instance.CurrentUser.Token;
            UserManager.Instance.LoginUser(token, UserLoginComplete, true);
        }
        
        private void UserLoginComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                PLog.Exception(TAG, "Failed to authenticate user.", serviceException, "UserLoginComplete");
                OnError?.Invoke(serviceException);
            }
            else
            {
                OnComplete?.Invoke();
            }
        }
    }
}
