/*
 * Code-behind for the history page, which binds its view to a newly created HistoryViewModel.
 */
using System.Windows.Controls;

namespace App.Login
{
    /// <summary>
    /// 历史记录页
    /// </summary>
    public sealed partial class HistoryPage : Page
    {
        public HistoryPage()
        {
            InitializeComponent();
            DataContext = new HistoryViewModel();
        }
    }
}
