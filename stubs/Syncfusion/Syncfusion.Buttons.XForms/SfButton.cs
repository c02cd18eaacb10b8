// Stand-in for Syncfusion.XForms.Buttons.SfButton (Syncfusion.Buttons.XForms): a view with a text, a
// corner radius and a command that raises Clicked when pressed. A host presses it with SendClicked().
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton), string.Empty);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton), null);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// Host hook: the user presses the button. A disabled button does nothing; otherwise the
        /// command runs (when it can execute) and then Clicked is raised.
        /// </summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;

            var comando = Command;
            if (comando != null && comando.CanExecute(CommandParameter))
                comando.Execute(CommandParameter);

            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
