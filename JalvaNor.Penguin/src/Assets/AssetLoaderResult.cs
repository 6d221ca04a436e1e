/*
 * Carries the outcome of an AssetLoader run, as either the loaded object in Result or the failure
 * in Exception; both can be null.
 */
using System;

namespace JalvaNor.Penguin.Assets
{
    public class AssetLoaderResult
    {
        private Exception exception;
        private object result;
        
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        public object Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
