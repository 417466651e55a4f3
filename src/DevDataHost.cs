/*
 * Holds one device's measured items and its most recently received data, and records the values in
 * a table for display and export. Items are added with DevItemAdd until DevItemInitEnd freezes the
 * list and builds one table column per item. Each ReveiceComData or ReveiceComDataString call
 * raises receiveCount. Every AddItemValue call before the next receive writes into the same table
 * row. AddItemValue also keeps a bounded history per item, smooths spikes, and copies the value to
 * the matching SensorEntity of the current device. Print, GetCurComStr and GetCurComBytes are the
 * members a script reaches through the host variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RalbeNia
{
    public class DevDataHost
    {
 

        public string dev_Code = "A2";
        public string dev_Name = "A2";

        public PnPEntityInfo pnPEntityInfo = null;

        /// <summary>
        /// 读取命令
        /// </summary>
        public string dev_Read_Cmd = "";

        //接收字符串解析
        public string curComStr = "";

        /// <summary>
        /// Once this is true, DevItemAdd ignores new items, and DevItemInitEnd does not rebuild the
        /// table again.
        /// </summary>
        public bool devItemInitEnd = false;
        //设备参数集合
        public List<DevDataItem> dev_Item = new List<DevDataItem>();

        //显示多少个波峰
        public int maxPoints = 500;

        public int timerMillSeconds = 500;
        /// <summary>
        /// This table has no item columns until DevItemInitEnd runs. Before that, AddItemValue
        /// stores values only in each item's Datas.
        /// </summary>
        public System.Data.DataTable dtRecords = new System.Data.DataTable();

        //统计发送命令的时间
        public TimeSpan timeSpanCount = TimeSpan.Zero;

        //接收命令的次数
        public int receiveCount = 0;

        public void DevItemAdd(string itemName, string itemDesc, string itemColor)
        {
            // Calls after initialisation and repeated item names are ignored, so the first
            // definition of a name wins.
            if (devItemInitEnd) return;
            DevDataItem devItem = dev_Item.Find(a => a.itemName == itemName);
            if (devItem != null)
            {
                return;
            }
    
            DevDataItem item = new DevDataItem();
            item.itemName = itemName;
            item.itemDesc = itemDesc;
            item.itemColor = itemColor;

            try
            {
                // itemColor must be "r,g,b"; for example, "255,0,0" gives red. Other shapes, or
                // numbers Color.FromArgb rejects, leave the default blue lineColor, because the
                // exception is swallowed.
                string[] itemColors = itemColor.Split(',');
                if (itemColors.Length == 3)
                {
                    System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToInt32(itemColors[0]), Convert.ToInt32(itemColors[1]), Convert.ToInt32(itemColors[2]));
                    item.lineColor = color;
                }
            }
            catch (Exception)
            {
            }

            dev_Item.Add(item);
        }

        //设置一个参数的最大偏差值
        public void SetMaxDeviation( string itemName,double maxDeviation)
        {
            DevDataItem devItem = dev_Item.Find(a => a.itemName == itemName);
            if (devItem == null)
            {
                return;
            }
            devItem.maxDeviation = maxDeviation;
        }

        public void DevItemInitEnd()
        {
            if (!devItemInitEnd)
            {

                dtRecords = new System.Data.DataTable();
                // The columns are "no", "time", then one per item named by itemDesc. Item
                // descriptions must differ, because DataTable rejects duplicate column names.
                dtRecords.Columns.Add("no", typeof(int));
                dtRecords.Columns.Add("time", typeof(string));
                for (int i = 0; i < dev_Item.Count; i++)
                {
                    dtRecords.Columns.Add(dev_Item[i].itemDesc, typeof(string));
                }

            }
            devItemInitEnd = true;
        }

        /// <summary>
        /// 设置读取命令
        /// </summary>
        /// <param name="cmd"></param>
        public void SetReadCmd(string cmd)
        {
            dev_Read_Cmd = cmd;
        }

        /// <summary>
        /// 设置显示最大波峰数目
        /// </summary>
        /// <param name="points"></param>
        public void SetMaxPoints(int points)
        {
            // The limit only acts as AddItemValue adds values. A list already longer stays the
            // same length, because each add removes one entry and appends one.
            maxPoints = points;


        }

        /// <summary>
        /// 设置读取命令时间
        /// </summary>
        /// <param name="millseconds"></param>
        public void SetTimer(int millseconds)
        {
            timerMillSeconds = millseconds;


        }

        public void ReveiceComDataString(string str)
        {
            // Each receive starts a new record number. Values added after it are grouped under
            // that number in dtRecords.
            receiveCount++;
            curComStr = str;
 

        }

        public byte[] curComBytes;
        public void ReveiceComData(byte[] bufSend)
        {
            receiveCount++;

            curComBytes = bufSend;
            curComStr =HexHelper.byteToHexStr(bufSend);
           



        }

        public void AddItemValue(string itemName, double v)
        {
            DevDataItem item = dev_Item.Find(a => a.itemName == itemName);
            if (item ==null)
            {
                return;
            }
            // The oldest entry is dropped first, so the length never grows past maxPoints.
            if (item.Datas.Count >=maxPoints)
            {
                item.Datas.RemoveAt(0);
            }

            if (item.maxDeviation != 0)
            {
                // For example, with maxDeviation 5, last_value 20 and v 30, the jump of 10 is too
                // large, so the last stored value is repeated instead. last_value starts at 0, and
                // a first reading is kept as is because Datas is still empty.
                if (Math.Abs(v - item.last_value) > item.maxDeviation)
                {
                    if (item.Datas.Count > 0)
                    {
                        v = item.Datas.Last();
                    }

                }
            }

            item.ValueAdd(v);
            if (dtRecords != null)
            {
                if (dtRecords.Columns.Contains(item.itemDesc))
                {
                    // The row for the current receiveCount is updated if it exists. Otherwise a
                    // new row is inserted at index 0, so the newest records come first.
                    System.Data.DataRow[] rows = this.dtRecords.Select("no= " + this.receiveCount.ToString());

                    if (rows.Length > 0)
                    {
                        System.Data.DataRow row1 = rows[0];
                        row1[item.itemDesc] = v;
                    }
                    else
                    {
                        System.Data.DataRow row1 = this.dtRecords.NewRow();
                        row1["no"] = this.receiveCount.ToString();
                        row1["time"] = DateTime.Now.ToString("HH:mm:ss");
                        row1[item.itemDesc] = v;
                        this.dtRecords.Rows.InsertAt(row1, 0);
                    }
                }

            }
            // The value stored here, possibly a replaced one, becomes the base for the next
            // deviation check.
            item.last_value = v;

            //同步实时值
            SensorEntity getEntity = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.SensorList.Find(o => o.Name == item.itemName);
            // The sensor with the same Name in the current device's SensorList gets the value, and
            // its CurrentValue setter raises a change notification.
            if (getEntity != null)
            {
                getEntity.CurrentValue = v;
            }
             
        }

 

        /// <summary>
        /// 获取上次接收的字符串
        /// </summary>
        /// <returns></returns>
        public string GetCurComStr()
        {
            return curComStr;
        }

        /// <summary>
        /// 获取上次接收的数据包
        /// </summary>
        /// <returns></returns>
        public byte[] GetCurComBytes()
        {
            return curComBytes;
        }

        // 执行Python脚本测试函数
        public void Print(object obj)
        {
            if (obj == null)
            {

                Console.WriteLine("NULL");
            }
            else
            {
                Console.WriteLine(obj.ToString());

            }
        }

        uint BufToU32(byte[] buf, int offset)
        {
            uint ret = 0;

            // When fewer than 4 bytes remain after offset, it returns 0 and does not throw.
            if (offset + 4 > buf.Length)
            {
                return 0;
            }

            // The value is big-endian; for example, bytes 00 00 01 02 give 258.
            ret |= (uint)(buf[offset + 0] << 24);
            ret |= (uint)(buf[offset + 1] << 16);
            ret |= (uint)(buf[offset + 2] << 8);
            ret |= buf[offset + 3];

            return ret;
        }

        float BufToFloat(byte[] buf, int offset)
        {
            float h1 = 0;
            uint t1 = BufToU32(buf, offset);

            // GetBytes and ToSingle use the same native byte order, so the uint's bits are read as
            // an IEEE single unchanged. For example, 0x3F800000 gives 1.0f.
            byte[] byteArray1 = BitConverter.GetBytes(t1);
            h1 = BitConverter.ToSingle(byteArray1, 0);

            return h1;
        }

    }
}
