/*
 * Builds the main window, turns its optional features on from command-line arguments, and then
 * shows it. Any exception during start-up shows a warning box and ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class AppC : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                MainWindow window = new MainWindow();
                window.BarcodeConfigView.EnableEnc = false;
                // Makes sure only the first level argument adds a title suffix. Later level
                // arguments still reset every flag.
                bool set_title = false;
                // Process command line args
                if (e.Args.Length > 1 && e.Args[0] == "enable")
                {
                    // Arguments are scanned only when there are at least two and the first is
                    // exactly "enable" in lower case. That first argument is visited too but
                    // matches no case.
                    foreach (var arg in e.Args)
                    {
                        switch (arg.ToLower())
                        {
                            case "level4":
                            case "level3":
                            case "level2":
                                // The digits in the argument give the level, so "Level3" gives 3.
                                // Each level keeps the features of the lower ones: level 3 turns
                                // on logs and settings but not the console or engineering upgrade.
                                int level = int.Parse(System.Text.RegularExpressions.Regex.Match(arg, @"\d+").Value);
                                window.EngUpgEnable = (level >= 4);
                                window.ConsoleEnable= (level >= 4);
                                window.LogsEnable = (level >= 3);
                                window.SettingsEnable = (level >= 2);
                                if (!set_title)
                                {
                                    this.MainWindow.Title += " - Level " + level.ToString();
                                    set_title = true;
                                }
                                break;
                            case "encenable":
                                window.BarcodeConfigView.EnableEnc = true;
                                break;
                        }
                    }
                }
                window.Show();
            }

            catch (Exception ex)
            {
                MessageBox.Show("A Unhandled exception just occurred: " + ex.Message, "Global Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Ends with exit code 0, and the window is never shown.
                System.Environment.Exit(0);
            }

        }
    }
}
