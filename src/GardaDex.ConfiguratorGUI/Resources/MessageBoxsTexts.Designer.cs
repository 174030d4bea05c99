namespace GardaDex.ConfiguratorGUI.Resources {
    /// <summary>
    ///   文字列などをローカライズするための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class MessageBoxsTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageBoxsTexts() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GardaDex.ConfiguratorGUI.Resources.MessageBoxsTexts", typeof(MessageBoxsTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AfterSettings_MayMoveFiles {
            get {
                return ResourceManager.GetString("AfterSettings_MayMoveFiles", resourceCulture);
            }
        }
        
        internal static string AfterSettings_MayRebuild {
            get {
                return ResourceManager.GetString("AfterSettings_MayRebuild", resourceCulture);
            }
        }
        
        internal static string ControlBeforeOfClearHistories {
            get {
                return ResourceManager.GetString("ControlBeforeOfClearHistories", resourceCulture);
            }
        }
        
        internal static string ControlBeforeOfRecomputeSaving {
            get {
                return ResourceManager.GetString("ControlBeforeOfRecomputeSaving", resourceCulture);
            }
        }
        
        internal static string ControlFailureOfRecomputeSaving {
            get {
                return ResourceManager.GetString("ControlFailureOfRecomputeSaving", resourceCulture);
            }
        }
        
        internal static string ControlSuccessOfClearHistories {
            get {
                return ResourceManager.GetString("ControlSuccessOfClearHistories", resourceCulture);
            }
        }
        
        internal static string ControlSuccessOfRecomputeSaving {
            get {
                return ResourceManager.GetString("ControlSuccessOfRecomputeSaving", resourceCulture);
            }
        }
        
        internal static string MailFormLinkAfterUnhandledException {
            get {
                return ResourceManager.GetString("MailFormLinkAfterUnhandledException", resourceCulture);
            }
        }
        
        internal static string NotExistFilesOfRecentStates {
            get {
                return ResourceManager.GetString("NotExistFilesOfRecentStates", resourceCulture);
            }
        }
        
        internal static string NotExistFilesOfSettings {
            get {
                return ResourceManager.GetString("NotExistFilesOfSettings", resourceCulture);
            }
        }
        
        internal static string NotExistFilesOfSuggests {
            get {
                return ResourceManager.GetString("NotExistFilesOfSuggests", resourceCulture);
            }
        }
        
        internal static string SettingsBefore {
            get {
                return ResourceManager.GetString("SettingsBefore", resourceCulture);
            }
        }
        
        internal static string SettingsInputError_FilesSeparationLength {
            get {
                return ResourceManager.GetString("SettingsInputError_FilesSeparationLength", resourceCulture);
            }
        }
        
        internal static string SettingsInputError_HistoriesFilesDirectory {
            get {
                return ResourceManager.GetString("SettingsInputError_HistoriesFilesDirectory", resourceCulture);
            }
        }
        
        internal static string SettingsInputError_HistoriesSeparationLength {
            get {
                return ResourceManager.GetString("SettingsInputError_HistoriesSeparationLength", resourceCulture);
            }
        }
        
        internal static string SettingsInputError_RecentActionsCount {
            get {
                return ResourceManager.GetString("SettingsInputError_RecentActionsCount", resourceCulture);
            }
        }
        
        internal static string SettingsInputErrorText {
            get {
                return ResourceManager.GetString("SettingsInputErrorText", resourceCulture);
            }
        }
        
        internal static string SettingsSuccess {
            get {
                return ResourceManager.GetString("SettingsSuccess", resourceCulture);
            }
        }
        
        internal static string StartupErrorOfHistoriesFilesDirectoryNotExist {
            get {
                return ResourceManager.GetString("StartupErrorOfHistoriesFilesDirectoryNotExist", resourceCulture);
            }
        }
        
        internal static string StartupErrorOfMultipleInstance {
            get {
                return ResourceManager.GetString("StartupErrorOfMultipleInstance", resourceCulture);
            }
        }
        
        internal static string StartupErrorOfNotExistFiles {
            get {
                return ResourceManager.GetString("StartupErrorOfNotExistFiles", resourceCulture);
            }
        }
        
        internal static string StartupErrorOfSettingsFileInvalid {
            get {
                return ResourceManager.GetString("StartupErrorOfSettingsFileInvalid", resourceCulture);
            }
        }
        
        internal static string StartupErrorOfSettingValueInvalid {
            get {
                return ResourceManager.GetString("StartupErrorOfSettingValueInvalid", resourceCulture);
            }
        }
        
        internal static string StartupErrorText {
            get {
                return ResourceManager.GetString("StartupErrorText", resourceCulture);
            }
        }
        
        internal static string SuggestAddFailure {
            get {
                return ResourceManager.GetString("SuggestAddFailure", resourceCulture);
            }
        }
        
        internal static string SuggestRemoveFailure {
            get {
                return ResourceManager.GetString("SuggestRemoveFailure", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string UnhandledException {
            get {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }
    }
}
