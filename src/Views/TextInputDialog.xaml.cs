/*
 * Asks for one non-blank piece of text in a modal window. The caller supplies the title, prompt
 * and default, and reads InputText after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;
using ZalriTix.Helpers;
using ZalriTix.Localization;

namespace ZalriTix.Views;

public partial class TextInputDialog : Window
{
    public string InputText => InputTextBox.Text;

    public TextInputDialog(string title, string prompt, string defaultValue = "")
    {
        InitializeComponent();
        RaptorLogoHelper.ApplyWindowIcon(this);

        Title = title;
        PromptTextBlock.Text = prompt;
        InputTextBox.Text = defaultValue;

        // Focus waits for Loaded, when the box can take it; selecting the default text means
        // typing replaces it.
        Loaded += (_, _) =>
        {
            InputTextBox.Focus();
            InputTextBox.SelectAll();
        };
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Blank or whitespace-only input keeps the dialog open with a notice.
        if (string.IsNullOrWhiteSpace(InputTextBox.Text))
        {
            MessageBox.Show(L.Get("Dialog.InputRequired"), L.Get("Common.Notice"), MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        DialogResult = true;
    }

    /// <summary>
    /// Enter runs the same check as the OK button, passing the key event on as its RoutedEventArgs.
    /// </summary>
    private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            Ok_Click(sender, e);
    }
}
