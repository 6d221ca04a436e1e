/*
 * Startup view whose Load waits two seconds and then advances the app initialisation chain.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.UI.Views;
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Startup.Startup
{
    public class StartupView : SimpleView
    {
        protected override IEnumerator Load()
        {
            yield return new WaitForSeconds(2f);
            AppInitChain.Continue();
        }
    }
}
