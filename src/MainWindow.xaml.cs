/*
 * Main window whose bindings and dialogs all share the one FolderViewModel it is given, so changes
 * made in NewAuthor or FolderSelect show through this window.
 */
using System;
using System.Windows;
using AlvoTec.Views;

namespace AlvoTec
{
    /// <summary>
    /// Lists the authors and the selected author's files, and opens the other windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        private FolderViewModel fvm;
        private ClipDrop clipDrop;
        public MainWindow(FolderViewModel f)
        {
            fvm = f;
            InitializeComponent();
            this.DataContext = fvm;
            // ClipDrop is built once here and each click only shows it again; when this window
            // closes, ClipDrop's prohibitClose flag is cleared before its Close is called.
            clipDrop = new ClipDrop(fvm);
        }

        private void NewAuthorButton_Click(object sender, RoutedEventArgs e)
        {
            new NewAuthor(fvm).ShowDialog();
        }

        private void FoldersButton_Click(object sender, RoutedEventArgs e)
        {
            new FolderSelect(fvm).ShowDialog();
        }

        private void ClipDropButton_Click(object sender, RoutedEventArgs e)
        {
            clipDrop.Show();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            clipDrop.prohibitClose = false;
            clipDrop.Close();
        }
    }
}
