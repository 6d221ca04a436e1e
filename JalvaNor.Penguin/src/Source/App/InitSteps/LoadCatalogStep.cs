using System;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    /// <summary>
    /// Loads the local catalog and WAPITI catalog. When the local WAPITI catalog is out of date the catalog is downloaded and loaded.
    /// </summary>
    public class LoadCatalogStep : IStep
    {
        public event Action OnComplete;
        public event Action<ServiceException> OnError;
		
        public void Start()
        {
            // The manager reports the result through the callback; a null exception means success.
            CatalogManager.Instance.LoadCatalog(OnLoadCatalogComplete);
        }

        private void OnLoadCatalogComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                OnError?.Invoke(serviceException);
                return;
            }

            OnComplete?.Invoke();
        }
    }
}
