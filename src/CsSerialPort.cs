/*
 * Wraps a SerialPort so callers can open a port from text settings, send bytes or text, and
 * receive data through events. OpenSerialPort builds the port, stores the receive mode and
 * terminator, hooks SerialPortReceData to DataReceived and opens the port. Each later DataReceived
 * forwards either the raw bytes then available (SendBuffer) or one terminator-delimited string
 * (SendString). ComSend(byte[]) waits while isReading shows a receive in progress. CloseSerialPort
 * closes the port and drops it, so sends fail until the next OpenSerialPort.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RalbeNia
{
    public class CsSerialPort
    {
        private object _lock = new object();

        /// <summary>
        /// Port settings as text, converted when OpenSerialPort builds the port; a non-numeric baud
        /// rate or data bits value makes the open fail.
        /// </summary>
        public struct SerialPortParm
        {
            public ReceType nReceType; //'默认接受类型为HEX
            public int nByteCnt;
            public string strEnd; //字符串结束符
            public string strPortName;
            public string strBaudRate;
            public string strDataBits;
            public string strStopBits;
            public string strParity;
            /// <summary>
            /// Maps "1", "1.5" and "2" to stop bits; any other text, including null, gives One.
            /// </summary>
            public StopBits GetStopBits()
            {
                StopBits sb = StopBits.One;
                switch (strStopBits)
                {
                    case "1":
                        sb = StopBits.One;
                        break;
                    case "1.5":
                        sb = StopBits.OnePointFive;
                        break;
                    case "2":
                        sb = StopBits.Two;
                        break;
                    default:
                        break;
                }
                return sb;
            }
            /// <summary>
            /// Parity is given as a numeric code: "0" None, "1" Odd, "2" Even; anything else gives
            /// None, so Mark and Space can't be chosen.
            /// </summary>
            public Parity GetParity()
            {
                Parity p = Parity.None;
                switch (strParity)
                {
                    case "0":
                        p = Parity.None;
                        break;
                    case "1":
                        p = Parity.Odd;
                        break;
                    case "2":
                        p = Parity.Even;
                        break;
                    default:
                        break;
                }
                return p;
            }
        }

        public enum ReceType
            : int
        { HEX, String ,}

        private ReceType m_nReceType;     //接收类型
        private int m_nByteCnt;   //接收的字节数
        public string m_strEnd;  //字符串结束符
        
        List<byte> bufData = new List<byte>(4096); //接收并存储的数据
        byte[] bufByteRcv = new byte[9];

        SerialPort SPserialPort = null;
        /// <summary>
        /// True while the DataReceived handler runs on the port's worker thread; ComSend(byte[])
        /// polls it before writing.
        /// </summary>
        bool isReading = false;

        #region 数据处理
        public delegate void SendHEXData(byte[] bufSend);
        public delegate void SendStringData(string strSend);

        /// <summary>
        /// Raised from the port's receive thread, not the UI thread, so handlers that touch WPF
        /// controls must marshal to the dispatcher.
        /// </summary>
        public event SendHEXData SendBuffer;
        public event SendStringData SendString;

        /// <summary>
        /// 串口接收数据响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPortReceData(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Set before dispatching and cleared in finally, so an exception in either receive
                // path still lets waiting senders proceed.
                isReading = true;
                //监听事件函数可能收到的BreakStatue=BreakState类型的错误，需要把这个错误catch住，不让它弹框。
                switch (m_nReceType)
                {
                    case ReceType.HEX:
                        ReceHEX();
                        break;
                    case ReceType.String:
                        ReceString();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            finally
            {
                isReading = false;
            }
        }
        public void ClearRcv()
        {
            bufData.Clear();
        }
        /// <summary>
        /// Reads only what is buffered at this moment, so one device frame can arrive split across
        /// several calls and subscribers must join the pieces. With no subscriber the bytes are
        /// consumed and discarded. Errors are logged.
        /// </summary>
        private void ReceHEX()
        {
            try
            {
                // If 5 bytes are buffered, a 5-byte array is read and passed on; bytes arriving
                // after BytesToRead is sampled wait for the next DataReceived.
                int num =SPserialPort.BytesToRead;
                byte[] data = new byte[num];
                SPserialPort.Read(data, 0, num);
                SendBuffer.Invoke(data);
            }
            catch (Exception ex)
            {
                LogHelper.Error("serial port receive err.", ex);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Blocks until m_strEnd arrives or ReadTimeout expires, and returns the UTF-8 text before
        /// the terminator, leaving later bytes for the next call. A timeout or a null or empty
        /// terminator throws into SerialPortReceData, which writes it to debug output.
        /// </summary>
        private void ReceString()
        {
            string strReadTo = SPserialPort.ReadTo(m_strEnd);
            SendString.Invoke(strReadTo);
        }
        #endregion

        #region 伪解析方法，只做简单处理，交给需要处理的窗体再进行深度解析处理
        public bool OpenSerialPort(SerialPortParm parm)
        {
            try
            {
                //'防止串口对象已经存在
                if (SPserialPort != null)
                {
                    // An open port is closed first so the device is free for the new object; the
                    // handler subscription stays on the old object.
                    if (SPserialPort.IsOpen)
                    {
                        SPserialPort.Close();
                    }
                }

                //'串口参数
                SPserialPort = new SerialPort
                {
                    PortName = parm.strPortName,
                    BaudRate = int.Parse(parm.strBaudRate),
                    DataBits = int.Parse(parm.strDataBits),
                    StopBits = parm.GetStopBits(),
                    Parity = parm.GetParity(),
                    WriteBufferSize = 1024 * 1024,
                    ReadBufferSize = 1024 * 2048, //'设置接收缓存区,根据实际情况来吧
                    Encoding = Encoding.GetEncoding("UTF-8"), 

                    Handshake = Handshake.None,
                    RtsEnable = true
                };
                // 接收类型
                m_nReceType = parm.nReceType;
                // Receive mode and terminator are stored before Open so the first DataReceived
                // already sees them.
                m_nByteCnt = parm.nByteCnt;
                m_strEnd = parm.strEnd;
                //串口事件
                SPserialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPortReceData);
                
                bufData.Clear();
                
                // If Open throws, false is returned but SPserialPort already holds the new closed
                // port, so a later ComSend(byte[]) will try to open it.
                SPserialPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool CloseSerialPort()
        {
            try
            {
                // Returns true both after closing and when nothing was open; SPserialPort is set
                // to null only when it was open.
                if (SPserialPort != null && SPserialPort.IsOpen)
                {
                    SPserialPort.Close();
                    SPserialPort = null;

                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return false;
            }
        }

        public bool ComSend(byte[] decBytes)
        {
            #region 
            try
            {
                if ((SPserialPort != null) && (SPserialPort.IsOpen))
                {
                    // Polls in 5 ms steps until no receive handler is running, so a write is not
                    // issued while a read is in progress.
                    while(isReading)
                    {
                        Thread.Sleep(5);
                    }
                    SPserialPort.Write(decBytes, 0, decBytes.Length);
                    return true;
                }
                else
                {
                    // A port that exists but is closed is reopened here, yet false is still
                    // returned, so the caller must send again.
                    if (SPserialPort != null)
                        SPserialPort.Open();
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            #endregion
        }
        public bool ComSend(string strIn)
        {
            #region 
            try
            {
                //端口已经开启则直接发送
                if ((SPserialPort != null) && (SPserialPort.IsOpen))
                {
                    // Text is encoded with the port's UTF-8 encoding; unlike the byte overload
                    // this neither waits on isReading nor reopens a closed port.
                    SPserialPort.Write(strIn);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return false;
            }
            #endregion
        }
        #endregion
    }
}
