namespace RalbeNia
{
    /// <summary>
    /// 仪器种类
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Values start at 1, so a default 0 matches no device type.
        /// </summary>
        ID_DS18B20 = 1,
        ID_SHT30 = 2,
        ID_BH1750 = 3,
        ID_BG = 4,
        ID_MQ135 = 5,
        ID_MIX8410 = 6,
        ID_HRM2103 = 7,
    }

    public enum SerialPortOperateType
    {
        GetDeviceType=0,
        ReadData=1
    }


}
