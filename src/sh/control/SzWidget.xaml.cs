/*
 * A WPF input control whose shared KeyDown handler treats Return as a move to the next field.
 * Return in DescriptionText moves focus to SzJe, and Return in SzJe is consumed with no further
 * step. Any exception raised in the handler is logged through App.log and then swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.sh.model;

namespace RenlaDex.sh.control
{
    /// <summary>
    /// SzWidget.xaml 的交互逻辑
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class SzWidget
    {
        public SzWidget()
        {
            InitializeComponent();
        }



        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                // Keyboard.IsKeyDown reads the live keyboard state rather than e.Key, and the
                // box's Name decides the target, so one handler serves both text boxes.
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    // Set for either named box, so the Return press stops routing here.
                    e.Handled = true;
                    switch (textBox.Name)
                    {
                        case "DescriptionText":
                            SzJe.Focus();
                            break;
                        case "SzJe":
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only Source and Message are written; the stack trace is not logged.
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
