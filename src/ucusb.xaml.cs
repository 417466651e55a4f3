/*
 * Panel that finds devices on serial ports, lists them and connects one at a time. A scan probes
 * every port name on a background task. It keeps only ports that answered with a device type for
 * which config\<type>.ini exists, storing them in the shared SerialPortHelper.deviceList and in
 * usbDeviceList, which lsb shows. Connecting moves a device into usbDeviceSelectedList (shown in
 * lsb_sel), loads its sensors, stops ComSerialPort and hands the device to the owning MainWindow.
 * Disconnecting only moves the device back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RalbeNia
{
    /// <summary>
    /// ucusb.xaml 的交互逻辑
    /// </summary>
    public partial class ucUSB : UserControl
    {
        /// <summary>
        /// Devices from the last scan that are not connected. Each scan replaces this with a new
        /// list.
        /// </summary>
        public List<PnPEntityInfo> usbDeviceList { get; set; }
        public List<PnPEntityInfo> usbDeviceSelectedList { get; set; }



        public MainWindow _mainWindow = null;

        public ucUSB()
        {
            InitializeComponent();

            usbDeviceSelectedList = new List<PnPEntityInfo>();
            // Starts the first scan as soon as the control exists; the handler does not use the
            // null sender and args.
            btn_refresh_Click(null, null);
        }



        //正在扫描时不再开始新的扫描
        bool bScanning = false;

        /// <summary>
        /// Scans on a background task so the UI stays responsive, since each port can take over a
        /// second. bScanning is set here and cleared by the continuation on the UI thread, so
        /// clicks during a scan do nothing.
        /// </summary>
        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            if (bScanning)
                return;
            bScanning = true;
            Task task = new Task(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lsb.ItemsSource = null;
                }));
                this.Dispatcher.Invoke(new Action(() =>
                {
                }));
                usbDeviceList = new List<PnPEntityInfo>();
                // The shared list is rebuilt from scratch, so devices that are no longer present
                // drop out.
                SerialPortHelper.deviceList.Clear();
                string[] ports = SerialPort.GetPortNames();
                foreach (string port in ports)
                {
                    PnPEntityInfo entityInfo = new PnPEntityInfo();
                    entityInfo.Com = port;
                    entityInfo.Description = "未知";
                    GetCom_DeviceType(entityInfo);
                    // A port is kept only if it answered with a type and the matching ini file
                    // exists; the display Name comes from that file's Sensor section. Ports whose
                    // type has no ini file are dropped without a log line.
                    if (entityInfo.bDev_Type_Data_Back)
                    {
                        //根据型号获取配置表
                        string type = entityInfo.Dev_Type;
                        string filepath = AppDomain.CurrentDomain.BaseDirectory + "config\\" + type + ".ini";
                        if (File.Exists(filepath))
                        {
                            IniHelper ini = new IniHelper(filepath);
                            entityInfo.Name = ini.ReadValue("Sensor", "Name");
                            SerialPortHelper.deviceList.Add(entityInfo);
                        }
                    }
                    else
                    {
                        //不识别则丢弃
                        Console.WriteLine("未识别," + entityInfo.Com + ",丢弃");
                    }
                }
                // usbDeviceList holds the same device objects but is a separate list, so Connect
                // and DisConnect can move entries without changing SerialPortHelper.deviceList.
                for (int i = 0; i < SerialPortHelper.deviceList.Count; i++)
                {
                    usbDeviceList.Add(SerialPortHelper.deviceList[i]);
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lsb.ItemsSource = usbDeviceList;
                }));
            });
            task.Start();
            // A plain ContinueWith runs whether the scan finished or threw, so the flag is cleared
            // either way.
            task.ContinueWith(a =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    bScanning = false;
                }));
            });
        }

        /// <summary>
        /// Find Usb Devices
        /// </summary>
        /// <param name="VendorID"></param>
        /// <param name="ProductID"></param>
        /// <param name="ClassGuid"></param>
        /// <returns></returns>
        public static List<PnPEntityInfo> WhoUsbDevice(UInt16 VendorID, UInt16 ProductID, Guid ClassGuid)
        {
            List<PnPEntityInfo> pnpInfo = new List<PnPEntityInfo>();

            // Finds USB devices through WMI, where each Win32_USBControllerDevice row links a
            // controller to a dependent PnP entity. A VendorID or ProductID of 0, or a ClassGuid
            // of Guid.Empty, matches anything. Returns null, not an empty list, when nothing
            // matches.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice");
            ManagementObjectCollection pnpEntities = searcher.Get();

            //get pnp_VID_
            //get pnp_PID_
            if (pnpEntities != null)
            {
                foreach (ManagementObject entity in pnpEntities)
                {
                    // Dependent is a WMI object path. The text after its first '=' is the quoted
                    // DeviceID, which is reused as is in the WHERE clause below.
                    string dependent = (entity["Dependent"] as string).Split('=')[1];
                    string strPattern = @"VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}";
                    Match m = Regex.Match(dependent, strPattern);
                    if (m.Success)
                    {
                        //match VendorID
                        UInt16 vID = Convert.ToUInt16(m.Value.Substring(4, 4), 16);
                        if (VendorID != 0 && VendorID != vID)
                            continue;

                        //match productID
                        UInt16 pID = Convert.ToUInt16(m.Value.Substring(13, 4), 16);
                        if (ProductID != 0 && ProductID != pID)
                            continue;

                        //match classGuid
                        ManagementObjectSearcher pnp = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID=" + dependent);
                        ManagementObjectCollection pnper = pnp.Get();
                        if (pnper != null)
                        {
                            foreach (ManagementObject pn in pnper)
                            {
                                Guid guid = new Guid(pn["ClassGuid"] as string);
                                if (ClassGuid != Guid.Empty && ClassGuid != guid)
                                    continue;

                                PnPEntityInfo tmpInfo = new PnPEntityInfo();
                                tmpInfo.PNPDeviceID = pn["PNPDeviceID"] as string;//ID
                                tmpInfo.Name = pn["Name"] as string;
                                tmpInfo.Description = pn["Description"] as string;//描述
                                tmpInfo.Service = pn["Service"] as string;
                                tmpInfo.Status = pn["Status"] as string;
                                tmpInfo.VendorID = vID;
                                tmpInfo.ProductID = pID;
                                tmpInfo.ClassGuid = guid;
                                pnpInfo.Add(tmpInfo);
                            }
                        }
                        pnper?.Dispose();
                        pnp.Dispose();
                    }
                }
            }

            pnpEntities?.Dispose();
            searcher.Dispose();
            if (pnpInfo.Count == 0)
                return null;
            else
                return pnpInfo;
        }

        /// <summary>
        /// Sends the whole unconnected list to MainWindow.AddDevices, not a selection. An empty or
        /// missing list shows a prompt instead.
        /// </summary>
        private void btn_add_devicepanel_Click(object sender, RoutedEventArgs e)
        {
            if (usbDeviceList == null || usbDeviceList.Count <= 0)
            {
                MessageBox.Show("请选择设备");
                return;
            }
            if (_mainWindow != null)
            {
                // devicelist to add items
                _mainWindow.AddDevices(this.usbDeviceList);
            }
        }



        private void OpenNext()
        {
            ComSerialPort.Stop();
        }

        int waittimes = 0;
        /// <summary>
        /// Probes one port with up to four requests: two through SerialPortHelper.GetDeviceType,
        /// then two through GetDeviceType_9600, whose log lines name 115200 and 9600 baud. After
        /// each request that reports success, it polls bDev_Type_Data_Back every 50 ms. waittimes
        /// runs 0, 50 … 250, so six sleeps give about 300 ms per attempt. Only other code can set
        /// the flag while this thread sleeps. Once the flag is set, the remaining attempts are
        /// skipped, and a request that reports failure is followed at once by the next one.
        /// </summary>
        private void GetCom_DeviceType(PnPEntityInfo entityInfo)
        {
            entityInfo.Description = "";
            waittimes = 0;
            //发送第1次广播获取设备类型
            bool isSuccess = false;
            Console.WriteLine("发送广播第1次," + entityInfo.Com + ",115200");
            isSuccess = SerialPortHelper.GetDeviceType(entityInfo);
            waittimes = 0;
            while (isSuccess && entityInfo.bDev_Type_Data_Back == false && waittimes < 300)
            {
                Thread.Sleep(50);
                waittimes = waittimes + 50;
                Console.WriteLine("等待类型回复," + entityInfo.Com + ",115200");
            }

            if (entityInfo.bDev_Type_Data_Back)
                return;

            //发送第2次广播获取设备类型
            Console.WriteLine("发送广播第2次," + entityInfo.Com + ",115200");
            isSuccess = SerialPortHelper.GetDeviceType(entityInfo);
            waittimes = 0;
            while (isSuccess && entityInfo.bDev_Type_Data_Back == false && waittimes < 300)
            {
                Thread.Sleep(50);
                waittimes = waittimes + 50;
                Console.WriteLine("等待类型回复," + entityInfo.Com + ",115200");
            }

            if (entityInfo.bDev_Type_Data_Back)
                return;



            //还没有识别到设备类型，可能波特率是9600，则改用9600广播
            Console.WriteLine("超时无回复,变更广播波特率," + entityInfo.Com + ",9600");


            //发送第3次广播获取设备类型
            Console.WriteLine("发送广播第3次," + entityInfo.Com + ",9600");
            isSuccess = SerialPortHelper.GetDeviceType_9600(entityInfo);
            waittimes = 0;
            while (isSuccess && entityInfo.bDev_Type_Data_Back == false && waittimes < 300)
            {
                Thread.Sleep(50);
                waittimes = waittimes + 50;
                Console.WriteLine("等待类型回复," + entityInfo.Com + ",9600");
            }

            if (entityInfo.bDev_Type_Data_Back)
                return;

            //发送第4次广播获取设备类型
            Console.WriteLine("发送广播第4次," + entityInfo.Com + ",9600");
            isSuccess = SerialPortHelper.GetDeviceType_9600(entityInfo);
            waittimes = 0;
            while (isSuccess && entityInfo.bDev_Type_Data_Back == false && waittimes < 300)
            {
                Thread.Sleep(50);
                waittimes = waittimes + 50;
                Console.WriteLine("等待类型回复," + entityInfo.Com + ",9600");
            }
        }


        private void Button_Connect_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                // The button's DataContext, converted with ToString, is the port name.
                string com = btn.DataContext.ToString();
                Connect(com);
            }
        }

        /// <summary>
        /// Because the earlier device is put back first, reconnecting the same port works: it is
        /// found again in usbDeviceList and moved back to the selected list.
        /// </summary>
        private void Connect(string com)
        {
            // Only one device is connected at a time: the one connected before goes back to the
            // unconnected list.
            usbDeviceList.AddRange(usbDeviceSelectedList);
            usbDeviceSelectedList.Clear();
            // This returns when the last scan found nothing, even after the earlier device has
            // been moved back.
            if (SerialPortHelper.deviceList == null || SerialPortHelper.deviceList.Count <= 0)
                return;
            PnPEntityInfo entityInfo = usbDeviceList.Find(a => a.Com == com);

            if (entityInfo == null)
                return;
            if (entityInfo.Dev_Type == "")
            {
                MessageBox.Show("未识别的设备");
            }
            else
            {
                //add to selected list
                //remove from not selected list
                GetSensorItems(entityInfo);
                usbDeviceSelectedList.Add(entityInfo);
                usbDeviceList.Remove(entityInfo);

                //refresh lsb_sel and lsb
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // ItemsSource is cleared before being set again because assigning the same
                    // List instance is no change, and a plain List raises no notifications, so the
                    // boxes would not redraw.
                    lsb_sel.ItemsSource = null;
                    lsb_sel.ItemsSource = usbDeviceSelectedList;

                    lsb.ItemsSource = null;
                    lsb.ItemsSource = usbDeviceList;
                }));


                //refresh currentdevice
                OpenNext();
                // OpenNext has already stopped ComSerialPort before the main window is handed the
                // device.
                _mainWindow.SetCurrentDevice(entityInfo);
            }
        }

        /// <summary>
        /// 断联
        /// </summary>
        /// <param name="com"></param>
        private void DisConnect(string com)
        {
            // Only the lists change here; ComSerialPort and the main window's current device are
            // left as they are. An empty selection or an unknown port does nothing.
            if (usbDeviceSelectedList == null || usbDeviceSelectedList.Count <= 0)
                return;
            PnPEntityInfo entityInfo = usbDeviceSelectedList.Find(a => a.Com == com);

            if (entityInfo == null)
                return;
            //add to list
            //remove from selected list
            usbDeviceList.Add(entityInfo);
            usbDeviceSelectedList.Remove(entityInfo);
            //refresh lsb_sel and lsb
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                lsb_sel.ItemsSource = null;
                lsb_sel.ItemsSource = usbDeviceSelectedList;

                lsb.ItemsSource = null;
                lsb.ItemsSource = usbDeviceList;
            }));
        }

        /// <summary>
        /// Rebuilds a device's sensors from config\&lt;Dev_Type&gt;.ini. The Sensor section gives
        /// Name, PicName and Items, a comma-separated list of section names; with Items=A,B,
        /// sections A and B each become one SensorEntity. Names are not trimmed, so a space after a
        /// comma becomes part of the next name.
        /// </summary>
        private void GetSensorItems(PnPEntityInfo dev)
        {
            try
            {
                // Cleared first so reconnecting does not duplicate sensors. After a failure, the
                // list keeps only the sensors fully read before it.
                dev.SensorList.Clear();

                string filepath = AppDomain.CurrentDomain.BaseDirectory + "config\\" + dev.Dev_Type + ".ini";
                if (!File.Exists(filepath))
                {
                    System.Windows.MessageBox.Show("Sensor info is not exists. Please check config files.");
                    return;
                }
                IniHelper ini = new IniHelper(filepath);
                dev.Name = ini.ReadValue("Sensor", "Name");
                dev.PicName = ini.ReadValue("Sensor", "PicName");
                string items = ini.ReadValue("Sensor", "Items");
                if (string.IsNullOrEmpty(items))
                    return;
                string[] sensors = items.Split(',');

                foreach (string s in sensors)
                {
                    SensorEntity entity = new SensorEntity();
                    entity.Code = ini.ReadValue(s, "Code");
                    entity.Name = ini.ReadValue(s, "Name");
                    entity.Desc = ini.ReadValue(s, "Desc");
                    // An empty or non-numeric value throws, and the catch below shows the error;
                    // loading ends at that sensor.
                    entity.Accuracy = Convert.ToDouble(ini.ReadValue(s, "Accuracy"));
                    entity.Offset = Convert.ToDouble(ini.ReadValue(s, "Offset"));
                    entity.Min = Convert.ToDouble(ini.ReadValue(s, "Min"));
                    entity.Max = Convert.ToDouble(ini.ReadValue(s, "Max"));
                    entity.ColorString = ini.ReadValue(s, "ColorString");
                    entity.Unit = ini.ReadValue(s, "Unit");
                    entity.PicName = ini.ReadValue(s, "PicName");
                    entity.ValueRange = ini.ReadValue(s, "ValueRange");
                    entity.UnitRange = ini.ReadValue(s, "UnitRange");

                    //read sensor pic
                    var imgpath = AppDomain.CurrentDomain.BaseDirectory + "\\images\\sensor\\" + entity.PicName;
                    if (File.Exists(imgpath))
                    {
                        var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(imgpath, UriKind.Absolute);
                        bitmap.EndInit();
                        entity.PreviewImage = bitmap;
                    }

                    dev.SensorList.Add(entity);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("read sensor info err.", ex);
                System.Windows.MessageBox.Show("Sensor info is wrong. Please check config files. " + ex.Message);
            }
        }

        private void Button_DisConnect_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                // The port name comes from the DataContext, as for the connect button.
                string com = btn.DataContext.ToString();
                DisConnect(com);
            }
        }

        private void btn_USB_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_Bluetooth_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
