/*
 * Reads the UI language code from the [language] section, key lan, of config.ini in the
 * application folder. The matching resource dictionary then replaces slot 0 of the application's
 * merged dictionaries, so one must already be there. Unknown codes load zh-cn; any failure is
 * logged and leaves the current dictionary in place.
 */
using System;
using System.Windows;

namespace RalbeNia
{
    public class LanguageHelper
    {
        public static string _currentLan= "en-us";
        public static void SetLanguage()
        {
            try
            {
                string iniPath = System.AppDomain.CurrentDomain.BaseDirectory + "config.ini";
                IniHelper ini = new IniHelper(iniPath);
                string strLan= ini.ReadValue("language", "lan");
                // Holds the raw value read, even when it is unknown and zh-cn is loaded instead.
                _currentLan = strLan;

                ResourceDictionary LanguageRD = new ResourceDictionary();
                switch (_currentLan)
                {
                    case "en-us":
                        LanguageRD.Source = new Uri("Resources\\Language\\en-us.xaml", UriKind.Relative);
                        break;
                    case "ru":
                        LanguageRD.Source = new Uri("Resources\\Language\\ru.xaml", UriKind.Relative);
                        break;
                    case "zh-cn":
                        LanguageRD.Source = new Uri("Resources\\Language\\zh-cn.xaml", UriKind.Relative);
                        break;
                    default:
                        LanguageRD.Source = new Uri("Resources\\Language\\zh-cn.xaml", UriKind.Relative);
                        break;
                }

                Application.Current.Resources.MergedDictionaries[0] = LanguageRD;
            }
            catch(Exception ex)
            {
                LogHelper.Error("language set fail!" + ex?.ToString());
            }
        }
    }
}
