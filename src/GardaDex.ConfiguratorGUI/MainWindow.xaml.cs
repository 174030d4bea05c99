/*
 * Provides the editing window with two working areas and two maintenance actions, all driven
 * through the static App.Presenter, which App sets before this window is constructed. The
 * suggestion list is rebuilt from the presenter after every add or remove. Settings controls are
 * filled from the presenter at start, on cancel and after a change. A change goes through local
 * parsing and range checks, then presenter validation, then user confirmation, then the
 * presenter's ChangeSettings call. The returned helper may then move files, rebuild or recompute,
 * and the application exits afterwards. Clearing histories also exits.
 */
using GardaDex.CoreProcessor;
using GardaDex.CoreProcessor.CommonProgram;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LocalResources = GardaDex.ConfiguratorGUI.Resources;

namespace GardaDex.ConfiguratorGUI
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Must run first, because the named controls used by the two initializers are created
            // here.
            this.InitializeComponent();

            Initialize_SuggestsPlace();
            Initialize_SettingsPlace();
        }

        #region 初期化メソッド
        ///<summary>候補領域を初期化するメソッド（コンストラクタ用）</summary>
        private void Initialize_SuggestsPlace()
        {
            RefreshItems_SuggestsPlace_SuggestsList();
        }

        ///<summary>変更領域を初期化するメソッド（コンストラクタ用）</summary>
        private void Initialize_SettingsPlace()
        {
            SetValues_SettingsPlace_Controls();
        }
        #endregion

        #region 一部処理メソッド
        ///<summary>候補領域中の候補リストを更新するメソッド</summary>
        private void RefreshItems_SuggestsPlace_SuggestsList()
        {
            // Clearing first keeps repeated refreshes from duplicating entries. It also drops the
            // selection, so SelectionChanged empties the suggest box.
            SuggestsPlace_SuggestsList.Items.Clear();

            foreach (var suggest in App.Presenter.GetSuggests())
            {
                // Tag holds the raw suggestion string that SetText_SuggestsPlace_SuggestBox reads
                // back.
                this.SuggestsPlace_SuggestsList.Items.Add(new ListBoxItem()
                {
                    Content = suggest,
                    ToolTip = suggest,
                    Tag = suggest
                });
            }
        }
        
        ///<summary>変更領域中のコンポーネント類を設定するメソッド</summary>
        private void SetValues_SettingsPlace_Controls()
        {
            SettingsPlace_Box_HistoriesFilesDirectory.Text = App.Presenter.Settings_HistoriesFilesDirectory;

            // The sentinel NO_SEPARATION value maps to an unchecked box with an empty, disabled
            // text field; any other value checks the box and shows the number. SetIsEnabled is
            // called explicitly because setting IsChecked from code does not raise the Click
            // handler.
            if (App.Presenter.Settings_FilesSeparationLength == Settings.NO_SEPARATION_FilesSeparationLength)
            {
                SettingsPlace_IsSetCheckBox_FilesSeparationLength.IsChecked = false;
                SetIsEnabled_SettingsPlace_Box_FilesSeparationLength();
                SettingsPlace_Box_FilesSeparationLength.Text = string.Empty;
            }
            else
            {
                SettingsPlace_IsSetCheckBox_FilesSeparationLength.IsChecked = true;
                SetIsEnabled_SettingsPlace_Box_FilesSeparationLength();
                SettingsPlace_Box_FilesSeparationLength.Text = App.Presenter.Settings_FilesSeparationLength.ToString();
            }

            // These two values are always shown as plain numbers; they have no sentinel case.
            SettingsPlace_Box_HistoriesSeparationLength.Text = App.Presenter.Settings_HistoriesSeparationLength.ToString();
            SettingsPlace_Box_RecentActionsCount.Text = App.Presenter.Settings_RecentActionsCount.ToString();
        }

        ///<summary>変更領域中のフォルダ書式を入力するボックスに、入力されているフォルダ名をツールチップとして設定する</summary>
        private void SetToolTip_SettingsPlace_Box_HistoriesFilesDirectory()
        {
            // An empty text gets a null tooltip so that an empty tooltip is not displayed;
            // otherwise the full path is shown, which helps when the box is too narrow for it.
            if (SettingsPlace_Box_HistoriesFilesDirectory.Text == string.Empty)
            {
                SettingsPlace_Box_HistoriesFilesDirectory.ToolTip = null;
            }
            else
            {
                SettingsPlace_Box_HistoriesFilesDirectory.ToolTip = SettingsPlace_Box_HistoriesFilesDirectory.Text;
            }
        }

        ///<summary>変更領域中のチェックボックスがチェックされているかに応じて変更領域中のファイル区切り長入力ボックスの可用性を設定する</summary>
        private void SetIsEnabled_SettingsPlace_Box_FilesSeparationLength()
        {
            // Mirrors the checkbox state onto the length box, so an unchecked box cannot be
            // edited.
            if (SettingsPlace_IsSetCheckBox_FilesSeparationLength.IsChecked.Value == true)
            {
                SettingsPlace_Box_FilesSeparationLength.IsEnabled = true;
            }
            else
            {
                SettingsPlace_Box_FilesSeparationLength.IsEnabled = false;
            }
        }

        ///<summary>変更領域からsetting値群を作成し、最低値の基準等を満たしていない場合はメッセージを表示して偽を返すメソッド</summary>
        private bool CreateSettingsValues(out string vHistoriesFilesDirectory, out byte? vFilesSeparationLength,
            out byte? vHistoriesSeparationLength, out byte? vRecentActionsCount)
        {
            // Each output starts as null, meaning not valid. A value is set only when its text
            // parses and is in range.
            vHistoriesFilesDirectory = null;
            vFilesSeparationLength = null;
            vHistoriesSeparationLength = null;
            vRecentActionsCount = null;

            vHistoriesFilesDirectory = SettingsPlace_Box_HistoriesFilesDirectory.Text;

            byte getByte_FilesSeparationLength, getByte_HistoriesSeparationLength, getByte_RecentActionsCount;

            // With NumberStyles.None, only bare digits are accepted. For example, "30" gives 30,
            // while " 30", "+30" and "1,0" fail. "0" and "241" fail the 1 to 240 range check, and
            // "300" overflows byte, so TryParse fails. Unchecked means the sentinel value is used,
            // with no parsing.
            if (SettingsPlace_IsSetCheckBox_FilesSeparationLength.IsChecked == true)
            {
                if (byte.TryParse(SettingsPlace_Box_FilesSeparationLength.Text, NumberStyles.None, NumberFormatInfo.CurrentInfo, out getByte_FilesSeparationLength) &&
                    getByte_FilesSeparationLength >= 1 && getByte_FilesSeparationLength <= 240)
                {
                    vFilesSeparationLength = getByte_FilesSeparationLength;
                }
            }
            else
            {
                vFilesSeparationLength = Settings.NO_SEPARATION_FilesSeparationLength;
            }

            // Same digit-only parsing, with an allowed range of 1 to 120.
            if (byte.TryParse(SettingsPlace_Box_HistoriesSeparationLength.Text, NumberStyles.None, NumberFormatInfo.CurrentInfo, out getByte_HistoriesSeparationLength) &&
                getByte_HistoriesSeparationLength >= 1 && getByte_HistoriesSeparationLength <= 120)
            {
                vHistoriesSeparationLength = getByte_HistoriesSeparationLength;
            }
            // No lower bound is checked, so "0" is accepted here. The allowed range is 0 to 250.
            if (byte.TryParse(SettingsPlace_Box_RecentActionsCount.Text, NumberStyles.None, NumberFormatInfo.CurrentInfo, out getByte_RecentActionsCount) &&
                getByte_RecentActionsCount <= 250)
            {
                vRecentActionsCount = getByte_RecentActionsCount;
            }
            
            bool isExistence_InputErrors_HistoriesFilesDirectory, isExistence_InputErrors_FilesSeparationLength,
                isExistence_InputErrors_HistoriesSeparationLength, isExistence_InputErrors_RecentActionsCount;

            // Values that failed local parsing are passed as 0 so that the presenter can still
            // check the others. The null checks below flag those fields whatever the presenter
            // returns.
            App.Presenter.ValidateInputValuesForChangeSettings(vHistoriesFilesDirectory, out isExistence_InputErrors_HistoriesFilesDirectory,
                vFilesSeparationLength ?? 0, out isExistence_InputErrors_FilesSeparationLength,
                vHistoriesSeparationLength ?? 0, out isExistence_InputErrors_HistoriesSeparationLength,
                vRecentActionsCount ?? 0, out isExistence_InputErrors_RecentActionsCount);

            bool isWrongInput = false;
            var message = new System.Text.StringBuilder(LocalResources.MessageBoxsTexts.SettingsInputErrorText);

            // A field fails if the presenter flags it or it is still null. Its output is reset to
            // null. Every failing field adds a blank line and its own text, so one box lists all
            // errors.
            if (isExistence_InputErrors_HistoriesFilesDirectory || vHistoriesFilesDirectory == null)
            {
                vHistoriesFilesDirectory = null;
                isWrongInput = true;
                message.AppendLine();
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.SettingsInputError_HistoriesFilesDirectory);
            }
            if (isExistence_InputErrors_FilesSeparationLength || vFilesSeparationLength == null)
            {
                vFilesSeparationLength = null;
                isWrongInput = true;
                message.AppendLine();
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.SettingsInputError_FilesSeparationLength);
            }
            if (isExistence_InputErrors_HistoriesSeparationLength || vHistoriesSeparationLength == null)
            {
                vHistoriesSeparationLength = null;
                isWrongInput = true;
                message.AppendLine();
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.SettingsInputError_HistoriesSeparationLength);
            }
            if (isExistence_InputErrors_RecentActionsCount || vRecentActionsCount == null)
            {
                vRecentActionsCount = null;
                isWrongInput = true;
                message.AppendLine();
                message.AppendLine();
                message.Append(LocalResources.MessageBoxsTexts.SettingsInputError_RecentActionsCount);
            }

            // Returning false leaves the user's input in place so it can be corrected.
            if (isWrongInput)
            {
                MessageBox.Show(message.ToString(), LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        ///<summary>設定を変更するメソッド</summary>
        private void ChangeSettings()
        {
            string vHistoriesFilesDirectory;
            byte? vFilesSeparationLength, vHistoriesSeparationLength, vRecentActionsCount;

            // A true result means all four outputs are non-null, which is what makes the .Value
            // reads below safe to call.
            if (CreateSettingsValues(out vHistoriesFilesDirectory, out vFilesSeparationLength, out vHistoriesSeparationLength, out vRecentActionsCount))
            {
                if (MessageBox.Show(LocalResources.MessageBoxsTexts.SettingsBefore, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The returned helper reports which follow-up steps this change calls for.
                    var changingHelper = App.Presenter.ChangeSettings(vHistoriesFilesDirectory, vFilesSeparationLength.Value, vHistoriesSeparationLength.Value,
                        vRecentActionsCount.Value);

                    // The controls are reloaded from the presenter so they show the values as
                    // stored.
                    SetValues_SettingsPlace_Controls();

                    // The follow-ups run in order: move files, then rebuild, each only if flagged
                    // and confirmed, then recompute whenever it is flagged, without asking.
                    if (changingHelper.MayMoveFiles)
                    {
                        if (MessageBox.Show(LocalResources.MessageBoxsTexts.AfterSettings_MayMoveFiles, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            changingHelper.MoveFiles();
                        }
                    }
                    if (changingHelper.MayRebuild)
                    {
                        if (MessageBox.Show(LocalResources.MessageBoxsTexts.AfterSettings_MayRebuild, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            changingHelper.Rebuild();
                        }
                    }
                    if (changingHelper.NeededRecomputeSaving)
                    {
                        changingHelper.RecomputeCurrentSaving();
                    }

                    MessageBox.Show(LocalResources.MessageBoxsTexts.SettingsSuccess, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);

                    // After every confirmed change the application exits, whichever follow-ups
                    // ran.
                    App.ExitApplication();
                }
            }
        }

        ///<summary>候補領域中の入力ボックスに選択された候補のテキストを設定するメソッド</summary>
        private void SetText_SuggestsPlace_SuggestBox()
        {
            // The selection is null after a refresh clears the list, and then the box is emptied.
            if (SuggestsPlace_SuggestsList.SelectedItem == null)
            {
                SuggestsPlace_SuggestBox.Text = string.Empty;
            }
            else
            {
                SuggestsPlace_SuggestBox.Text = (string)((ListBoxItem)SuggestsPlace_SuggestsList.SelectedItem).Tag;
            }
        }

        ///<summary>候補の追加処理を行うメソッド</summary>
        private void AddSuggest()
        {
            try
            {
                // On ArgumentException, neither the list nor the box is touched, so the user can
                // edit the text and retry.
                App.Presenter.AddSuggest(SuggestsPlace_SuggestBox.Text);
                RefreshItems_SuggestsPlace_SuggestsList();
                SuggestsPlace_SuggestBox.Text = string.Empty;
            }
            catch (ArgumentException)
            {
                MessageBox.Show(LocalResources.MessageBoxsTexts.SuggestAddFailure, LocalResources.MessageBoxsTexts.Title,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        ///<summary>候補の除去処理を行うメソッド</summary>
        private void RemoveSuggest()
        {
            // Removal uses the box text, not the list selection, so a typed value can be removed
            // if it matches. When it returns false, only a message is shown.
            if (App.Presenter.TryRemoveSuggest(SuggestsPlace_SuggestBox.Text))
            {
                RefreshItems_SuggestsPlace_SuggestsList();
                SuggestsPlace_SuggestBox.Text = string.Empty;
            }
            else
            {
                MessageBox.Show(LocalResources.MessageBoxsTexts.SuggestRemoveFailure, LocalResources.MessageBoxsTexts.Title,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        ///<summary>現在の貯蓄額の再計算を行うメソッド</summary>
        private void RecomputeSaving()
        {
            // The fifth argument makes No the default button, so pressing Enter does not start the
            // recomputation.
            if (MessageBox.Show(LocalResources.MessageBoxsTexts.ControlBeforeOfRecomputeSaving, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    // An ArgumentException from the recomputation is reported as a failure; other
                    // exceptions reach the App-level handler.
                    App.Presenter.RecomputeCurrentSavingWithSave();
                    MessageBox.Show(LocalResources.MessageBoxsTexts.ControlSuccessOfRecomputeSaving, LocalResources.MessageBoxsTexts.Title,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (ArgumentException)
                {
                    MessageBox.Show(LocalResources.MessageBoxsTexts.ControlFailureOfRecomputeSaving, LocalResources.MessageBoxsTexts.Title,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        ///<summary>操作履歴とその情報を全て削除するメソッド</summary>
        private void ClearHistories()
        {
            // The exclamation icon and default No guard the destructive step; after a successful
            // clear the application exits.
            if (MessageBox.Show(LocalResources.MessageBoxsTexts.ControlBeforeOfClearHistories, LocalResources.MessageBoxsTexts.Title, MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                App.Presenter.ClearHistories();
                MessageBox.Show(LocalResources.MessageBoxsTexts.ControlSuccessOfClearHistories, LocalResources.MessageBoxsTexts.Title,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                App.ExitApplication();
            }
        }
        #endregion

        #region イベント処理
        ///<summary>再計算クリックイベント処理</summary>
        private void ControlPlace_RecomputeSavingButton_Click(object sender, RoutedEventArgs e)
        {
            RecomputeSaving();
        }

        ///<summary>履歴クリアクリックイベント処理</summary>
        private void ControlPlace_ClearHistoriesButton_Click(object sender, RoutedEventArgs e)
        {
            ClearHistories();
        }

        ///<summary>候補リスト変化時イベント処理</summary>
        private void SuggestsPlace_SuggestsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetText_SuggestsPlace_SuggestBox();
        }

        ///<summary>候補除去クリックイベント処理</summary>
        private void SuggestsPlace_RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSuggest();
        }

        ///<summary>候補追加クリックイベント処理</summary>
        private void SuggestsPlace_AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddSuggest();
        }

        ///<summary>操作履歴を保存するフォルダの書式入力文字列変更イベント処理</summary>
        private void SettingsPlace_Box_HistoriesFilesDirectory_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetToolTip_SettingsPlace_Box_HistoriesFilesDirectory();
        }

        ///<summary>ファイル内区切り最大長を指定クリックイベント処理</summary>
        private void SettingsPlace_IsSetCheckBox_FilesSeparationLength_Click(object sender, RoutedEventArgs e)
        {
            // Runs only on user clicks; changes made from code call SetIsEnabled directly.
            SetIsEnabled_SettingsPlace_Box_FilesSeparationLength();
        }

        ///<summary>取消クリックイベント処理</summary>
        private void SettingsPlace_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved edits by reloading every settings control from the presenter.
            SetValues_SettingsPlace_Controls();
        }

        ///<summary>変更確定クリックイベント処理</summary>
        private void SettingsPlace_DecisionButton_Click(object sender, RoutedEventArgs e)
        {
            // All parsing, validation, confirmation and follow-up steps happen in ChangeSettings.
            ChangeSettings();
        }
        #endregion
    }
}
