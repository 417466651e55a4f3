/*
 * Settings page for the sensor held in CurrentDeviceInfo.CurrentSensorEntity. The constructor
 * fills fixed lists for the rate box and for line and point sizes 1 to 10. When a sensor is
 * selected, it shows the sensor's name and icon and fills the unit and value lists from its
 * comma-separated ranges. It then puts the sensor's current unit and sizes into the boxes. The
 * sensor is read once, when the control is built.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RalbeNia.Models;

namespace RalbeNia
{
    /// <summary>
    /// ucSensorConfig.xaml 的交互逻辑
    /// </summary>
    public partial class ucSensorConfig : UserControl
    {
        public MainWindow _mainWindow = null;
        public ucSensorConfig()
        {
            InitializeComponent();

            // Clearing first replaces any items defined in the XAML.
            cb_times.Items.Clear();
            cb_times.Items.Add("4P/S");
            cb_times.Items.Add("2P/S");
            cb_times.Items.Add("1P/S");
            cb_times.Items.Add("1P/1M");
            cb_times.Items.Add("1P/10M");
            cb_times.Items.Add("1P/15M");
            cb_times.Items.Add("1P/30M");
            cb_times.Items.Add("1P/H");

            txt_LineSize.Items.Clear();
            txt_LineSize.Items.Add("1");
            txt_LineSize.Items.Add("2");
            txt_LineSize.Items.Add("3");
            txt_LineSize.Items.Add("4");
            txt_LineSize.Items.Add("5");
            txt_LineSize.Items.Add("6");
            txt_LineSize.Items.Add("7");
            txt_LineSize.Items.Add("8");
            txt_LineSize.Items.Add("9");
            txt_LineSize.Items.Add("10");
            txt_PointSize.Items.Clear();
            txt_PointSize.Items.Add("1");
            txt_PointSize.Items.Add("2");
            txt_PointSize.Items.Add("3");
            txt_PointSize.Items.Add("4");
            txt_PointSize.Items.Add("5");
            txt_PointSize.Items.Add("6");
            txt_PointSize.Items.Add("7");
            txt_PointSize.Items.Add("8");
            txt_PointSize.Items.Add("9");
            txt_PointSize.Items.Add("10");
            
            if (CurrentDeviceInfo.CurrentSensorEntity!=null)
            {
                SensorEntity entityInfo = CurrentDeviceInfo.CurrentSensorEntity;

                lb_sen_name.Text = entityInfo.Name;

                string iconPath = AppDomain.CurrentDomain.BaseDirectory + "\\images\\sensor\\" + entityInfo.PicName;
                // A missing icon file leaves the image empty instead of failing.
                if (File.Exists(iconPath))
                {
                    BitmapImage _iconBitmapImage = new BitmapImage();
                    // UriSource must be set between BeginInit and EndInit for the image to load
                    // from it.
                    _iconBitmapImage.BeginInit();
                    _iconBitmapImage.UriSource = new Uri(iconPath, UriKind.Absolute);
                    _iconBitmapImage.EndInit();
                    img_sen_pic.Source = _iconBitmapImage;
                }

                // A blank range keeps whatever items the XAML already gave the box.
                if(entityInfo.UnitRange.Trim()!="")
                {
                    cb_unit.Items.Clear();

                    // Split keeps spaces and empty parts: "kg, g," gives "kg", " g" and an empty
                    // item.
                    string[] strAry = entityInfo.UnitRange.Split(',');
                    foreach (var str in strAry)
                    {
                        cb_unit.Items.Add(str);
                    }
                }
                // Applied whether or not the unit list was refilled.
                cb_unit.Text=CurrentDeviceInfo.CurrentSensorEntity.Unit;

                if (entityInfo.ValueRange.Trim()!="")
                {
                    cb_value.Items.Clear();

                    string[] strAry = entityInfo.ValueRange.Split(',');
                    foreach (var str in strAry)
                    {
                        cb_value.Items.Add(str);
                    }
                }

                // Sizes are shown as text; 1 to 10 match the preset items.
                txt_PointSize.Text = entityInfo.PointSize.ToString();

                txt_LineSize.Text = entityInfo.LineSize.ToString();
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
