/*
 * Code-behind for the membership page. It binds to one AccountViewModel for the page's lifetime
 * and loads the account whenever the page is shown. It cancels payment in the view model when the
 * page is removed, and forwards button clicks to the view model or to the main window's login
 * navigation.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Login
{
    /// <summary>
    /// 会员页：会员状态、本月额度与扫码购买
    /// </summary>
    public sealed partial class PaymentPage : Page
    {
        private readonly AccountViewModel _vm = new();

        public PaymentPage()
        {
            InitializeComponent();
            DataContext = _vm;
            Loaded += async (_, _) => await _vm.LoadAsync();
            Unloaded += (_, _) => _vm.CancelPayment();
        }

        private async void OnBuyClick(object sender, RoutedEventArgs e)
        {
            await _vm.BuyVipAsync();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _vm.CancelPayment();
        }

        /// <summary>
        /// Does nothing if the page is not hosted in a MainWindow, because of the as-cast and
        /// null-conditional call.
        /// </summary>
        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.NavigateToLogin();
        }
    }
}
