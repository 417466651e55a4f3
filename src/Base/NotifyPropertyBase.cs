using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RalbeNia.Base
{
    /// <summary>
    /// ViewModel基类
    /// </summary>
    public class NotifyPropertyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值更改时发生
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 引发属性已更改事件
        /// </summary>
        /// <param name="propName">属性名称</param>
        public void RaisePropertyChanged([CallerMemberName]string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// 设置字段值
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="field">字段</param>
        /// <param name="value">值</param>
        /// <param name="propName">属性名称，不能同时与实体类属性名冲突</param>
        public void Set<T>(ref T field, T value, [CallerMemberName]string propName = "")
        {
            // No event is raised when the value is equal, so bindings are not refreshed by
            // identical assignments.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // propName defaults to the calling property's name through CallerMemberName.
            RaisePropertyChanged(propName);
        }
    }

}
