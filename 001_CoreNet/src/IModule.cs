/*
 * Module contract with Init, Shutdown, a name and a WPF UserControl, plus disposal and
 * property-change notification through the inherited interfaces.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

using JasmineWrapper;

namespace CoreNet
{
    public interface IModule : IDisposable, INotifyPropertyChanged
    {
        RESULT      Init();
        Boolean     Shutdown();

        string      Name { get; }
        UserControl Control { get; }
    }
}
