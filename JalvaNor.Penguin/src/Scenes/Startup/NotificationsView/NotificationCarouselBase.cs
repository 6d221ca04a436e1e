/*
 * Base for carousel layouts: subclasses build cards in SetNotifications and raise the events
 * through the protected invokers, because C# events can only be invoked by the declaring class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public abstract class NotificationCarouselBase : MonoBehaviour
    {
        public event Action OnContinue;
        public event Action OnUpdate;
     
        public abstract void SetNotifications(List<NotificationCard> items);
        
        protected void InvokeOnContinue()
        {
            OnContinue?.Invoke();
        }

        protected void InvokeOnUpdate()
        {
            OnUpdate?.Invoke();
        }
    }
}
