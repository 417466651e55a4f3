/*
 * Keeps a static list of serial ports and turns framed device replies into decoded values for a
 * caller-supplied callback. Init scans the system's port names, builds a SerialPort for each one
 * using the static line settings, and marks each as status 99. Start needs that list to be filled.
 * For each port it starts a thread that hooks a DataReceived handler, opens the port and sends a
 * start frame. The handler joins incoming bytes as hex text, keeping a per-port remainder in
 * HtReceive. It cuts out one reply that begins with AA 55 82, answers it, and sends decoded values
 * to the callback. HtStatus, HtType and HtReceive are synchronized tables keyed by port name and
 * shared by these threads. Stop closes the open ports and sets status 99 again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Linq;
using System.Management;
using System.Timers;
using System.Windows.Forms;
using System.Text;

using Timer = System.Timers.Timer;
using System.Collections.Concurrent;
namespace RalbeNia
{
    /// <summary>
    /// windows端com口控制类库
    /// </summary>
    public static class ComSerialPort
    {
        /// <summary>
        /// 默认使用115200波特率 
        /// </summary>
        public static int BaudRate { get; set; } = 115200;
        /// <summary>
        /// 默认数据为8位 
        /// </summary>
        public static int DataBits { get; set; } = 8;
        /// <summary>
        /// 默认停止位为 1 
        /// </summary>
        public static StopBits StopBits { get; set; } = StopBits.One;
        /// <summary> 
        /// 默认无奇偶校验位  
        /// </summary>
        public static Parity Parity { get; set; } = Parity.None;
        /// <summary>
        /// 当前用到的com口集合一窗体应用程序中会启用多个接口  
        /// </summary>
        public static List<SerialPort> SerialPortList = new List<SerialPort>();

        /// <summary>
        /// 当前com口参数集合 
        /// </summary>
        public static Hashtable HtStatus = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// 当前com口参数类型集合
        /// </summary> 
        public static Hashtable HtType = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// 当前com口还未处理完的接收数据
        /// </summary>
        private static Hashtable HtReceive = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// 获取计算机上的可用串口加加入到对象回话
        /// </summary>
        /// <param name="arry">指定com列表串口集合 可空</param>
        /// <param name="IsOpenTest">判断是否可以打开 默认false</param>
        public static void Init(string[] arry = null, bool IsOpenTest = false)
        {
            string[] getComName = SerialPort.GetPortNames();
            foreach (var comName in getComName)
            {
                try
                {
                    // Ports named in arry are skipped, not chosen, so a null arry takes every port
                    // the system reports.
                    if (arry != null && arry.Contains(comName))
                        continue;
                    SerialPort p = null;
                    // A port already in the list is reused as is. Calling Init again does not
                    // apply changed BaudRate, DataBits, StopBits or Parity values to it.
                    if (SerialPortList.Where(S => S.PortName == comName).ToList().Count == 0)
                    {
                        p = new SerialPort
                        {
                            PortName = comName,
                            BaudRate = BaudRate,
                            DataBits = DataBits,
                            StopBits = StopBits,
                            Parity = Parity
                        };
                        SerialPortList.Add(p);
                    }
                    else
                        p = SerialPortList.Where(S => S.PortName == comName).ToList()[0];

                    // If the open test throws, the error is logged and the port is taken out of
                    // SerialPortList.
                    if (IsOpenTest)
                    {
                        // Close runs even when the port was already open. An open test run after
                        // Start therefore closes ports that Start opened.
                        if (!p.IsOpen)
                            p.Open();

                        p.Close();
                    }

                    // StatusFormat shows 99 as "初始化". Start later replaces it with 0.
                    HtStatus[comName] = 99;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                    SerialPortList.RemoveAll(S => S.PortName == comName);
                }
            }
        }

        /// <summary>
        /// 开启线程监听当前com口进行操作
        /// </summary>
        /// <param name="action">回调委托动作 监听 com口 获取数据解析 com口名称、com口长度、原始数据、解析后的值</param>
        public static void Start(Action<string, int, string, string> action, bool isFilter = true)
        {
            // This is reached when Init was not called, or when every port failed its open test
            // and was removed.
            if (SerialPortList.Count == 0)
                throw new Exception("找不到串口,请检查串口是否接好并通电!");

            foreach (var serialPort in SerialPortList)
            {
                // There is one thread per port. It only hooks the handler, opens the port and
                // sends the start frame, then ends. Replies are handled later on the SerialPort's
                // own event thread.
                var thread = new Thread(() =>
                {
                    HtStatus[serialPort.PortName] = 0;
                    //注册回调
                    //解析数据操作
                    serialPort.DataReceived += (object obj, SerialDataReceivedEventArgs b) =>
                    {
                        SerialPort sp = obj as SerialPort;
                        // Each event reads only the bytes available at that moment; they are joined
                        // to what earlier events left for this port.
                        byte[] getByte = new byte[sp.BytesToRead];
                        sp.Read(getByte, 0, getByte.Length);

                        StringBuilder builder = new StringBuilder(HtReceive[sp.PortName] as string);
                        foreach (byte b2 in getByte)
                        {
                            // Each byte becomes two lowercase hex digits. The text is upper-cased
                            // below so that the search for "AA5582" and the substring offsets
                            // match.
                            builder.AppendFormat("{0:x2}", b2);
                        }
                        string hexString = builder.ToString().ToUpper();

                        // A reply can be split over several events or follow other bytes: it is
                        // looked for on a byte boundary, bytes before it are dropped, and an
                        // incomplete reply is kept for the next event.
                        int start = hexString.IndexOf("AA5582");
                        // An odd index means the match straddles two bytes, so the search
                        // continues past it. When IndexOf returns -1, -1 % 2 is -1 in C#, so the
                        // loop also stops when nothing is found.
                        while (start % 2 == 1)
                            start = hexString.IndexOf("AA5582", start + 1);
                        // The header is 3 bytes plus a length byte (8 hex characters), followed by
                        // length payload bytes. For example, "AA558203050102" gives start 0 and
                        // length "03" = 3, so end = 0 + 8 + 6 = 14. A missing or
                        // shorter-than-8-character header gives int.MaxValue, which forces the
                        // keep-for-later branch.
                        int end = start < 0 || hexString.Length < start + 8 ? int.MaxValue : start + 8 + Hex2Ten(hexString.Substring(start + 6, 2)) * 2;
                        if (end > hexString.Length)
                        {
                            // With no header found, only the last 4 hex characters are kept. A
                            // header whose first one or two bytes arrived at the end of this event
                            // can still be matched once the rest arrives.
                            HtReceive[sp.PortName] = start < 0 ? hexString.Substring(Math.Max(0, hexString.Length - 4)) : hexString.Substring(start);
                            return;
                        }
                        // Whatever follows this reply, even another complete reply, is stored here
                        // and is only examined on the next DataReceived event.
                        HtReceive[sp.PortName] = hexString.Substring(end);
                        // The offsets below count from the start of the reply, which now begins
                        // with AA 55 82.
                        hexString = hexString.Substring(start, end - start);
                        if (hexString.IndexOf("AA5582") > -1)
                        {

                            // The length byte is read with Hex2Ten, so "0A" gives 10 here. This
                            // differs from the decimal parsing of the type byte below.
                            int length = Hex2Ten(hexString.Substring(6, 2));
                            // A one-byte payload is taken as the device type. It is answered at
                            // once with the fixed acknowledge frame, and the port's status moves
                            // to 1.
                            if (length == 1)
                            {
                                string getType = hexString.Substring(8, length * 2);

                                HtType[sp.PortName] = getType;

                                var backSend = "AA 55 02 01 01 44 4C";

                                ComSerialPort.SendWrite(sp, ComSerialPort.HexStringToByte(backSend));
                                HtStatus[sp.PortName] = 1;
                            }
                            else
                            {
                                try
                                {
                                    // A longer payload is one type byte followed by length-1 value
                                    // bytes. For example, payload "050102" gives type "05" and
                                    // value "0102". The type is parsed as decimal, so "12" becomes
                                    // 12, and "0A" throws and is logged.
                                    var getStr = hexString.Substring(8, length * 2);
                                    var type = getStr.Substring(0, 2);
                                    HtType[sp.PortName] = type;
                                    var value = getStr.Substring(2, (length - 1) * 2);
                                    DeviceType devType = (DeviceType)int.Parse(type);

                                    // The device type and the value hex go to
                                    // DataExpansion.JieMI2. Its hex result is read as a number;
                                    // for example, "01F4" gives 1×256 + 15×16 + 4 = 500.
                                    var getValue2 = DataExpansion.JieMI2(devType, value);
                                    int getValue = Hex2Ten(getValue2);
                                    // Arguments are the port name, the payload length, the whole
                                    // reply in hex and the decoded value in decimal.
                                    action.Invoke(sp.PortName, length, hexString, getValue.ToString());
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Error("数据解析错误！", ex);
                                }
                            }

                            //如果是刚开启的串口status必须是0
                            if (HtStatus[sp.PortName].ToString() == "0")
                            {
                                // On a freshly started port (status 0), the first complete reply
                                // gets the acknowledge frame once. Setting status to 1 stops later
                                // replies from repeating it.
                                var backSend = "AA 55 02 01 01 44 4C";

                                ComSerialPort.SendWrite(sp, ComSerialPort.HexStringToByte(backSend));
                                HtStatus[sp.PortName] = 1;
                            } 
                        }
      
                    };
                    // The status is reset and any leftover text from an earlier run is dropped
                    // before opening, so stale partial bytes are not joined to the new stream.
                    HtStatus[serialPort.PortName] = 0;
                    HtReceive.Remove(serialPort.PortName);

                    //开启com口
                    try
                    {
                        if (!serialPort.IsOpen)
                            serialPort.Open();
     
                        // The handler above is already attached when this start frame goes out, so
                        // the device's first reply cannot be missed.
                        var sendData = "AA 55 01 00 7C 30";
     
                        byte[] getbyte = HexStringToByte(sendData);

                        SendWrite(serialPort, getbyte);
                    }
                    catch (Exception ex)
                    {
                        // On failure the port stays in SerialPortList with its handler attached
                        // and its status at 0. The thread then ends.
                        System.Windows.MessageBox.Show("串口设备打开失败！[" + ex.Message + "]");
                        LogHelper.Error("串口设备打开失败！", ex);
                    }
                })
                {
                    // As a background thread it does not keep the process alive on exit.
                    IsBackground = true
                };

                thread.Start();
            }
        }

        /// <summary>
        /// 字符串转化为16进制的字节数组
        /// </summary>
        public static byte[] HexStringToByte(string strHex)
        {
            // Spaces and line breaks are removed first. For example, "AA 55 01 00 7C 30" becomes
            // 12 characters and gives 6 bytes. A trailing odd character is dropped by the integer
            // division, and a non-hex pair makes Convert.ToByte throw.
            strHex = strHex.Replace(" ", "").Replace(Environment.NewLine, "");
            int tempLen = strHex.Length;
            tempLen /= 2;
            byte[] result = new byte[tempLen];
            for (int i = 0; i < tempLen; i++)
            {
                result[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
            }
            return result;
        }

#region 进制转换
        /// <summary>
        /// 转换为10进制 
        /// </summary>
        public static int Hex2Ten(string hex)
        {
            int dec = 0;
            // Digits are weighted from the left by falling powers of 16. For example, "1A" gives
            // 1×16 + 10 = 26, and an empty string gives 0.
            for (int i = 0, j = hex.Length - 1; i < hex.Length; i++)
            {
                dec += HexChar2Value(hex.Substring(i, 1)) * (int)Math.Pow(16, j);
                j--;
            }
            return dec;
        }

        /// <summary>
        /// 将16进制转化为10进制数
        /// </summary>
        public static int HexChar2Value(string hexChar)
        {
            switch (hexChar)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                    return Convert.ToInt32(hexChar);

                case "A":
                case "a":
                    return 10;

                case "B":
                case "b":
                    return 11;

                case "C":
                case "c":
                    return 12;

                case "D":
                case "d":
                    return 13;

                case "E":
                case "e":
                    return 14;

                case "F":
                case "f":
                    return 15;
            }

            // Any character that is not a hex digit counts as 0, so malformed text gives a wrong
            // number rather than an exception.
            return 0;
        }
#endregion

        /// <summary>
        /// 获取当前 com口状态
        /// </summary>
        public static string StatusFormat(int status)
        {
            string cl = "";
            // Of the codes this class sets, 99 (Init, Stop) and 1 (after the acknowledge frame)
            // have names. The 0 set by Start falls to "未知".
            switch (status)
            {
                case 99: cl = "初始化"; break;
                case 100: cl = "开始"; break;
                case 1: cl = "重启"; break;
                case 2: cl = "自启动"; break;
                case 4: cl = "磁补偿"; break;
                case 8: cl = "磁补偿结束"; break;
                case 16: cl = "校准"; break;
                case 32: cl = "结束"; break;
                default: cl = "未知"; break;
            }
            return cl;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        private static void SendWrite(SerialPort serialPort, byte[] cmd)
        {
            // Writes to a closed port are skipped without any error, so callers get no sign that
            // nothing was sent.
            if (serialPort.IsOpen)
                serialPort.Write(cmd, 0, cmd.Length);
        }

        //定时器处理读取的数据
        private static void RunTime(Action action, int interval = 10)
        {
            // The interval is given in seconds, so the default 10 means 10000 ms. The timer stops
            // and disposes itself before running action once on a thread-pool thread.
            var time = new System.Timers.Timer
            {
                Enabled = true,
                Interval = interval * 1000
            };
            //计时结束后执行读串口方法
            time.Elapsed += new ElapsedEventHandler((obj, events) =>
            {
                time.Stop();
                time.Dispose();
                action();
            });
            time.Start();
        }

        /// <summary>
        /// 关闭设备端口
        /// </summary>
        public static void Stop()
        {
            //强制关闭设备
            foreach (var sp in SerialPortList)
            {
                try
                {
                    if (sp.IsOpen)
                    {
                        // The single byte 0x65 is sent before closing, and only to ports that are
                        // open.
                        SendWrite(sp, new byte[] { 0x65 });
                        sp.Close();
                    }
                    // Status returns to 99 even for ports that were never opened. An exception on
                    // one port is logged, and the loop goes on to the rest.
                    HtStatus[sp.PortName] = 99;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                }
            }
        }
    }
}
