using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RalbeNia.MyConvert
{
    /// <summary>
    /// 布尔值转字符串转换器
    /// </summary>
    public class Bool2StringConverter : IValueConverter
    {

        /// <summary>
        /// 正向转换器 value:原始值 tagetType:目标类型 parameter:转换参数 culture:区域信息
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)  return DependencyProperty.UnsetValue;
            if (value == null)      return DependencyProperty.UnsetValue;

            // The parameter is lower-cased and split on ':', so "True:False" returns "true" or
            // "false"; the text before the colon goes with true.
            string[] strSplitAry = parameter.ToString().ToLower().Split(':');//true:false
            // A non-bool value, or a parameter without a colon, gives UnsetValue so the binding
            // falls back.
            if (value is bool && strSplitAry.Length >= 2)//布尔值true false 转换
            {
                return (bool)value ? strSplitAry[0] : strSplitAry[1];//允许 : 设置
            }
            else
                return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// 反向转换器 value:逆转换源数据 targetType:目标转换类型 parameter:传入转换器的参数 culture:区域信息
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; edits in the target never go back to the source.
            return DependencyProperty.UnsetValue;
        }

    }

}
