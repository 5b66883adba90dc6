/*
 * Collects an input text path and an output KML path, through file dialogs or by typing, and
 * passes both to Text2Kml.Convert when the convert button is pressed. The two path fields hold
 * what Convert receives, and the text box handlers keep them in step with what is shown. An
 * existing input file enables conversion and, while no output path is set, yields a default output
 * path beside it. Only FormatException is shown as an error message.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace gtxt2kml
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until a file is picked in the dialog or an existing path is typed.
        /// </summary>
        private string inputFilePath;
        /// <summary>
        /// Stays null until an output path is chosen, typed or derived; after that the default is
        /// not derived again.
        /// </summary>
        private string outputFilePath;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void inputFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;
            dlg.DefaultExt = ".txt";
            dlg.CheckFileExists = true;
            if (dlg.ShowDialog()==true)
            {
                inputFilePath = dlg.FileName;
                inputFileTextBox.Text = inputFilePath;
                convertButton.IsEnabled = true;
            }
        }

        private void outputFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            if (inputFilePath != null)
            {
                var info = new FileInfo(inputFilePath);
                // Proposes the input's name with its extension swapped for .kml, e.g.
                // C:\logs\flight.txt gives C:\logs\flight.kml; a name without extension is kept
                // whole.
                dlg.FileName = info.DirectoryName + System.IO.Path.DirectorySeparatorChar + info.Name.Substring(0, info.Name.Length - info.Extension.Length) + ".kml";
            }
            dlg.Filter = "kml files (*.kml)|*.kml|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;
            dlg.DefaultExt = ".kml";
            // False so that a file which does not exist yet can be named as output.
            dlg.CheckFileExists = false;
            if (dlg.ShowDialog() == true)
            {
                outputFilePath = dlg.FileName;
                outputFileTextBox.Text = outputFilePath;
            }
        }

        private void convertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Text2Kml.Convert(inputFilePath, outputFilePath);
                MessageBox.Show(this, "Converted", "Txt2Kml", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (FormatException ex)
            {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same derivation as the dialog default: directory, separator, name minus extension, then
        /// .kml.
        /// </summary>
        private string GenOutputFilePath(string inputFilePath)
        {
            var info = new FileInfo(inputFilePath);
            return info.DirectoryName + System.IO.Path.DirectorySeparatorChar + info.Name.Substring(0, info.Name.Length - info.Extension.Length) + ".kml";
        }

        private void inputFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only text naming an existing file is accepted; otherwise conversion is disabled and
            // inputFilePath keeps its previous value.
            if (File.Exists(inputFileTextBox.Text))
            {
                inputFilePath = inputFileTextBox.Text;
                if (outputFilePath == null)
                {
                    outputFilePath = GenOutputFilePath(inputFilePath);
                    outputFileTextBox.Text = outputFilePath;
                }
                convertButton.IsEnabled = true;
            }
            else
            {
                convertButton.IsEnabled = false;
            }
        }

        private void outputFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            outputFilePath = outputFileTextBox.Text;
        }


    }
}
