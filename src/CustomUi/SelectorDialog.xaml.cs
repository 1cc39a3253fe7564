/*
 * Builds a choice window with one button per option, followed by a cancel button. Clicking an
 * option stores that option's 1-based position in SelectedOption and closes the window with
 * DialogResult true, while cancel closes it with false. SelectedOption stays 0 unless an option
 * was clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Button = System.Windows.Controls.Button;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class SelectorDialog : FluentWindow
    {
        public int SelectedOption { get; private set; }
        public SelectorDialog(string title, string[] options)
        {
            // Must run first so MyTitleBar and OptionsStackPanel exist before they are used.
            InitializeComponent();
            MyTitleBar.Title = title;
            GenerateOptionButtons(options);
        }

        private void GenerateOptionButtons(string[] options)
        {
            for (int i = 0; i < options.Length; i++)
            {
                // Tag holds i + 1, so options {"A","B"} report 1 and 2.
                Button button = new Button
                {
                    Content = options[i],
                    Width = 100,
                    Margin = new Thickness(10),
                    Tag = i + 1 // Assigning a unique index to each button
                };
                button.Click += OptionButton_Click;
                OptionsStackPanel.Children.Add(button);
            }

            Button cancelButton = new Button
            {
                Content = "取消",
                Width = 100,
                Margin = new Thickness(10)
            };
            cancelButton.Click += Cancel_Click;
            OptionsStackPanel.Children.Add(cancelButton);
        }

        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is int value)
                {
                    SelectedOption = value;
                    // WPF only allows setting DialogResult when the window was opened with
                    // ShowDialog.
                    DialogResult = true;
                    Close();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
