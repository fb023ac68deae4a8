using System;
using System.Windows.Forms;
using SwipeDemo.Controller;
using SwipeDemo.View;

namespace SwipeDemo
{
    static class Program
    {
        /// <summary>
        /// Opens the window; MainController (and with it every device thread) starts before the window
        /// shows and is disposed when it has closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();

            MainController.MainForm = new formMain();
            MainController controller = MainController.Instance;
            Application.Run(MainController.MainForm);
            controller.Dispose();
        }
    }
}
