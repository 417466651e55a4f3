/*
 * Code-behind that only loads the control's XAML; it holds no logic of its own.
 */
using System.Windows.Controls;

namespace RalbeNia
{
    /// <summary>
    /// ucBluetooth.xaml 的交互逻辑
    /// </summary>
    public partial class ucBluetooth : UserControl
    {
        public ucBluetooth()
        {
            InitializeComponent();
        }
    }
}
