/*
 * Holds one notification's key, title, message, image and link URLs, publication date and read
 * time as plain settable properties. Only setting Read raises OnNotificationChanged, which passes
 * the notification itself, so a listener can react when it is marked read. Setting any other
 * property raises nothing.
 */
using JalvaNor.Penguin.Source.Model;
using System;

namespace JalvaNor.Penguin.Model.Wapiti
{
    public class Notification
    {
        public Notification()
        {
        }

        private string key;
        private string title;
        private string message;
        private string imageUrl;
        private string linkUrl;
        private DateTime publicationDate;
        private DateTime read;

        public System.Action<Notification> OnNotificationChanged;
        
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public DateTime PublicationDate
        {
            get { return publicationDate; }
            set { publicationDate = value; }
        }

        public string LinkUrl
        {
            get { return linkUrl; }
            set { linkUrl = value; }
        }

        public DateTime Read
        {
            get { return read; }
            set
            {
                read = value;
                // The null-conditional call skips the callback when no handler is attached. The
                // callback fires on every assignment, even when the new time equals the old one.
                OnNotificationChanged?.Invoke(this);
            }
        }
    }
}
