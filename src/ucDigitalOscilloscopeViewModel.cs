/*
 * Bindable view model holding one float, PL, which starts at zero and notifies bound views through
 * NotifyPropertyBase on every set.
 */
using System.Windows;
using System.Windows.Controls;
using RalbeNia.Base;

namespace RalbeNia
{
    /// <summary>
    /// 实时数据
    /// </summary>
    public class ucDigitalOscilloscopeViewModel : NotifyPropertyBase
    {
        #region 传感器参数
        /// <summary>
        /// PL
        /// </summary>
        public float PL
        {
            get { return _pl; }
            set { _pl = value; RaisePropertyChanged("PL"); }
        }
        /// <summary>
        /// Public; assigning this field directly bypasses the notification.
        /// </summary>
        public float _pl = 0f;


        #endregion



        public ucDigitalOscilloscopeViewModel()
        {

        }
    }
}
