/*
 * A bindable WPF button model: Name picks a brush resource, Enabled switches between that brush
 * and its "-Disabled" variant, and Handler holds the command to run. Setting Enabled notifies both
 * Enabled and Background so bound views re-read the brush.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Models
{
    public class ImgGenObjs : INotifyPropertyChanged
    {
        // ================================================
        #region Enabled <INotifyPropertyChanged>

        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                NotifyPropertyChanged(nameof(Enabled));
                // Background is computed from _enabled and has no setter, so it must be announced
                // here or bound views keep the old brush.
                NotifyPropertyChanged(nameof(Background));
            }
        }

        /// <summary>
        /// Background for the button - dependent upon whether button is enabled or not.
        /// </summary>
        public Brush Background
        {
            get
            {
                // Example: Name "Save" while disabled looks up "Save-Disabled"; FindResource
                // throws if no resource has that key.
                var key = _enabled ? Name : $"{Name}-Disabled";
                return (Brush)System.Windows.Application.Current.FindResource(key);
            }
        }

        public ICommand Handler { get; set; }

        #endregion Enabled


        // ================================================
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Changing Name raises no notification, so Background is not re-read after a Name change.
        /// </summary>
        public string Name { get; set; } = "";
    }
}
