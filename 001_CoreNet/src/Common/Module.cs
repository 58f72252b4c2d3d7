/*
 * A base module with a name, an optional UserControl panel, and virtual Init, Shutdown and Dispose
 * hooks whose defaults do nothing and report success, so derived modules override only the steps
 * they need. Derived classes set _name to change Name. They call one of two helpers to raise
 * PropertyChanged: one hands the raise to Dispatcher.BeginInvoke, the other to Dispatcher.Invoke.
 */
namespace CoreNet.Common
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using JasmineWrapper;

    public class Module : IModule, IDisposable, INotifyPropertyChanged
    {
        /// <summary>Gets the module name</summary>
        /// <value>The module name</value>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>Gets or sets the Panel control associated with this module</summary>
        /// <value>The control</value>
        public UserControl Control { get; set; }

        /// <summary>Module initialization</summary>
        /// <returns>initialization result</returns>
        public virtual RESULT Init()
        {
            return RESULT.OK;
        }

        /// <summary>Shutdown the module.</summary>
        /// <returns>true if okay.</returns>
        public virtual bool Shutdown()
        {
            return true;
        }

        /// <summary>Dispose the module</summary>
        public virtual void Dispose()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name reads this field, which stays "Module" unless a derived class assigns it.
        /// </summary>
        protected string _name = "Module";

        private object propertyChangedLock = new object();

        protected void OnPropertyChanged(string info)
        {
            // The handler is copied first, so an unsubscribe between the null test and the call
            // cannot leave a null delegate to invoke.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                Dispatcher.BeginInvoke(new Action(() => eventHandler(this, new PropertyChangedEventArgs(info))));
            }
        }

        protected void OnPropertySynchronousChanged(string info)
        {
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                Dispatcher.Invoke(new Action(() => eventHandler(this, new PropertyChangedEventArgs(info))));
            }
        }
    }
}
