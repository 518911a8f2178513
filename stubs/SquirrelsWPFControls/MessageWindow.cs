// Stand-in for the maker's SquirrelsWPFControls library (not served by any registry): MessageWindow, the app's message
// box: a message, a title and one or two buttons; the first button gives DialogResult true, the second false.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SquirrelsWPFObjects;

namespace SquirrelsWPFControls
{
    public class MessageWindow : Window
    {
        /// <summary>Icon shown by every MessageWindow.</summary>
        public static ImageSource WindowIcon { get; set; }

        /// <summary>A message with an OK button, titled with the app's name.</summary>
        public MessageWindow(string message)
            : this(message, SquirrelsWindowsEnvironment.AppName, "OK", null)
        {
        }

        /// <summary>A message with a title and two buttons: button1Text (DialogResult true) and button2Text (false).
        /// With no second text only the first button is shown.</summary>
        public MessageWindow(string message, string title, string button1Text, string button2Text)
        {
            Title = title ?? string.Empty;
            if (WindowIcon != null)
            {
                Icon = WindowIcon;
            }
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            TextBlock messageText = new TextBlock();
            messageText.Text = message ?? string.Empty;
            messageText.TextWrapping = TextWrapping.Wrap;
            messageText.MaxWidth = 420;
            messageText.Margin = new Thickness(20, 20, 20, 16);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(20, 0, 14, 16);

            bool hasSecondButton = !string.IsNullOrEmpty(button2Text);
            Button button1 = CreateButton(string.IsNullOrEmpty(button1Text) ? "OK" : button1Text, true);
            button1.IsDefault = true;
            button1.IsCancel = !hasSecondButton;
            buttons.Children.Add(button1);

            if (hasSecondButton)
            {
                Button button2 = CreateButton(button2Text, false);
                button2.IsCancel = true;
                buttons.Children.Add(button2);
            }

            StackPanel content = new StackPanel();
            content.Children.Add(messageText);
            content.Children.Add(buttons);
            Content = content;
        }

        /// <summary>Shows a message with an OK button, centred on owner when it is visible, and waits for it.</summary>
        public static bool? ShowDialog(string message, Window owner)
        {
            return ShowDialog(message, SquirrelsWindowsEnvironment.AppName, owner);
        }

        /// <summary>Shows a message and title with an OK button, centred on owner when it is visible, and waits for it.</summary>
        public static bool? ShowDialog(string message, string title, Window owner)
        {
            MessageWindow window = new MessageWindow(message, title, "OK", null);
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowInTaskbar = false;
            }
            return window.ShowDialog();
        }

        private Button CreateButton(string text, bool result)
        {
            Button button = new Button();
            button.Content = text;
            button.MinWidth = 80;
            button.Padding = new Thickness(10, 3, 10, 3);
            button.Margin = new Thickness(6, 0, 6, 0);
            button.Click += (sender, e) =>
            {
                try
                {
                    DialogResult = result;
                }
                catch (InvalidOperationException)
                {
                    // Shown with Show() rather than ShowDialog(): there is no result to give, just close.
                    Close();
                }
            };
            return button;
        }
    }
}
