/*
 * Holds a bindable color code (default "K") and an intensity byte (default 255). Each setter
 * raises PropertyChanged with its own property name, supplied by CallerMemberName, but only when
 * the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CoreNet.ImageGen
{
    public class ColorMap : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoking through ?. skips the event when nothing has subscribed yet.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]String info = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        private string _color = "K";
        public string Color
        {
            get { return _color; }
            set
            {
                // Returning early on equal values keeps a binding from being notified when a
                // control writes back the value it just read.
                if (_color == value) return;
                _color = value;
                NotifyPropertyChanged();
            }
        }

        private byte _intensity = 255;
        public byte Intensity
        {
            get { return _intensity; }
            set
            {
                if (_intensity == value) return;
                _intensity = value;
                NotifyPropertyChanged();
            }
        }

        public ColorMap()
        {

        }
    }
}
