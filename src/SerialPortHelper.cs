/*
 * Wraps one shared CsSerialPort instance and its SpParm settings for the whole application. Init
 * subscribes the receive callback. GetDeviceType and GetDeviceType_9600 reopen the port for a
 * chosen device and send a type query. The callback then works by serialPortOperateType: in
 * GetDeviceType mode it stores the reply on currDevice, and otherwise it passes the bytes to
 * currMyUserControl.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using RalbeNia.Base;
using RalbeNia.Views;

namespace RalbeNia
{
    //串口操作类
    public class SerialPortHelper
    {
        //当前的设备集合
        public static List<PnPEntityInfo> deviceList = new List<PnPEntityInfo>();
        /// <summary>
        /// Set by the GetDeviceType methods; the receive callback writes the type reply onto it.
        /// </summary>
        public static PnPEntityInfo currDevice = null;

        public static MyUserControl currMyUserControl = null;
        /// <summary>
        /// Must run before data is expected, because without this subscription received bytes reach
        /// nothing here.
        /// </summary>
        public static void Init()
        {
            //串口接收数据事件
            mySerialPort.SendBuffer += new CsSerialPort.SendHEXData(MySerialPort_SendBuffer);

        }
        
        //打开串口 
        public static bool Open()
        {
            // Opens with whatever SpParm holds at this moment, including port and baud rate
            // changes made by the GetDeviceType methods.
            if (mySerialPort == null)
            {
                return false;
            }

            if (!mySerialPort.OpenSerialPort(SpParm))
            {
                return false;
            }
            return true;
        }

        public static bool Close()
        {
            if (mySerialPort != null)
            {
                return mySerialPort.CloseSerialPort();
            }

            return true;
        }

        public static bool GetDeviceType(PnPEntityInfo entityInfo)
        {
            currDevice = entityInfo;
            // A failed close is only written to the console, and the reopen is tried anyway.
            var getResult = Close();
            if (!getResult)
            {
                Console.WriteLine("关闭失败");
            }
               

            // Blocks the calling thread for 50 ms between closing and reopening the port.
            System.Threading.Thread.Sleep(50);
            var sendData = "FF 00 00 00 00 00 14 14 0D 0A";

            // SpParm is shared, so this port and the 115200 baud rate stay in effect for later
            // Open calls.
            SpParm.strPortName = entityInfo.Com;
            SpParm.strBaudRate = "115200";
            if (Open())
            {
                // The mode is switched before sending, so the reply is treated as the type answer
                // and not forwarded to the page.
                serialPortOperateType = SerialPortOperateType.GetDeviceType;
                SendCmd(sendData);
            }
            else
            {
                ShowMesage("com open failed." + SpParm.strPortName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query at 9600 without the delay.
        /// </summary>
        public static bool GetDeviceType_9600(PnPEntityInfo entityInfo)
        {
            currDevice = entityInfo; 

            // Here the close result is not checked at all.
            Close();

            var sendData = "FF 00 00 00 00 00 14 14 0D 0A";

            SpParm.strPortName = entityInfo.Com;
            SpParm.strBaudRate = "9600";
            if (Open())
            {
                serialPortOperateType = SerialPortOperateType.GetDeviceType;
                SendCmd(sendData);
            }
            else
            {
                ShowMesage("com open failed." + SpParm.strPortName);
                return false;
            }
            return true;
        }

        //显示提示消息
        private static void  ShowMesage(string msg)
        {
            // Only the console output is visible.
            Console.WriteLine(msg);
            System.Threading.Tasks.Task task = new  System.Threading.Tasks.Task(() =>
            {

                try
                {
                }
                catch (Exception)
                {
                }
            });
            task.Start();

        }
        public static string lastSendCmd = "";

        /// <summary>
        /// The defaults are COM5 at 9600 with 8 data bits, stop bits "1", parity "0" and hex
        /// receive. The GetDeviceType methods overwrite the port name and baud rate.
        /// </summary>
        public static CsSerialPort.SerialPortParm SpParm = new CsSerialPort.SerialPortParm() { strPortName = "COM5", strBaudRate = "9600", strDataBits = "8", strStopBits = "1", strParity = "0", nReceType = CsSerialPort.ReceType.HEX, nByteCnt = 10 };
        public static CsSerialPort mySerialPort = new CsSerialPort();

        public static SerialPortOperateType serialPortOperateType = SerialPortOperateType.ReadData;
        /// <summary>
        /// 发送命令 先转成byte
        /// </summary>
        /// <param name="cmd"></param>
        public static bool SendCmd(string cmd)
        {
            // The text is recorded before the hex conversion, so lastSendCmd holds it even if the
            // conversion or the send fails.
            lastSendCmd = cmd;
            byte[] bufCmd = HexHelper.ToHexByteArray(cmd);
            return mySerialPort.ComSend(bufCmd);
        }

        //串口接收数据回调
        private static void MySerialPort_SendBuffer(byte[] bufSend)
        {
            try
            {
                string str = HexHelper.byteToHexStr(bufSend);

                if(serialPortOperateType == SerialPortOperateType.GetDeviceType)
                {
                    Console.WriteLine("get dev type:" + str);
                    // The first byte of the reply (two hex characters) becomes Dev_Type. Replies
                    // of one byte or less are ignored, and any exception here is logged.
                    if (str.Length > 2)
                    {
                        string type = str.Substring(0, 2);
                       
                            // The full hex reply is stored and flagged, so the caller can see that
                            // this device answered.
                            currDevice.bDev_Type_Data_Back = true;
                            currDevice.strDev_Type_Data_Back = str;
                            
                            Console.WriteLine("get dev type:" + type);
                            //更新设备的类型
                            if(currDevice!=null)
                            {
                                currDevice.Dev_Type = type;
                            }
                    }
                }
                else
                {
                    // Outside type-query mode, bytes are passed on raw to the active page. They
                    // are dropped when no page is set.
                    if (currMyUserControl != null)
                    {
                        currMyUserControl.ReveiceComData(bufSend);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("receive data err.", ex);
            }
        }
    }
}
