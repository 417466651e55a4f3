/*
 * Live line chart of one device's readings, built on LiveCharts. The constructor maps each
 * DeviceDataPoint to X in hours and Y as its value, then binds the control to itself. Start copies
 * entityInfo's stored points into the series, and only after that does DataAdded append new
 * points. Both change the series on the dispatcher thread, so they can be called from other
 * threads.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalbeNia
{
    /// <summary>
    /// ucDevicePage01.xaml 的交互逻辑
    /// </summary>
    public partial class ucDevicePage01 : UserControl
    {
        public PnPEntityInfo entityInfo=null;

        InteractiveDataDisplay.WPF.LineGraph line = new InteractiveDataDisplay.WPF.LineGraph();
        
        public Func<double, string> Formatter { get; set; }
        public SeriesCollection Series { get; set; }
        public LineSeries Line { get; set; }
        public ucDevicePage01()
        {
            InitializeComponent();

            // X is the timestamp's ticks divided by ticks per hour, so a time 30 minutes past a
            // whole hour adds 0.5.
            var pointMapper = LiveCharts.Configurations.Mappers.Xy<DeviceDataPoint>()
            .X(point => (double)point.DateTime.Ticks / TimeSpan.FromHours(1).Ticks)//use hours since X axis is in hours
            .Y(point => point.Value);

            var gradientBrush = new LinearGradientBrush()
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(33, 148, 241), 0));
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
            Line = new LineSeries
            {
                Values = new ChartValues<DeviceDataPoint>(),
                Fill = Brushes.Transparent,
                Stroke = Brushes.Red,
                StrokeThickness = 1,
                PointGeometrySize = 0
            };

            Series = new SeriesCollection(pointMapper)
            {
                Line
            };

          
            // Reverses the X mapping: hours times ticks per hour rebuilds the DateTime, shown in
            // the culture's short time pattern.
            Formatter = value => new DateTime((long)(value * TimeSpan.FromHours(1).Ticks)).ToString("t");
            
            DataContext = this;
        }
        bool bDataInit = false;
        public MainWindow _mainWindow = null;

        public void Start()
        {
            // Without a device there is nothing to copy, and DataAdded stays disabled.
            if(entityInfo==null)
                return ;
            
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    lock (entityInfo.DataPoints)
                    {
                        Line.Values.AddRange(entityInfo.DataPoints);
                        bDataInit = true;
                    }
                }
                catch (Exception ex)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void DataAdded(DeviceDataPoint p)
        {
            // Points are skipped here until the history copy has run; AddData stored them first,
            // so that copy includes them.
            if (bDataInit == false) return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Line.Values.Add(p);
                }
                catch (Exception ex)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
