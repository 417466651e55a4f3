/*
 * One measured quantity: its names, display color, spike limit and the bounded value history that
 * DevDataHost fills.
 */
using System.Collections.Generic;
 

namespace RalbeNia
{
    //sensor
    public class DevDataItem
    {


        public string itemName = "";
        public string itemDesc = "";
        public string itemColor = "";
        public bool isShowData = true;
        public System.Drawing.Color lineColor = System.Drawing.Color.Blue;

        /// <summary>
        /// Zero turns off the spike check in DevDataHost.AddItemValue.
        /// </summary>
        public double maxDeviation = 0;//设置读取数据偏差  变化剧烈的数据用处理方法

        public List<double> Datas = new List<double>();
        /// <summary>
        /// Holds the last value that was actually stored, which the next deviation check compares
        /// against.
        /// </summary>
        public double last_value = 0;

   

        public void ValueClear()
        {
            Datas.Clear();
        }

        public void ValueAdd(double v)
        {
            Datas.Add(v);

        }
    }
}
