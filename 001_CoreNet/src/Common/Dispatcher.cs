/*
 * Runs an action on the WPF UI thread when a WPF application exists. Otherwise Invoke calls it
 * directly on the caller, and BeginInvoke starts it through the delegate's own asynchronous
 * BeginInvoke.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace CoreNet.Common
{
    public static class Dispatcher
    {
        public static void Invoke(Action action)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// callback and obj are passed on only when no Application is running; the WPF dispatcher
        /// path ignores them.
        /// </summary>
        public static void BeginInvoke(Action action, AsyncCallback callback = null, object obj = null)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action.BeginInvoke(callback, obj);
            }
        }
    }
}
