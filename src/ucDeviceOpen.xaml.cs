/*
 * Start page for the selected device: clicking the text block starts the device and switches to
 * the view that fits its type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalbeNia.Models;

namespace RalbeNia
{
    /// <summary>
    /// ucDeviceOpen.xaml 的交互逻辑
    /// </summary>
    public partial class ucDeviceOpen : UserControl
    {
        public MainWindow _mainWindow = null;
        public ucDeviceOpen()
        {
            InitializeComponent();
        }

        #region 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region 
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing is started without a selected device; the user gets a message instead.
            if(CurrentDeviceInfo.CurrentPnPEntityInfo==null)
            {
                MessageBox.Show("please select device.");
                return;
            }

            CurrentDeviceInfo.IsRunning = true;

            // Type code "72" loads the view from LoadUserControl_Digital; any other code,
            // including an empty one, loads ucCommView1.
            if(CurrentDeviceInfo.CurrentPnPEntityInfo.Dev_Type== "72")
            {
                PageManager.LoadUserControl_Digital();
            }
            else
            {
                PageManager.LoadUserControl_Com("ucCommView1");
            }
        }
        #endregion
    }
}
