/*
 * Gives each test its own temporary application folder, with paths for the settings, states and
 * suggests files and the histories folder, and builds the recorder and configurator presenters
 * over those paths. A test constructs it, may call Prepare to create the first-start files, builds
 * presenters as needed, and then disposes it. Disposing deletes the whole folder.
 */
using System;
using System.IO;
using GardaDex.CoreProcessor;

namespace GardaDex.CoreProcessor.Tests
{
    // The files beside the .exe, in a temporary folder: made and opened as App.xaml.cs of each program does.
    public sealed class AppFiles : IDisposable
    {
        public string Directory { get; private set; }
        /// <summary>
        /// These paths are joined by plain concatenation rather than Path.Combine, so they depend
        /// on the trailing separator added in the constructor.
        /// </summary>
        public string SettingsPath { get { return this.Directory + "settings"; } }
        public string StatesPath { get { return this.Directory + "states"; } }
        public string SuggestsPath { get { return this.Directory + "suggests"; } }
        /// <summary>
        /// This path ends with a separator, which matches the directory value that the presenters
        /// report back in the tests.
        /// </summary>
        public string HistoriesDirectory { get { return this.Directory + "histories" + Path.DirectorySeparatorChar; } }

        /// <summary>
        /// A fresh GUID in N format (32 hex digits, no hyphens) keeps concurrently running tests
        /// out of each other's folders.
        /// </summary>
        public AppFiles()
        {
            // PathValues.ApplicationDirectory ends with the separator
            this.Directory = Path.Combine(Path.GetTempPath(), "gardadex-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(this.Directory);
        }

        // the recorder's first start (App.CreateNoExistedFiles)
        public AppFiles Prepare()
        {
            FilesPreparater preparater = new FilesPreparater(this.SettingsPath, this.StatesPath, this.SuggestsPath);
            // Each file is created only when it is absent, so a second Prepare leaves existing
            // files alone. The settings step gets the base folder, and the tests expect the
            // default histories folder to appear under it.
            if (!preparater.IsSettingsFileExisted) preparater.CreateNewSettingsFileAndPreparateDefaultState(this.Directory);
            if (!preparater.IsRecentStatesFileExisted) preparater.CreateNewRecentStatesFile();
            if (!preparater.IsSuggestsFileExisted) preparater.CreateNewSuggestsFile();
            return this;
        }

        public MainPresenter Recorder()
        {
            // Both presenters use the ".his" extension. MainPresenter takes the states path before
            // the suggests path, and SubPresenter takes them in the opposite order.
            return new MainPresenter(this.SettingsPath, ".his", this.StatesPath, this.SuggestsPath);
        }

        public SubPresenter Configurator()
        {
            return new SubPresenter(this.SettingsPath, ".his", this.SuggestsPath, this.StatesPath);
        }

        public void Dispose()
        {
            // The recursive delete also removes the subfolders that tests create or move under
            // Directory.
            System.IO.Directory.Delete(this.Directory, true);
        }
    }
}
