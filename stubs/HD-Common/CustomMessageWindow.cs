// Replacement for the maker's HD-Common library: the message dialog with a title, a body and a row of buttons.
namespace BrilaLix.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public enum ButtonColors
    {
        Red,
        White,
        Blue
    }

    public class CustomMessageWindow : Window
    {
        #region Variables
        private DockPanel mTitlePanel = new DockPanel();
        private StackPanel mButtonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        #endregion

        public TextBlock TitleTextBlock { get; } = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 16 };

        public TextBlock BodyTextBlock { get; } = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(0, 10, 0, 10) };

        public CustomMessageWindow()
        {
            Title = Strings.ProductDisplayName;
            WindowStyle = WindowStyle.None;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mTitlePanel.Children.Add(TitleTextBlock);
            StackPanel content = new StackPanel { Margin = new Thickness(20) };
            content.Children.Add(mTitlePanel);
            content.Children.Add(BodyTextBlock);
            content.Children.Add(mButtonPanel);
            Content = content;
        }

        /// <summary>
        /// Adds a button labelled with the localized text of textKey. Its click runs the handler,
        /// when there is one, and closes the dialog.
        /// </summary>
        public void AddButton(ButtonColors color, string textKey, RoutedEventHandler handler = null, object tag = null)
        {
            Button button = new Button
            {
                Content = LocaleStrings.GetLocalizedString(textKey),
                Tag = tag,
                MinWidth = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Background = color == ButtonColors.Red ? Brushes.Firebrick : color == ButtonColors.Blue ? Brushes.RoyalBlue : Brushes.White,
                Foreground = color == ButtonColors.White ? Brushes.Black : Brushes.White
            };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(sender, e);
                Close();
            };
            mButtonPanel.Children.Add(button);
        }

        /// <summary>
        /// Gives the dialog a close control that closes it and runs nothing.
        /// </summary>
        public void CloseButtonHandle()
        {
            Button closeButton = new Button { Content = "X", Margin = new Thickness(20, 0, 0, 0) };
            closeButton.Click += (sender, e) => Close();
            DockPanel.SetDock(closeButton, Dock.Right);
            mTitlePanel.Children.Insert(0, closeButton);
        }
    }
}
