/*
 * Hosts the main window. On construction it registers itself with PageManager, initialises the
 * serial and language helpers, and shows one long-lived ucUSB page that the devices button brings
 * back. Choosing a device stores it in CurrentDeviceInfo and fills the sensor list, and picking a
 * sensor opens the sensor configuration page. AddDevices puts a started ucDevicePage01 in the
 * panel for each new device, then restarts ComSerialPort with the system's port names minus those
 * of the panel devices, and routes each reading by port name to its device.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalbeNia.Models;

namespace RalbeNia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //设备页面，保留已连接的设备
        private ucUSB _ucUSB;

        //设备面板中的设备
        private List<PnPEntityInfo> _panelDevices = new List<PnPEntityInfo>();

        public MainWindow()
        {
            InitializeComponent();

            PageManager.main = this;
            SerialPortHelper.Init();
            LanguageHelper.SetLanguage();

            _ucUSB = new ucUSB();
            _ucUSB._mainWindow = this;
            SetUserControl(_ucUSB);
        }

        public void SetUserControl(UserControl user)
        {
            content_main.Content = user;
        }

        public void SetCurrentDevice(PnPEntityInfo dev)
        {
            CurrentDeviceInfo.CurrentPnPEntityInfo = dev;
            CurrentDeviceInfo.CurrentDevice = new DevDataHost { dev_Code = dev.Dev_Type, dev_Name = dev.Name, pnPEntityInfo = dev };
            RefreshCurrentDeviceSensor();
        }

        public void RefreshCurrentDeviceSensor()
        {
            // Clearing first makes the list rebuild even when the same SensorList instance is
            // assigned again, because assigning an equal value to a dependency property raises no
            // change.
            lsb_sensor.ItemsSource = null;
            lsb_sensor.ItemsSource = CurrentDeviceInfo.CurrentPnPEntityInfo?.SensorList;
        }

        /// <summary>
        /// Adds a chart for each device not yet in the panel, then reads the panel devices' ports
        /// through ComSerialPort and hands each value to the device on that port.
        /// </summary>
        public void AddDevices(List<PnPEntityInfo> devices)
        {
            foreach (PnPEntityInfo device in devices)
            {
                // Devices already in the panel are skipped, matched by PnPEntityInfo's Equals, so
                // a repeated call adds no second page for the same device.
                if (_panelDevices.Contains(device))
                    continue;
                ucDevicePage01 page = new ucDevicePage01();
                page.entityInfo = device;
                page._mainWindow = this;
                device.showPage = page;
                page.Start();
                panel_devices.Children.Add(page);
                _panelDevices.Add(device);
            }

            // A failure anywhere in the port restart is logged and shown to the user, while the
            // pages added above stay in the panel.
            try
            {
                //释放扫描用的串口
                SerialPortHelper.Close();
                //关闭并丢弃上次打开的串口：Start 每次都给列表中的串口再注册一个回调，数据会重复
                ComSerialPort.Stop();
                ComSerialPort.SerialPortList.Clear();
                //只打开设备面板中设备的串口，跳过其余串口
                ComSerialPort.Init(SerialPort.GetPortNames().Except(_panelDevices.Select(a => a.Com)).ToArray());
                ComSerialPort.Start((com, length, data, value) =>
                {
                    // A reading is matched to a device by port name; a port with no panel device
                    // gives null, and its reading is dropped.
                    PnPEntityInfo device = _panelDevices.Find(a => a.Com == com);
                    device?.AddData(Convert.ToDouble(value));
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error("device panel start fail.", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void btn_devices_Click(object sender, RoutedEventArgs e)
        {
            SetUserControl(_ucUSB);
        }

        private void btn_sensors_Click(object sender, RoutedEventArgs e)
        {
            PageManager.LoadUserControl_Sensor_Status();
        }

        private void btn_start_Click(object sender, RoutedEventArgs e)
        {
            PageManager.LoadUserControl_Device_Open();
        }

        private void btn_settings_Click(object sender, RoutedEventArgs e)
        {
            new WindowSetting { Owner = this }.ShowDialog();
        }

        private void lsb_sensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting ItemsSource can raise this event with no selected item; the type test
            // skips that case, so no configuration page opens.
            if (lsb_sensor.SelectedItem is SensorEntity sensor)
            {
                CurrentDeviceInfo.CurrentSensorEntity = sensor;
                PageManager.LoadUserControl_Sensor_Config();
            }
        }
    }
}
