using System.Windows;

namespace AlvoTec
{
    /// <summary>
    /// Checks the licence, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string serial = LicManage.getDriveCSerial();
            if (LicManage.confirmLicence(serial) == LicManage.MyConfirmResult.Expired
                && new LicenceView(serial).ShowDialog() != true)
            {
                this.Shutdown();
                return;
            }
            // Until here the licence dialog could have closed the program, so only now does the
            // main window's closing end it.
            MainWindow main = new MainWindow(new FolderViewModel());
            this.MainWindow = main;
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }
    }
}
