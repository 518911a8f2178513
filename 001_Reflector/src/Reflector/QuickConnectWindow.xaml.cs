/*
 * A window that displays a Quick Connect code as text next to its QR code image; whoever creates
 * it fills both in through the two setters after constructing it.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for QuickConnectWindow.xaml
    /// Shows the Quick Connect code and its QR code.
    /// </summary>
    public partial class QuickConnectWindow : Window
    {
        const string TAG = "QCKCNCTWND";

        public QuickConnectWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME + " Quick Connect";
        }

        public void SetQuickConnectCode(string quickConnectCode)
        {
            Squirrels.Logger.V(TAG, "[UX] Showing Quick Connect code");
            // A null code is shown as empty text rather than being passed to the text block.
            this.QuickConnectCodeText.Text = quickConnectCode ?? string.Empty;
        }

        public void SetQRCodeImageSource(WriteableBitmap imageSource)
        {
            this.QRCodeImage.Source = imageSource;
        }
    }
}
