/*
 * One detected device with its port name, type information and readings. ComValue and SensorList
 * raise PropertyChanged for WPF bindings; the other properties do not. Readings enter DataPoints
 * through AddData, which also pushes each one to an attached ucDevicePage01. Sorting compares
 * ComValue with shorter names first.
 */
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalbeNia.Models;

namespace RalbeNia
{
    public class PnPEntityInfo : INotifyPropertyChanged , IComparable, System.IComparable<string>
    {
        public string PNPDeviceID { get; set; }

        public string Name { get; set; }

        public string PicName { get; set; }

        public string Description { get; set; }

        public string Service { get; set; }

        public string Status { get; set; }

        public ushort VendorID { get; set; }

        public ushort ProductID { get; set; }

        public Guid ClassGuid { get; set; }

        public string Com { get; set; }

        public bool bDev_Type_Data_Back = false;
        public string strDev_Type_Data_Back { get; set; } = "";
        public string Dev_Type { get; set; } = "";

        private string _comValue;
        public string ComValue
        {
            get { return this._comValue; }
            set
            {
                if (this._comValue != value)
                {
                    this._comValue = value;
                    // Raised only when the value actually changes, so assigning the same port name
                    // again causes no binding update.
                    OnPropertyChanged("ComValue");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        //实现IComparable接口，用于比较双串口端口号值
        public int CompareTo(string other)
        {
            // A shorter port name sorts first, so "COM2" comes before "COM10". A null ComValue
            // throws.
            return other != null && this.ComValue.Length != other.Length ? this.ComValue.Length.CompareTo(other.Length) : this.ComValue.CompareTo(other);
        }
        //实现IComparable接口，用于比较双串口端口号值
        public int CompareTo(object obj)
        {
            PnPEntityInfo peinfo = obj as PnPEntityInfo;

            // obj is expected to be a PnPEntityInfo; its ComValue goes through the length-first
            // comparison above.
            return this.CompareTo(peinfo.ComValue);
        }

        private List<DeviceDataPoint> _datas = new List<DeviceDataPoint>();
        /// <summary>
        /// Returns the live list rather than a copy; ucDevicePage01.Start locks it while copying
        /// the history.
        /// </summary>
        public List<DeviceDataPoint> DataPoints => _datas;
        private List<SensorEntity> _sensorList = new List<SensorEntity>();
        public List<SensorEntity> SensorList
        {
            get
            {
                return _sensorList;
            }
            set
            {
                _sensorList = value;
                // Notifies on every set, even with the same list; adding items to the list does
                // not notify.
                OnPropertyChanged("SensorList");
            }
        }

        public void AddData(double value)
        {
            DeviceDataPoint ddp = new DeviceDataPoint();
            // Stamped with local time, which ucDevicePage01 maps to the X axis in hours.
            ddp.DateTime = DateTime.Now;
            ddp.Value = value;

            _datas.Add(ddp);

            // The point is already stored, so a page that has not started yet still shows it once
            // its Start copies DataPoints.
            if (showPage != null)
            {
                if (showPage is ucDevicePage01)
                {
                    ucDevicePage01 uc = showPage as ucDevicePage01;
                    uc.DataAdded(ddp);
                }
            }
        }
        public UserControl showPage = null;

    }
}
