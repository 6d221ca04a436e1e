/*
 * View whose Load waits one frame and then completes.
 */
using JalvaNor.Penguin.UI.Views;
using System.Collections;

namespace JalvaNor.Penguin.Scenes.User.EvrovoRegister
{
    public class EvrovoRegisterView : SimpleView
    {
        protected override IEnumerator Load()
        {
            yield return null;
        }
    }
}
