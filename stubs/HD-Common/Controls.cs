// Replacement for the maker's HD-Common library: the custom controls that the program's XAML uses.
namespace BrilaLix.Common
{
    using System;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public enum TextValidityOptions
    {
        ValidInput,
        EmptyInput
    }

    public class CustomCheckbox : CheckBox
    {
    }

    public class CustomButton : Button
    {
    }

    public class CustomComboBox : ComboBox
    {
    }

    public class CustomRadioButton : RadioButton
    {
    }

    public class CustomPopUp : Popup
    {
    }

    public class CustomTextBox : TextBox
    {
        private TextValidityOptions mInputTextValidity = TextValidityOptions.ValidInput;

        /// <summary>
        /// EmptyInput marks the box with a red border; ValidInput clears the mark.
        /// </summary>
        public TextValidityOptions InputTextValidity
        {
            get { return mInputTextValidity; }
            set
            {
                mInputTextValidity = value;
                if (value == TextValidityOptions.EmptyInput)
                {
                    BorderBrush = Brushes.Red;
                }
                else
                {
                    ClearValue(BorderBrushProperty);
                }
            }
        }
    }

    public class CustomPictureBox : Image
    {
        private string mImageName;

        /// <summary>
        /// Shows Assets\&lt;ImageName&gt;.png from the program's folder.
        /// </summary>
        public string ImageName
        {
            get { return mImageName; }
            set
            {
                mImageName = value;
                Source = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", value + ".png")));
            }
        }
    }
}
