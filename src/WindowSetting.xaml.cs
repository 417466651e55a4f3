/*
 * Settings window for the interface language, which is kept under key "lan" of section "language"
 * in config.ini beside the executable. Loading shows the stored value, and applying writes the
 * combobox text back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalbeNia
{
    /// <summary>
    /// WindowSetting.xaml 的交互逻辑
    /// </summary>
    public partial class WindowSetting : Window
    {
        public WindowSetting()
        {
            InitializeComponent();

            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
                IniHelper ini = new IniHelper(filepath);
                // Any failure while reading is caught and ignored, so the combobox keeps its
                // designed value.
                string lan = ini.ReadValue("language", "lan");
                combobox_language.Text = lan;
            }
            catch (Exception ex)
            {

            }
        }

        private void btn_language_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string lan = combobox_language.Text;
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
                IniHelper ini = new IniHelper(filepath);
                // The value is written before LanguageHelper.SetLanguage runs, so that call
                // happens with config.ini already holding the new choice. A failure in either step
                // is logged and shown in a message box.
                ini.Write("language", "lan", lan);
                LanguageHelper.SetLanguage();
            }
            catch (Exception ex)
            {
                LogHelper.Error("language write to ini fail.", ex);
                MessageBox.Show(ex.Message);
            }

        }
    }
}
