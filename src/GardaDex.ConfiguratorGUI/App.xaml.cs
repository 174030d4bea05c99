/*
 * Runs the startup checks in a fixed order and opens MainWindow only if all of them pass. First it
 * checks that this is the only running instance, then that the three required files exist, then it
 * builds the shared SubPresenter. Any failure shows an error box and shuts the application down.
 * The static Presenter is assigned before MainWindow is created, and MainWindow relies on it for
 * every operation. Unhandled dispatcher exceptions are reported to the user, can be copied to the
 * clipboard on request, and then end the application.
 */
using GardaDex.CoreProcessor;
using GardaDex.CoreProcessor.CommonProgram;
using static GardaDex.CoreProcessor.Settings;
using System;
using System.Windows;
using LocalResources = GardaDex.ConfiguratorGUI.Resources;

namespace GardaDex.ConfiguratorGUI
{
    public partial class App : Application
    {
        ///<summary>サブ・プレゼンター</summary>
        public static SubPresenter Presenter;

        /// <summary>
        /// Static so that MainWindow can end the application without holding a reference to the App
        /// instance.
        /// </summary>
        public static void ExitApplication()
        {
            Current.Shutdown();
        }

        ///<summary>アプリケーション起動処理を行うイベント処理</summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The checks are nested so that each runs only after the previous one succeeds. The
            // presenter is built only once the files are known to exist, and the window is shown
            // only once the presenter is set.
            if (InstanceChecker.CheckInstanceIsNew())
            {
                if (CheckFilesExistence())
                {
                    if (SetSubPresenter())
                    {
                        new MainWindow().Show();
                    }
                    else
                    {
                        Shutdown();
                    }
                }
                else
                {
                    Shutdown();
                }
            }
            else
            {
                // A second instance only shows this message and shuts down; it never reaches the
                // file checks.
                MessageBox.Show(LocalResources.MessageBoxsTexts.StartupErrorText + LocalResources.MessageBoxsTexts.StartupErrorOfMultipleInstance,
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                Shutdown();
            }
        }

        ///<summary>必要なファイルがあるか調べるメソッド</summary>
        private bool CheckFilesExistence()
        {
            // The three paths passed here are the ones that SetSubPresenter later hands to
            // SubPresenter, except that the history extension is not checked here.
            var filesPreparater = new FilesPreparater(PathValues.Settings_FilesPath, PathValues.RecentStates_FilesPath,
                PathValues.Suggests_FilesPath);

            // Every missing file is collected before one box is shown. For example, if the
            // settings and suggests files are both missing, the message gets two appended lines,
            // each on its own line after the heading text.
            bool allFilesExisted = true;
            var message = new System.Text.StringBuilder(LocalResources.MessageBoxsTexts.StartupErrorText + LocalResources.MessageBoxsTexts.StartupErrorOfNotExistFiles);

            if (!filesPreparater.IsSettingsFileExisted)
            {
                allFilesExisted = false;
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.NotExistFilesOfSettings);
            }
            if (!filesPreparater.IsRecentStatesFileExisted)
            {
                allFilesExisted = false;
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.NotExistFilesOfRecentStates);
            }
            if (!filesPreparater.IsSuggestsFileExisted)
            {
                allFilesExisted = false;
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.NotExistFilesOfSuggests);
            }

            // A message box appears only when at least one flag was false; when all three files
            // exist, nothing is shown.
            if (!allFilesExisted)
            {
                MessageBox.Show(message.ToString(),
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return allFilesExisted;
        }

        ///<summary>サブ・プレゼンターインスタンス作成を試みるメソッド</summary>
        private bool SetSubPresenter()
        {
            try
            {
                // Presenter stays unassigned if the constructor throws. Each caught exception maps
                // to its own message, and returning false makes Application_Startup shut down.
                Presenter = new SubPresenter(PathValues.Settings_FilesPath, PathValues.HistoryFiles_Extension,
                    PathValues.Suggests_FilesPath, PathValues.RecentStates_FilesPath);
            }
            catch (HistoriesFilesDirectoryNotExistException ex)
            {
                // The directory carried by the exception is appended so the user can see which
                // folder was not found.
                MessageBox.Show(LocalResources.MessageBoxsTexts.StartupErrorText + LocalResources.MessageBoxsTexts.StartupErrorOfHistoriesFilesDirectoryNotExist + ex.Directory,
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (SettingValueInvalidException)
            {
                MessageBox.Show(LocalResources.MessageBoxsTexts.StartupErrorText + LocalResources.MessageBoxsTexts.StartupErrorOfSettingValueInvalid,
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (SettingsFileInvalidException)
            {
                MessageBox.Show(LocalResources.MessageBoxsTexts.StartupErrorText + LocalResources.MessageBoxsTexts.StartupErrorOfSettingsFileInvalid,
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // Any other exception type escapes this method and reaches
            // Application_DispatcherUnhandledException.
            return true;
        }

        ///<summary>未処理例外のイベント処理</summary>
        private void Application_DispatcherUnhandledException(object sender,
          System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(LocalResources.MessageBoxsTexts.UnhandledException,
                    LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            // The second, optional prompt decides whether diagnostic text is collected. The
            // clipboard is filled before OpenMailFormLink is called, so the text is ready to
            // paste.
            if (MessageBox.Show(LocalResources.MessageBoxsTexts.MailFormLinkAfterUnhandledException,
                LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk)
                == MessageBoxResult.Yes)
            {
                Clipboard.SetText(ExceptionToText(e.Exception));
                PathValues.OpenMailFormLink();
            }
            // Marking the exception handled stops WPF's default crash handling; the explicit
            // Shutdown then ends the application in a controlled way.
            e.Handled = true;
            Shutdown();
        }

        ///<summary>未処理例外からの情報採取に関する文を作成するメソッド</summary>
        private static string ExceptionToText(Exception e)
        {
            // Builds four lines: a fixed label, the exception type name, the declaring type of the
            // throwing method, and that method's signature. No message or stack trace is included.
            return "configurator ver.1.0.0.0" + Environment.NewLine
                       + e.GetType().FullName + Environment.NewLine
                       + e.TargetSite.DeclaringType.FullName + Environment.NewLine
                       + e.TargetSite.ToString();
        }
    }
}
