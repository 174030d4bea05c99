/*
 * Runs the WPF application's startup and its last-resort error handling. At startup, a second
 * instance shows an error and shuts down. Otherwise, any missing data files are created and
 * reported. The shared presenter is then built from the same paths, and the main window opens only
 * if that succeeds. An unhandled dispatcher exception shows an error and can put a short exception
 * summary on the clipboard before opening the mail form link. The application then shuts down.
 */
using System;
using System.Text;
using System.Windows;
using System.IO;

using GardaDex.CoreProcessor;
using static GardaDex.CoreProcessor.Settings;
using GardaDex.CoreProcessor.CommonProgram;

using GardaDex.MainGUI.Resources;


namespace GardaDex.MainGUI
{
	public partial class App : Application
	{
		/// <summary>
		/// Set only by SetMainPresenter. It stays null if construction fails, and in that case no
		/// window is opened.
		/// </summary>
		public static MainPresenter Presenter;

		//---------- Private methods ----------//

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			//check existing other instances
			if (InstanceChecker.CheckInstanceIsNew())
			{
				//exist recorder's important files if no exist
				if (CreateNoExistedFiles())
				{
					// This box follows the separate list of created files that
					// CreateNoExistedFiles has already shown, so a first start shows two boxes.
					MessageBox.Show(MessageBoxsTexts.FirstStartingMessage, MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Information);
				}

				//start history recorder when settings file ready
				if (SetMainPresenter())
				{
					// File creation runs before this, so the presenter is given paths whose
					// missing files have just been created.
					new MainWindow().Show();
				}
				else
				{
					Shutdown();
				}
			}
			else
			{
				MessageBox.Show(MessageBoxsTexts.StartupErrorText + MessageBoxsTexts.StartupErrorOfMultipleInstance, MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				Shutdown();
			}
		}
		
		/// <summary>
		/// Returns false after showing a specific message for each of the three caught exception
		/// types. Any other exception from the constructor is not caught here.
		/// </summary>
		private bool SetMainPresenter()
		{
			try
			{
				Presenter = new MainPresenter
					(PathValues.Settings_FilesPath, PathValues.HistoryFiles_Extension, PathValues.RecentStates_FilesPath, PathValues.Suggests_FilesPath);
			}
			catch (HistoriesFilesDirectoryNotExistException e)
			{
				MessageBox.Show
					(MessageBoxsTexts.StartupErrorText + MessageBoxsTexts.StartupErrorOfHistoriesFilesDirectoryNotExist + e.Directory,
					MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			catch (SettingValueInvalidException)
			{
				MessageBox.Show(MessageBoxsTexts.StartupErrorText + MessageBoxsTexts.StartupErrorOfSettingValueInvalid, MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			catch (GardaDex.CoreProcessor.SettingsFileInvalidException)
			{
				MessageBox.Show(MessageBoxsTexts.StartupErrorText + MessageBoxsTexts.StartupErrorOfSettingsFileInvalid, MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return true;
		}

		private bool CreateNoExistedFiles()
		{
			FilesPreparater fp = new FilesPreparater(
				PathValues.Settings_FilesPath, PathValues.RecentStates_FilesPath, PathValues.Suggests_FilesPath);
			bool created = false;
			StringBuilder message = new StringBuilder(MessageBoxsTexts.CreatedFileText);

			// Each file is checked and created on its own, and each one created adds a line to the
			// message. For example, if only the suggests file is missing, the message is
			// CreatedFileText followed by one line for the suggests file.
			if (!fp.IsSettingsFileExisted)
			{
				fp.CreateNewSettingsFileAndPreparateDefaultState(PathValues.ApplicationDirectory);
				created = true;
				message.AppendLine();
				message.Append(MessageBoxsTexts.CreatedFileOfSettings);
			}

			if (!fp.IsRecentStatesFileExisted)
			{
				fp.CreateNewRecentStatesFile();
				created = true;
				message.AppendLine();
				message.Append(MessageBoxsTexts.CreatedFileOfRecentStates);
			}

			if (!fp.IsSuggestsFileExisted)
			{
				fp.CreateNewSuggestsFile();
				created = true;
				message.AppendLine();
				message.Append(MessageBoxsTexts.CreatedFileOfSuggests);
			}

			if (created)
			{
				MessageBox.Show(message.ToString(), MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}

			return created;
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			MessageBox.Show(MessageBoxsTexts.UnhandledException, MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			if (MessageBox.Show(MessageBoxsTexts.MailFormLinkAfterUnhandledException,
				MessageBoxsTexts.Title, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				Clipboard.SetText(ExceptionToText(e.Exception));
				PathValues.OpenMailFormLink();
			}
			// Marking the exception handled stops it being rethrown, so the app closes through
			// Shutdown instead.
			e.Handled = true;
			Shutdown();
		}

		private static string ExceptionToText(Exception e)
		{
			// Gives a fixed header line, the exception's type, the throwing method's declaring
			// type and that method's signature. It includes neither the exception message nor the
			// stack trace.
			return "mpcrecorder ver.1.0.0.0" + Environment.NewLine
				 + e.GetType().FullName + Environment.NewLine
				 + e.TargetSite.DeclaringType.FullName + Environment.NewLine + e.TargetSite.ToString();
		}
	}
}
