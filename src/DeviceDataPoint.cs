/*
 * One chart sample: the time it was recorded and its numeric value.
 */
using System;
namespace RalbeNia
{
    public class DeviceDataPoint
    {
        public DateTime DateTime { get; set; }
        public double Value { get; set; }
    }
}
