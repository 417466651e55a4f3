/*
 * Swaps the page shown in the main window by building a view, giving it the window and passing it
 * to SetUserControl. Only LoadUserControl_Com and LoadUserControl_Digital bind the selected
 * device's port, call Star and record the page in curPage. The device-open page stops curPage
 * first. The sensor pages do not, so a running page keeps measuring behind them.
 */
using System.Windows;
using Forms = System.Windows.Forms;
using RalbeNia.Views;

namespace RalbeNia
{
    /// <summary>
    /// main must be assigned before any Load call. curPage is set by LoadUserControl_Com and
    /// LoadUserControl_Digital, so the measuring page is stopped when switching.
    /// </summary>
    public class PageManager
    {
        public static MainWindow main;

        public static MyUserControl curPage;
        /// <summary>
        /// The oscilloscope is shown without a port name and without Star, and curPage is left as
        /// it was.
        /// </summary>
        public static void LoadUserControl(string pageName)
        {
            //加载主页面
            ucDigitalOscilloscope user = new ucDigitalOscilloscope();
                user._mainWindow = main;
                
                main.SetUserControl(user);
        }

        /// <summary>
        /// 加载传感器配置界面
        /// </summary>
        #region 加载传感器配置界面
        public static void LoadUserControl_Sensor_Status()
        {
            ucSensorStatus user = new ucSensorStatus();
            user._mainWindow = main;

            main.SetUserControl(user);
        }
        public static void LoadUserControl_Sensor_Config()
        {
            ucSensorConfig user = new ucSensorConfig();
            user._mainWindow = main;

            main.SetUserControl(user);
        }
        #endregion

        /// <summary>
        /// 加载开始界面
        /// </summary>
        #region 加载开始界面
        public static void LoadUserControl_Device_Open()
        {
            if (curPage != null)
            {
                // curPage is stopped but not cleared, so it still refers to that page afterwards.
                curPage.Stop();
            }
            ucDeviceOpen user = new ucDeviceOpen();
            user._mainWindow = main;

            main.SetUserControl(user);
        }
        #endregion

        /// <summary>
        /// 加载波形界面
        /// </summary>
        #region 加载波形界面
        public static void LoadUserControl_Digital()
        {
            // Without a selected device, only a message is shown. The current page stays and keeps
            // running.
            if(Models.CurrentDeviceInfo.CurrentPnPEntityInfo==null)
            {
                MessageBox.Show("please select device."); 
            }
            else
            {
                if (curPage != null)
                {
                    curPage.Stop();
                }
                 
                ucDigitalOscilloscope user = new ucDigitalOscilloscope();
                user._mainWindow = main;
                // The port comes from the selected device. It must be set before Star, which
                // starts the page on that port.
                user.SpParm.strPortName = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.Com;
                main.SetUserControl(user);
                user.Star();
                curPage = user;

            }

         
        }

        #endregion

        public static void LoadUserControl_Com(string pageName)
        { 
            if (Models.CurrentDeviceInfo.CurrentPnPEntityInfo == null)
            {
                MessageBox.Show("please select device.");
            }
            else
            {
                if (curPage != null)
                {
                    curPage.Stop();
                }
                ucCommView1 user = new ucCommView1();
                user._mainWindow = main;
                user.SpParm.strPortName = Models.CurrentDeviceInfo.CurrentPnPEntityInfo.Com;
                main.SetUserControl(user);
                user.Star();
                curPage= user;
            }

        }

    }
}
