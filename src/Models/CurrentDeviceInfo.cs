using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalbeNia.Models
{
    public class CurrentDeviceInfo: INotifyPropertyChanged
    {
        

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Setter raises StaticPropertyChanged with a null sender, as static properties have no
        /// instance.
        /// </summary>
        public static DevDataHost _currentDevice;
        public static DevDataHost CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                _currentDevice = value;
                if (StaticPropertyChanged != null)
                {
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("CurrentDevice"));
                }
            }

        }
        public static PnPEntityInfo CurrentPnPEntityInfo { get; set; }
        public static SensorEntity CurrentSensorEntity { get; set; }
        private static bool _isRunning=false;
        /// <summary>
        /// IsStop is always the inverse of IsRunning and shares its field, so both names are
        /// notified from this setter.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning=value;
                if (StaticPropertyChanged != null)
                {
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("IsRunning"));
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("IsStop"));
                }
            }
        }
        public static bool IsStop
        {
            get
            {
                return !_isRunning;
            }
            set{
                _isRunning = !value;
                if (StaticPropertyChanged != null)
                {
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("IsRunning"));
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("IsStop"));
                }
            }
        }

        private static  string _Msg="";


        public static string Msg
        {
            get { return _Msg; }
            set
            {
                _Msg = value; 
                if (StaticPropertyChanged != null)
                {
                    StaticPropertyChanged(null, new PropertyChangedEventArgs("Msg"));
                }
            }
        }
    }

}
