/*
 * Panel for the sensors of the device in Models.CurrentDeviceInfo.CurrentPnPEntityInfo. At
 * construction it loads that device's picture and binds its sensor list to lsb_sel. Clicking a
 * sensor's button or border flips that sensor's IsOpen flag. Each toggle, and each checkbox
 * change, asks the owning MainWindow to refresh through RefreshCurrentDeviceSensor.
 */
using InteractiveDataDisplay.WPF;
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalbeNia
{
    /// <summary>
    /// ucSensorStatus.xaml 的交互逻辑
    /// </summary>
    public partial class ucSensorStatus : UserControl
    {
        /// <summary>
        /// Must be set by the owner before any sensor is toggled, because the handlers below call
        /// RefreshCurrentDeviceSensor on it.
        /// </summary>
        public MainWindow _mainWindow = null;

        public ucSensorStatus()
        {
            InitializeComponent();

            ReadSensor();
        }


        /// <summary>
        /// Runs once, from the constructor, so the picture and list show whichever device is
        /// current when the control is created. With no current device, both stay empty.
        /// </summary>
        private void ReadSensor()
        {
            if (Models.CurrentDeviceInfo.CurrentPnPEntityInfo != null)
            {
                //read sensor pic
                var imgpath = AppDomain.CurrentDomain.BaseDirectory + "\\images\\sensor\\" + Models.CurrentDeviceInfo.CurrentPnPEntityInfo.PicName;
                // A missing picture file just leaves img_pnp without a source.
                if (File.Exists(imgpath))
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(imgpath, UriKind.Absolute);
                    bitmap.EndInit();
                    img_pnp.Source = bitmap;
                }

                //read sensor list
                lsb_sel.ItemsSource = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList;
            }
        }


        /// <summary>
        /// Searches the visual tree depth-first. It checks each child before descending into it and
        /// returns the first descendant of the requested type. It returns null when there is none,
        /// and it does not search inside a match.
        /// </summary>
        private ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildType)
                {
                    return child as ChildType;
                }
                else
                {
                    ChildType childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


        /// <summary>
        /// Walks a panel's children and recurses into Grids. When isAll is true it checks every
        /// CheckBox; otherwise it flips each one. Type names are compared exactly, so types derived
        /// from Grid or CheckBox are skipped. Flipping a three-state box whose IsChecked is null
        /// leaves it null.
        /// </summary>
        private void TraverseControl(UIElementCollection uiControls, bool isAll)
        {
            foreach (UIElement item in uiControls)
            {
                switch (item.GetType().Name)
                {
                    case "Grid":
                        TraverseControl((item as Grid).Children, isAll);
                        break;
                    case "CheckBox":
                        if (isAll)
                            (item as CheckBox).IsChecked = true;
                        else (item as CheckBox).IsChecked = !(item as CheckBox).IsChecked;
                        break;
                    default:
                        break;
                }
            }
        }

        private void Button_OpenAndClose_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                // The button's DataContext, turned into text, is used as the sensor Code.
                string code = btn.DataContext.ToString();
                //update the sensor status
                if (Models.CurrentDeviceInfo.CurrentPnPEntityInfo != null)
                {
                    // Only the first sensor with that Code is flipped. An unknown code flips
                    // nothing, but the refresh below still runs.
                    SensorEntity sensorEntity = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList.Find(a => a.Code == code);
                    if (sensorEntity != null)
                    {
                        sensorEntity.IsOpen = !sensorEntity.IsOpen;
                    }
                }
                _mainWindow.RefreshCurrentDeviceSensor();
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                // Checking and unchecking both request the same refresh.
                _mainWindow.RefreshCurrentDeviceSensor();
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                _mainWindow.RefreshCurrentDeviceSensor();
            }
        }

        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is Border)
            {
                Border border = sender as Border;
                // This is the same toggle as the button handler, and the border's colour also
                // shows the new state: one colour when the sensor is open, another when it is
                // closed.
                string code = border.DataContext.ToString();
                //update the sensor status
                if (Models.CurrentDeviceInfo.CurrentPnPEntityInfo != null)
                {
                    SensorEntity sensorEntity = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList.Find(a => a.Code == code);
                    if (sensorEntity != null)
                    {
                        sensorEntity.IsOpen = !sensorEntity.IsOpen;
                        if (sensorEntity.IsOpen)
                        {
                            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF009DE4"));
                        }
                        else
                            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5B5289"));
                    }
                }
                _mainWindow.RefreshCurrentDeviceSensor();
            }
        }
    }
}
