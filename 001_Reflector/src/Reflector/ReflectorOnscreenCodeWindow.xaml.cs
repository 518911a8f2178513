/*
 * Shows an on-screen code in two text elements along with the product-variant logo. SetCode can
 * later replace the code in both elements at once.
 */
using System.Windows;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for ReflectorOnscreenCodeWindow.xaml
    /// </summary>
    public partial class ReflectorOnscreenCodeWindow : Window
    {
        const string TAG = "OSCWND";
        private System.Windows.Forms.Screen Screen;

        /// <summary>
        /// Stores the given screen and fills both labels through SetCode.
        /// </summary>
        public ReflectorOnscreenCodeWindow(string onScreenCode, System.Windows.Forms.Screen screen)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            this.LogoImage.Source = App.GetProductVariantImageSource("code-logo.png");
            Screen = screen;

            this.SetCode(onScreenCode);
        }

        public void SetCode(string onScreenCode)
        {
            this.OnScreenCodeLabel1.Text = onScreenCode;
            this.OnScreenCodeLabel2.Text = onScreenCode;
        }
    }
}
