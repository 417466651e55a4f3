/*
 * A serial-port device view: the constructor binds it to the current device, runs that device's
 * Python script and decides which items are shown using the sensor list. Star opens the port with
 * SpParm and starts a timer that, while auto mode is on, sends the device's read command and
 * advances the elapsed-time counter. ReveiceComData takes hex chunks and joins them into packets.
 * It hands each packet to host, reruns the script, then redraws the chart or the table on the UI
 * thread. isAuto is shared by the checkbox, the pause button and reset; bShowChart is shared by
 * the view buttons, the per-packet refresh and the download.
 */
using HslCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalbeNia.Models;
using RalbeNia.Views;

namespace RalbeNia.Views
{
    /// <summary>
    /// ucCommView1.xaml 的交互逻辑
    /// </summary>
    public partial class ucCommView1 : MyUserControl
    {
        /// <summary>
        /// Script text, read once in the constructor and run there, then run again against host
        /// after every complete packet.
        /// </summary>
        string pyTxt = "";
        /// <summary>
        /// The instance created here is replaced by CurrentDeviceInfo.CurrentDevice in the
        /// constructor.
        /// </summary>
        public DevDataHost host = new DevDataHost();

        public MainWindow _mainWindow = null;
        public CsSerialPort mySerialPort = new CsSerialPort();

        //自动查询状态
        bool isAuto = true;

        //串口定时查询设备数据
        System.Timers.Timer timer = new System.Timers.Timer(500);
        /// <summary>
        /// The handler is kept in a field so Star can detach the one it attached on an earlier
        /// call.
        /// </summary>
        System.Timers.ElapsedEventHandler timerElapsed = null;

        //显示形态
        public bool bShowChart = true;

        /// <summary>
        /// Set from host.timerMillSeconds in the constructor. It serves as both the timer interval
        /// and the amount each tick adds to host.timeSpanCount.
        /// </summary>
        int timerMillSeconds = 500;

        /// <summary>
        /// Default port settings. Star passes them to SerialPortHelper, after closing the port,
        /// each time acquisition starts.
        /// </summary>
        public CsSerialPort.SerialPortParm SpParm = new CsSerialPort.SerialPortParm
        {
            strPortName = "COM5",
            strBaudRate = "115200",
            strDataBits = "8",
            strStopBits = "1",
            strParity = "0",
            nReceType = CsSerialPort.ReceType.HEX,
            nByteCnt = 10,
        };


        /// <summary>
        /// Hex text gathered across received chunks. It is emptied after each complete packet and
        /// after any error.
        /// </summary>
        string receviveStr = "";

        public ucCommView1()
        {
            InitializeComponent();

            // host must be set before DataContext and before the script path, which is built from
            // host.dev_Code.
            host = RalbeNia.Models.CurrentDeviceInfo.CurrentDevice;
            this.DataContext = host;

            this.UiSet();

            WpfPlot1.Plot.Style(figureBackground: System.Drawing.Color.FromArgb(55, 48, 94),
                dataBackground: System.Drawing.Color.FromArgb(55, 48, 94),
                grid: System.Drawing.Color.FromArgb(51, 44, 85),
                tick: System.Drawing.Color.FromArgb(255, 255, 255),
                axisLabel: System.Drawing.Color.FromArgb(255, 255, 255));


            // Registers this control with SerialPortHelper and sets its operate type to reading
            // data.
            SerialPortHelper.currMyUserControl = this;
            SerialPortHelper.serialPortOperateType = SerialPortOperateType.ReadData;

            ////加载py编程
            string strFile = System.AppDomain.CurrentDomain.BaseDirectory + "\\scripts\\" + this.host.dev_Code + ".py";
            // ReadAllText throws if scripts\<dev_Code>.py is absent, and nothing here catches it,
            // so the control is not created.
            pyTxt = System.IO.File.ReadAllText(strFile);
            IronPythonManager.ScriptExec(this.host, pyTxt);

            timerMillSeconds = host.timerMillSeconds;
            this.txt_dev_name.Text = host.dev_Name;


            // Each device item is matched by name against the sensor list, and the first match
            // wins. A closed sensor forces the item hidden whatever its IsDataShow says. Items
            // with no matching sensor keep their current isShowData.
            for (int i = 0; i < host.dev_Item.Count; i++)
            {
                for (int j = 0; j < CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList.Count; j++)
                {
                    if (host.dev_Item[i].itemName == CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList[j].Name)
                    {
                        //设备关闭了那就绝不显示
                        if (!CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList[j].IsOpen)
                        {
                            this.host.dev_Item[i].isShowData = false;
                        }
                        else
                        {
                            this.host.dev_Item[i].isShowData = CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList[j].IsDataShow;

                        }

                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Loads the six button icons from images\btns under the application base directory, each
        /// as an absolute-URI BitmapImage.
        /// </summary>
        private void UiSet()
        {
            //返回按钮图标
            string imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\back.png";
            Uri uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            BitmapImage mBitmapImage = new BitmapImage(uriiImgPath);
            img_back.Source = mBitmapImage;

            //暂停按钮图标
            imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\pause.png";
            uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            mBitmapImage = new BitmapImage(uriiImgPath);
            img_pause.Source = mBitmapImage;

            //显示数据按钮图标
            imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\chart.png";
            uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            mBitmapImage = new BitmapImage(uriiImgPath);
            img_chart.Source = mBitmapImage;

            //显示数据按钮图标
            imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\table.png";
            uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            mBitmapImage = new BitmapImage(uriiImgPath);
            img_table.Source = mBitmapImage;

            //保存按钮图标
            imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\download.png";
            uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            mBitmapImage = new BitmapImage(uriiImgPath);
            img_download.Source = mBitmapImage;

            //重置按钮图标
            imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\reset.png";
            uriiImgPath = new Uri(imgPath, UriKind.Absolute);
            mBitmapImage = new BitmapImage(uriiImgPath);
            img_reset.Source = mBitmapImage;
        }


        /// <summary>
        /// 串口数据接收
        /// </summary>
        /// <param name="bufSend"></param>
        public override void ReveiceComData(byte[] bufSend)
        {
            try
            {
                // The check below compares hex text, so it depends on byteToHexStr producing the
                // spaced "0D 0A" form for CR LF.
                string tmpRecvStr = HexHelper.byteToHexStr(bufSend);
                // A device packet is complete only once the joined hex text ends with the CR LF pair
                // "0D 0A", even when CR and LF come in different chunks; chunks without it are
                // appended and held until the terminator arrives.
                if (!(receviveStr + tmpRecvStr).Trim().EndsWith("0D 0A"))
                {
                    receviveStr += tmpRecvStr;
                }
                else
                {
                    receviveStr += tmpRecvStr;

                    //我们认为一个数据包结束
                    host.ReveiceComDataString(receviveStr.Trim());

                    // The buffer is cleared before the script runs, so a script failure cannot
                    // leave a finished packet behind to be joined to the next one.
                    receviveStr = "";

                    IronPythonManager.ScriptExec(this.host, this.pyTxt);


                    //任务
                    Task task = new Task(() =>
                    {
                        if (host != null)
                        {
                            if (bShowChart)
                            {
                                // X positions are 1-based and sized by the first item's sample
                                // count. For example, 3 samples give xs = {1, 2, 3}. Every plotted
                                // item must hold at least xs.Count samples for GetRange to
                                // succeed.
                                List<double> xs = new List<double>();

                                if (host.dev_Item.Count > 0)
                                {
                                    for (int i = 0; i < host.dev_Item[0].Datas.Count; i++)
                                    {
                                        xs.Add(i + 1);
                                    }
                                }
                                this.Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        // The plot is rebuilt from scratch for every packet, not
                                        // appended to.
                                        this.WpfPlot1.Plot.Clear();

                                        // If the first item has no samples yet, the plot stays
                                        // cleared and nothing is rendered.
                                        if (xs.Count > 0)
                                        {
                                            for (int i = 0; i < host.dev_Item.Count; i++)
                                            {
                                                if (host.dev_Item[i].Datas.Count > 0 && host.dev_Item[i].isShowData)
                                                {
                                                    // Only as many samples as xs holds are plotted; a
                                                    // packet may add more on the serial thread meanwhile.
                                                    this.WpfPlot1.Plot.AddScatter(xs.ToArray(), host.dev_Item[i].Datas.GetRange(0, xs.Count).ToArray(),
                                                        color: host.dev_Item[i].lineColor, lineWidth: 1,
                                                        markerSize: 1,
                                                        markerShape: ScottPlot.MarkerShape.filledCircle,
                                                        lineStyle: ScottPlot.LineStyle.Solid,
                                                        label: host.dev_Item[i].itemDesc);
                                                }
                                            }
                                            // The legend lists each added series by its itemDesc
                                            // label.
                                            this.WpfPlot1.Plot.Legend(enable: true, location: ScottPlot.Alignment.UpperCenter);
                                            this.WpfPlot1.Render(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // This exception propagates out of Invoke into the task,
                                        // not into the catch of ReveiceComData.
                                        throw new Exception("show chart err." + ex.Message);
                                    }
                                });
                            }
                            else
                            {
                                //表格模式
                                this.Dispatcher.Invoke(() =>
                                {
                                    // The grid binds to a copy of dtRecords, so it shows a
                                    // snapshot while host keeps adding rows to the original.
                                    this.DataGrid1.ItemsSource = host.dtRecords.Copy().DefaultView;
                                });
                            }
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                // A packet that cannot be handled is dropped, so the next one starts clean.
                receviveStr = "";
                LogHelper.Error("receive data err.", ex);
            }
        }

        /// <summary>
        /// Starts acquisition by setting the running flag, reopening the port with SpParm, and
        /// rewiring and enabling the timer.
        /// </summary>
        public void Star()
        {
            CurrentDeviceInfo.IsRunning = true;

            //开始采集
            SerialPortHelper.Close();
            SerialPortHelper.SpParm = SpParm;
            SerialPortHelper.Open();

            timer.Interval = timerMillSeconds;
            // The handler of an earlier Star is taken off first, so every tick runs the query and
            // the clock update once.
            timer.Elapsed -= timerElapsed;
            timerElapsed = (object sender, System.Timers.ElapsedEventArgs eventArgs) =>
            {
                try
                {
                    if (isAuto)
                    {
                        // The clock advances by the nominal interval, not by measured time. At 500
                        // ms, two ticks add one second.
                        this.host.timeSpanCount = this.host.timeSpanCount.Add(new TimeSpan(0, 0, 0, 0, timerMillSeconds));
                        // With an empty read command, no query is sent but the clock still runs.
                        if (!string.IsNullOrEmpty(host.dev_Read_Cmd))
                            QueryData(host.dev_Read_Cmd);
                    }
                }
                catch (Exception ex) { }

                try
                {
                    // System.Timers.Timer raises Elapsed on a pool thread, so the text box is
                    // updated through the Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        // Only the hours component is printed, so 1 day 02:03:04 shows as
                        // "02:03:04" and 01:02:03.5 shows as "01:02:03".
                        this.txt_time_count.Text = string.Format("{0:hh\\:mm\\:ss}", this.host.timeSpanCount);
                    });
                }
                catch (Exception ex) { }
            };
            timer.Elapsed += timerElapsed;
            timer.Enabled = true;
        }

        /// <summary>
        /// Stops the timer and clears the running flag. The serial port is left open, and Star
        /// closes and reopens it.
        /// </summary>
        public override void Stop()
        {
            CurrentDeviceInfo.IsRunning = false;

            timer.Enabled = false;
            timer.Stop();
        }

        /// <summary>
        /// Sends only when SerialPortHelper holds a port. Success is written to the console and a
        /// failed send is not reported.
        /// </summary>
        void QueryData(string cmd)
        {
            if (SerialPortHelper.mySerialPort != null)
            {
                //发送数据
                bool ok = SerialPortHelper.SendCmd(cmd);
                if (ok)
                {
                    Console.WriteLine("send=>" + cmd);
                }
            }
        }


        /// <summary>
        /// Shares isAuto with the pause button and reset, so whichever changed it last decides
        /// whether ticks query.
        /// </summary>
        private void c_auto_Checked(object sender, RoutedEventArgs e)
        {
            this.isAuto = true;
        }

        private void c_auto_Unchecked(object sender, RoutedEventArgs e)
        {
            this.isAuto = false;
        }


        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageManager.LoadUserControl_Device_Open();
        }

        /// <summary>
        /// Toggles auto querying and swaps the icon: pause.png while running, play.png while
        /// paused.
        /// </summary>
        private void btn_pause_Click(object sender, RoutedEventArgs e)
        {
            this.isAuto = !this.isAuto;

            if (this.isAuto)
            {
                //暂停按钮图标
                string imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\pause.png";
                Uri uriiImgPath = new Uri(imgPath, UriKind.Absolute);
                BitmapImage mBitmapImage = new BitmapImage(uriiImgPath);
                img_pause.Source = mBitmapImage;
            }
            else
            {
                //暂停按钮图标
                string imgPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\images\\btns\\play.png";
                Uri uriiImgPath = new Uri(imgPath, UriKind.Absolute);
                BitmapImage mBitmapImage = new BitmapImage(uriiImgPath);
                img_pause.Source = mBitmapImage;
            }
        }

        /// <summary>
        /// Besides switching the visible panel, this makes later packets redraw the chart and makes
        /// download save an image.
        /// </summary>
        private void btn_chart_Click(object sender, RoutedEventArgs e)
        {
            this.bShowChart = true;
            if (this.bShowChart)
            {
                this.border_chart.Visibility = Visibility.Visible;
                this.border_table.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Later packets then refresh the table snapshot instead of the chart, and download exports
        /// Excel.
        /// </summary>
        private void btn_table_Click(object sender, RoutedEventArgs e)
        {
            this.bShowChart = false;
            if (!this.bShowChart)
            {
                this.border_chart.Visibility = Visibility.Hidden;
                this.border_table.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears all gathered data: records, item values, the receive count and the clock.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            var wasAuto = isAuto;

            try
            {
                // Querying is turned off, and the UI thread then blocks for 500 ms before anything
                // is cleared.
                isAuto = false;

                System.Threading.Thread.Sleep(500);

                if (this.host == null)
                {
                    return;
                }

                if (this.host.dtRecords != null)
                {
                    this.host.dtRecords.Rows.Clear();
                }
                foreach (var item in host.dev_Item)
                {
                    item.ValueClear();
                }
                this.host.receiveCount = 0;
                this.host.timeSpanCount = TimeSpan.Zero;
            }
            catch (Exception ex) { }

            // The earlier auto state is put back after clearing, including when clearing threw.
            isAuto = wasAuto;
        }

        /// <summary>
        /// Chart mode saves the plot as an image. Table mode writes a snapshot of dtRecords to an
        /// .xlsx file picked by the user.
        /// </summary>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            if (bShowChart)
            {
                WpfPlot1.SaveAsImage();
            }
            else
            {
                System.Windows.Forms.SaveFileDialog fc = new System.Windows.Forms.SaveFileDialog();
                fc.Filter = "Excel Files (*.xlsx)|*.xlsx";
                if (fc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        string filePath = fc.FileName;
                        // The export works on a copy, so rows arriving meanwhile do not change
                        // what is written.
                        var dt = this.host.dtRecords.Copy();

                        Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook();
                        Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];

                        //向单元格中写入标题
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // Row 0 holds the column names, so data row i is written to sheet row
                            // i + 1.
                            sheet.Cells[0, i].PutValue(dt.Columns[i].ToString());
                        }

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            for (int j = 0; j < this.host.dtRecords.Columns.Count; j++)
                            {
                                // Every value is written as its ToString text, so numbers land in
                                // text cells.
                                sheet.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                            }
                        }
                        // Any failure in building or saving the workbook is shown in a message
                        // box, and nothing else is done.
                        workbook.Save(filePath, Aspose.Cells.SaveFormat.Xlsx);
                        dt.Clear();
                        dt = null;
                    }
                    catch (Exception ex) { MessageBox.Show(ex.Message); }

                }
            }
        }



    }
}
