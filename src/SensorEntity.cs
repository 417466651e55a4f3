/*
 * A bindable sensor description and its live reading. IsOpen, IsDataShow, CurrentValue,
 * PreviewImage and IsExpand call RaisePropertyChanged with their own name on every set, even if
 * the value is unchanged. The other properties are plain auto-properties, so bound views do not
 * see their later changes.
 */
using System.Windows.Media;
using RalbeNia.Base;

namespace RalbeNia
{
    public class SensorEntity : NotifyPropertyBase
    {
        //传感器编码
        public string Code { get; set; }

        //是否打开
        private bool _isOpen = true;
        /// <summary>
        /// The setters store the field first and then notify, so listeners read the new value.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                this.RaisePropertyChanged("IsOpen");
            }
        }
        //是否显示数据
        private bool _isDataShow = true;
        public bool IsDataShow
        {
            get
            {
                return _isDataShow;
            }
            set
            {
                _isDataShow = value;
                this.RaisePropertyChanged("IsDataShow");
            }
        }

        //传感器名称
        public string Name { get; set; }

        //传感器描述
        public string Desc { get; set; }

        //精度
        public double Accuracy { get; set; } = 0;

        //偏置
        public double Offset { get; set; } = 0;

        //最小值
        public double Min { get; set; } = 0;

        //最大值
        public double Max { get; set; } = 0;
        
        //参考值范围
        public string ValueRange { get; set; } = "";

        //单位
        public string Unit { get; set; }

        //单位参考范围
        public string UnitRange { get; set; } = "";

        //曲线颜色
        public string ColorString { get; set; } = "255,0,0";

        //设备图片名称
        public string PicName { get; set; } = "";
        //曲线点大小
        public int PointSize { get; set; } = 0;

        //曲线线大小
        public int LineSize { get; set; } = 1;
        //当前值
        private double _currentValue = 0;
        /// <summary>
        /// Written by DevDataHost.AddItemValue for the sensor whose Name matches an item name. That
        /// call can run on the serial receive thread.
        /// </summary>
        public double CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                _currentValue = value;
                this.RaisePropertyChanged("CurrentValue");
            }
        }

        //预览图片
        private ImageSource _previewImage;
        /// <summary>
        /// Raises the same notification as the other bound properties, each time it is assigned.
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                return _previewImage;
            }
            set
            {
                _previewImage = value;
                this.RaisePropertyChanged("PreviewImage");
            }
        }

        //是否展开
        private bool _isExpand = false;
        public bool IsExpand
        {
            get
            {
                return _isExpand;
            }
            set
            {
                _isExpand = value;
                this.RaisePropertyChanged("IsExpand");
            }
        }
    }
}
