/*
 * Code-behind for a tag details control that only loads its XAML and exposes the shared Settings
 * for binding.
 */
using System.Windows;
using System.Windows.Controls;
using TagService.Utils;

namespace TagService.Views
{
    /// <summary>
    /// Interaction logic for TagInfo.xaml
    /// </summary>
    public partial class TagInfo : UserControl
    {
        public Settings Settings => Settings.Instance;


        public TagInfo()
        {
            InitializeComponent();
        }
    }
}
