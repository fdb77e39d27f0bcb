using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalraLia.NET.Common.View.Controls.CharacterRestrictingTextBoxes
{
    /// <summary>A text box that refuses the characters IsAllowed refuses, typed or pasted.</summary>
    public abstract class BaseRestrictingTextBox : TextBox
    {
        protected abstract bool IsAllowed(char c);

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(IsAllowed);
            base.OnPreviewTextInput(e);
        }
    }

    /// <summary>Digits only.</summary>
    public class DigitBox : BaseRestrictingTextBox
    {
        protected override bool IsAllowed(char c)
        {
            return char.IsDigit(c);
        }
    }

    /// <summary>Refuses the characters listed in BlackList.</summary>
    public class BlackListCharactersTextBox : BaseRestrictingTextBox
    {
        public string BlackList { get; set; } = "";

        protected override bool IsAllowed(char c)
        {
            return BlackList.IndexOf(c) < 0;
        }
    }
}

namespace JalraLia.NET.Common.View.Controls.ComboBoxes
{
    public class ColoredComboBox : ComboBox
    {
    }
}

namespace JalraLia.NET.Common.View.Controls.Buttons
{
    public class RecolorableImageButton : Button
    {
    }
}
