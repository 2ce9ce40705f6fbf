// Stand-in part for macOS (Xamarin.Mac), added for fenlaNex.Connect.Mac's data flow: notifications of the
// notification centre are not shown; each delivered one writes one line "[notification] title: text" and is kept.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public partial class NSUserNotification : NSObject
    {
        public string Title { get; set; } = "";

        public string InformativeText { get; set; } = "";
    }

    public partial class NSUserNotificationCenter : NSObject
    {
        private readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public NSUserNotification[] DeliveredNotifications { get { lock (delivered) return delivered.ToArray(); } }

        public void DeliverNotification(NSUserNotification notification)
        {
            lock (delivered)
            {
                delivered.Add(notification);
            }

            Console.WriteLine($"[notification] {notification.Title}: {notification.InformativeText}");
        }
    }
}
