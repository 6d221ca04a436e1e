/*
 * Gives the app one shared cursor behaviour. On first access the singleton captures
 * CursorBehaviour.Instance and substitutes a do-nothing implementation when that is null, so
 * callers of GetCursorBehaviour never need a null check.
 */
using JalvaNor.Penguin.UI.Scripts;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Controllers
{
    public class CursorController
    {
        public interface ICursorBehaviour
        {
            void SetCursorSystemDefault();
            void SetCursorArrow();
        }

        private class NullCursorBehaviour : ICursorBehaviour
        {
            public void SetCursorSystemDefault()
            {

            }

            public void SetCursorArrow()
            {

            }
        }
        private static CursorController singleton;

        private ICursorBehaviour cursorBehaviour;

        /// <summary>
        /// The behaviour is read only once. If CursorBehaviour.Instance is still null at the first
        /// Instance access, the no-op stays for the rest of the run, because the singleton is never
        /// replaced.
        /// </summary>
        private CursorController()
        {
            cursorBehaviour = CursorBehaviour.Instance;
            if (cursorBehaviour == null)
            {
                cursorBehaviour = new NullCursorBehaviour();
            }
        }

        public static CursorController Instance
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new CursorController();
                }

                return singleton;
            }
        }

        public ICursorBehaviour GetCursorBehaviour()
        {
            return cursorBehaviour;
        }
    }
}
