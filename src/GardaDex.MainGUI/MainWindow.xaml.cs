/*
 * Runs the main window of an income and outgo ledger as a state machine over two screens. The
 * addition screen is for entering records and shows recent actions. The histories screen pages
 * through records one period at a time and opens detail, edit and delete panels over the list.
 * CurrentState records which panel is showing, and Window_PreviewKeyDown routes keyboard shortcuts
 * by it. Records, suggestions and savings come from App.Presenter and static MainPresenter
 * helpers. The loaded page lives in ViewingHistories and four nullable period fields, which are
 * always set or cleared together, and each add, edit or delete refreshes the savings label, the
 * recent actions and the current page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using GardaDex.CoreProcessor;

namespace GardaDex.MainGUI
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{

		#region 定数類


		/// <summary>
		/// 金融単位を表す文字列
		/// </summary>
		private const string MONETARY_UNIT_CHARACTERS = "円";

		/// <summary>
		/// 収入を表す文字列
		/// </summary>
		private const string INCOME_CHARACTERS = "収入";

		/// <summary>
		/// 支出を表す文字列
		/// </summary>
		private const string OUTGO_CHARACTERS = "支出";

		/// <summary>
		/// 追加画面メイン画面の最近の操作一覧ビューの横幅
		/// </summary>
		private const double WIDTH_AdditionScreen_Main_RecentActionsView = 520;

		/// <summary>
		/// 何かしらの理由で追加画面メイン画面の最近の操作一覧ビューの横幅が足りない場合は、
		/// この値だけ横幅を拡大する。
		/// </summary>
		private const double WIDTHPADDING_AdditionScreen_Main_RecentActionsView = 30;

		/// <summary>
		/// 履歴画面で一度に表示できる記録の量が通常の場合の、ビューのエリアの高さ
		/// </summary>
		private const double STANDARD_HEIGHT_HistoriesScreen_HistoriesView = 280;

		/// <summary>
		/// 履歴画面で記録の編集フォームを表示時の、ビューのエリアの高さ
		/// </summary>
		private const double WHEN_Edition_HEIGHT_HistoriesScreen_HistoriesView = 180;

		/// <summary>
		/// 履歴画面で記録の詳細を表示時の、ビューのエリアの高さ
		/// </summary>
		private const double WHEN_Detail_HEIGHT_HistoriesScreen_HistoriesView = 230;

		/// <summary>
		/// In a language display is "Year"
		/// </summary>
		private const string YEAR_CHARACTERS = "年";

		/// <summary>
		/// In a language display is "Month"
		/// </summary>
		private const string MONTH_CHARACTERS = "月";

		/// <summary>
		/// In a language display is "Day"
		/// </summary>
		private const string DAY_CHARACTERS = "日";

		/// <summary>
		/// In a language display is "Hour"
		/// </summary>
		private const string HOUR_CHARACTERS = "時";

		/// <summary>
		/// In a language display is "Minute"
		/// </summary>
		private const string MINUTE_CHARACTERS = "分";

		/// <summary>
		/// In a language display is "Whitespace"
		/// </summary>
		private const string WHITESPACE = " ";

		/// <summary>
		/// Prefix that SetValue_SavingLabel puts before the formatted savings amount and the yen
		/// unit.
		/// </summary>
		private const string PREFIX_TITLE_SavingLabel     = "現在の所持金: ";

		/// <summary>
		/// Shown in the period label instead of a date range when TryGetLastHistories reports that
		/// there are no records.
		/// </summary>
		private const string HISTORIESNOEXIST_TEXT_HistoriesScreen_DateTermLabel = "まだ記録がありません";

		#endregion

		/// <summary>
		/// 画面の状態を定数で表す。
		/// </summary>
		private enum ScreenState : byte
		{
			/// <summary>
			/// Zero, so this is the value CurrentState holds until the constructor assigns it; the
			/// Hide calls inside Initialize_AdditionScreen and Initialize_HistoriesScreen are
			/// therefore skipped during construction.
			/// </summary>
			Unknown,
			AdditionScreen_Main,
			AdditionScreen_Addition,
			HistoriesScreen_MainMenu,
			HistoriesScreen_Deletion,
			HistoriesScreen_Detail,
			HistoriesScreen_Edition
		}

		/// <summary>
		/// Marks which panel is active. Each Show_ and Hide_ method sets it, and the key handler
		/// and the Initialize_ methods branch on it to decide which shortcut applies or what must
		/// be closed.
		/// </summary>
		ScreenState CurrentState;

		/// <summary>
		/// 収入または支出を表す
		/// </summary>
		private enum IncomeOrOutgo : byte
		{
			/// <summary>
			/// Default member; IncomeOrOutgo_ToString maps it to an empty string, which the detail
			/// panel uses for a zero amount.
			/// </summary>
			None,
			Income,
			Outgo
		}
		
		/// <summary>
		/// 現在参照中の記録
		/// </summary>
		HistoryElement[]    ViewingHistories;

		/// <summary>
		/// 現在参照中の記録の継続期間の始まりの年
		/// </summary>
		ushort?             ViewingHistories_FirstYears;

		/// <summary>
		/// 現在参照中の記録の継続期間の始まりの月
		/// </summary>
		byte?               ViewingHistories_FirstMonths;

		/// <summary>
		/// 現在参照中の記録の継続期間の終わりの年
		/// </summary>
		ushort?             ViewingHistories_NextYears;

		/// <summary>
		/// 現在参照中の記録の継続期間の終わりの月
		/// </summary>
		byte?               ViewingHistories_NextMonths;

		/// <summary>
		/// The order matters: the savings label, both suggestion lists and the recent-actions list
		/// are filled from the presenter before the two screens are reset, and the state is set
		/// last to the addition main view.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();

			// No page is loaded yet; every later assignment in this class sets or clears all five
			// of these fields together.
			ViewingHistories = null;
			ViewingHistories_FirstYears  = null;
			ViewingHistories_FirstMonths = null;
			ViewingHistories_NextYears   = null;
			ViewingHistories_NextMonths  = null;

			SetValue_SavingLabel();

			SetItems_SuggestsLists();

			SetItems_AdditionScreen_Main_RecentActionsView();

			Initialize_AdditionScreen();
			Initialize_HistoriesScreen();

			// Initialize_AdditionScreen has just widened the view to its column sum plus padding,
			// so the fixed 520 width is restored here.
			AdditionScreen_Main_RecentActionsView.Width = WIDTH_AdditionScreen_Main_RecentActionsView;

			CurrentState = ScreenState.AdditionScreen_Main;
		}

		/// <summary>
		/// フォーカスを持つ画面に依らないショートカットを設定する。
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// PreviewKeyDown tunnels from the window before the focused control sees the key, so
			// these shortcuts work wherever focus is. Setting Handled stops the key reaching that
			// control, which is why Space is consumed only in the list and detail states.
			switch (e.Key)
			{
				case Key.Escape:
					switch (CurrentState)
					{
						case ScreenState.HistoriesScreen_Deletion:		// 記録削除の確認ボックスの表示時

							Hide_HistoriesScreen_Deletion();

							e.Handled = true;
							break;

						case ScreenState.HistoriesScreen_Detail:		// 記録詳細の表示時

							Hide_HistoriesScreen_Detail();

							e.Handled = true;
							break;

						case ScreenState.AdditionScreen_Addition:		// 収支の記録追加の表示時

							// With focus in the caption box or inside the suggestions list, Escape
							// only folds the suggestions back into the date controls; with focus
							// anywhere else it closes the whole addition form.
							if (AdditionScreen_Addition_CaptionBox.IsKeyboardFocused || AdditionScreen_Addition_SuggestsList.IsKeyboardFocusWithin)
							{
								Hide_AdditionScreen_Addition_SuggestsControls();
							}
							else
							{
								Hide_AdditionScreen_Addition();
							}

							e.Handled = true;
							break;

						case ScreenState.HistoriesScreen_Edition:		// 記録編集フォームの表示時

							// Same two-step rule as the addition form: close the suggestions if
							// the caption or the list has focus, otherwise close the edit form.
							if (HistoriesScreen_Edition_CaptionBox.IsKeyboardFocused || HistoriesScreen_SuggestsList.IsKeyboardFocusWithin)
							{
								Hide_HistoriesScreen_SuggestsControls();
							}
							else
							{
								Hide_HistoriesScreen_Edition();
							}

							e.Handled = true;
							break;
					}
				break;

				case Key.Return:							// 記録の編集
					// HistoriesScreen_MainMenu.IsEnabled follows the list selection, so Return
					// opens the edit form only when a record is selected. From the detail panel,
					// that panel is closed first so the list height and state are reset before the
					// edit form applies its own.
					if (HistoriesScreen_MainMenu.IsEnabled)
					{
						
						switch (CurrentState)
						{
							case ScreenState.HistoriesScreen_MainMenu:

								if (HistoriesScreen_MainMenu.IsEnabled)
								{
									Show_HistoriesScreen_Edition();
									e.Handled = true;
								}
								break;

							case ScreenState.HistoriesScreen_Detail:

								Hide_HistoriesScreen_Detail();
								Show_HistoriesScreen_Edition();
								e.Handled = true;
								break;
						}
					}
				break;

				case Key.F1:								// 記録追加ボタン
					// This link is enabled only while the histories screen is open, so F1 switches
					// screens only from there; the key is marked handled either way.
					if (HistoriesScreen_GoToAdditionScreenLink_Link.IsEnabled)
					{
						ExchangeFor_AdditionScreen();
					}

					e.Handled = true;
				break;

				case Key.F2:								// 記録一覧ボタン
					// This link is enabled only while the addition screen is open, including while
					// the addition form is showing; Initialize_AdditionScreen then closes that
					// form on the way out.
					if (AdditionScreen_GoToHistoriesScreenLink_Link.IsEnabled)
					{
						ExchangeFor_HistoriesScreen();
					}
					
					e.Handled = true;
				break;

				case Key.Space:								// 記録詳細を表示

					switch (CurrentState)
					{
						case ScreenState.HistoriesScreen_MainMenu:

							// Space toggles between the list state and the detail panel.
							Show_HistoriesScreen_Detail();
							e.Handled = true;
							break;

						case ScreenState.HistoriesScreen_Detail:

							Hide_HistoriesScreen_Detail();
							e.Handled = true;
							break;
					}
				break;

				case Key.Delete:							// 記録の削除
					// Like Return, this needs a selected record; from the detail panel the panel
					// is closed first so the deletion box starts from the standard list height.
					if (HistoriesScreen_MainMenu.IsEnabled)
					{
						switch (CurrentState)
						{
							case ScreenState.HistoriesScreen_MainMenu:

								Show_HistoriesScreen_Deletion();
								e.Handled = true;

								break;

							case ScreenState.HistoriesScreen_Detail:

								Hide_HistoriesScreen_Detail();
								Show_HistoriesScreen_Deletion();
								e.Handled = true;

								break;
						}
					}
				break;

				// Key.Prior and Key.Next are Page Up and Page Down. They page only in the list or
				// detail state, and the button's IsEnabled, kept by
				// SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton, decides whether
				// there is an earlier period to load.
				case Key.Prior:

					switch (CurrentState)
					{
						case ScreenState.HistoriesScreen_MainMenu:
						case ScreenState.HistoriesScreen_Detail:

							if (HistoriesScreen_BackwardButton.IsEnabled)
							{
								GoBackwardPage_HistoriesScreen();
							}

							e.Handled = true;
							break;
					}
				break;

				// Mirror of Page Up, moving to the following period when the forward button is
				// enabled.
				case Key.Next:

					switch (CurrentState)
					{
						case ScreenState.HistoriesScreen_MainMenu:
						case ScreenState.HistoriesScreen_Detail:

							if (HistoriesScreen_ForwardButton.IsEnabled)
							{
								GoForwardPage_HistoriesScreen();
							}

							e.Handled = true;
							break;
					}
				break;
			}
		}



		#region 初期表示

		/// <summary>
		/// 追加画面を初期表示状態に変更する
		/// </summary>
		private void Initialize_AdditionScreen()
		{
			// Leaving the addition screen while the addition form is open, for example with F2,
			// comes through here, so the form is closed and its inputs are reset.
			if (CurrentState == ScreenState.AdditionScreen_Addition)
			{
				Hide_AdditionScreen_Addition();
			}

			if (AdditionScreen_Main_RecentActionsView.HasItems)
			{
				// Clears the selection and scrolls to the first entry so the list opens at the top
				// next time.
				AdditionScreen_Main_RecentActionsView.SelectedItem = null;
				AdditionScreen_Main_RecentActionsView.ScrollIntoView(AdditionScreen_Main_RecentActionsView.Items[0]);
			}

			// The width becomes the sum of the column widths plus 30; for example, columns of 150,
			// 100 and 200 give 480. Callers that want the fixed 520 set it again afterwards.
			AdditionScreen_Main_RecentActionsView.Width =
				WIDTHPADDING_AdditionScreen_Main_RecentActionsView + AdditionScreen_Main_RecentActionsView_View.Columns.Sum(column => column.Width);
		}

		/// <summary>
		/// 履歴画面を初期表示状態に変更する
		/// </summary>
		private void Initialize_HistoriesScreen()
		{
			// Closes whichever histories panel is open so its inputs, the list height and the
			// state are reset; in the list state nothing needs closing.
			switch (CurrentState)
			{
				case ScreenState.HistoriesScreen_Deletion:

					Hide_HistoriesScreen_Deletion();

					break;

				case ScreenState.HistoriesScreen_Detail:

					Hide_HistoriesScreen_Detail();

					break;

				case ScreenState.HistoriesScreen_Edition:
					
					Hide_HistoriesScreen_Edition();

					break;
			}

			// Dropping the page makes InitializePage_HistoriesScreen load the latest period afresh
			// the next time the screen opens.
			ViewingHistories = null;
			ViewingHistories_FirstYears  = null;
			ViewingHistories_FirstMonths = null;
			ViewingHistories_NextYears   = null;
			ViewingHistories_NextMonths  = null;

			HistoriesScreen_DateTermLabel.Content = string.Empty;

			HistoriesScreen_BackwardButton.IsEnabled = false;
			HistoriesScreen_ForwardButton.IsEnabled = false;

			// Clearing the items also drops the selection, and the SelectionChanged handler then
			// disables the main menu.
			HistoriesScreen_HistoriesView.Items.Clear();
		}

		#endregion



		#region 追加画面から履歴画面への切換

		/// <summary>
		/// 追加画面から履歴画面への切り換え
		/// </summary>
		private void ExchangeFor_HistoriesScreen()
		{
			// 追加画面を閉じる

			AdditionScreen.Visibility = Visibility.Collapsed;
			// Disabling this link is what turns F2 into a no-op while the histories screen is
			// open.
			AdditionScreen_GoToHistoriesScreenLink_Link.IsEnabled = false;

			Initialize_AdditionScreen();

			// 履歴画面を開く

			InitializePage_HistoriesScreen();

			// The histories screen always opens in the list state with no panel showing.
			CurrentState = ScreenState.HistoriesScreen_MainMenu;

			HistoriesScreen_GoToAdditionScreenLink_Link.IsEnabled = true;
			HistoriesScreen.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 追加画面から履歴画面への移動をさせる [マウス操作時]
		/// </summary>
		private void AdditionScreen_GoToHistoriesScreenLink_Link_Click(object sender, RoutedEventArgs e)
		{
			ExchangeFor_HistoriesScreen();
		}

		#endregion



		#region 履歴画面から追加画面への切換

		/// <summary>
		/// 履歴画面から追加画面への切り換え
		/// </summary>
		private void ExchangeFor_AdditionScreen()
		{
			// 履歴画面を閉じる

			HistoriesScreen.Visibility = Visibility.Collapsed;
			// Disabling this link is what turns F1 into a no-op on the addition screen.
			HistoriesScreen_GoToAdditionScreenLink_Link.IsEnabled = false;

			Initialize_HistoriesScreen();

			// 追加画面を開く

			AdditionScreen_Main_RecentActionsView.Width = WIDTH_AdditionScreen_Main_RecentActionsView;

			CurrentState = ScreenState.AdditionScreen_Main;

			AdditionScreen_GoToHistoriesScreenLink_Link.IsEnabled = true;
			AdditionScreen.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 履歴画面から追加画面への移動をさせる [マウス操作時]
		/// </summary>
		private void HistoriesScreen_GoToAdditionScreenLink_Link_Click(object sender, RoutedEventArgs e)
		{
			ExchangeFor_AdditionScreen();
		}

		#endregion



		#region 追加画面 操作時に呼び出される手続き

		/// <summary>
		/// 記録の追加フォームを開く
		/// </summary>
		private void Show_AdditionScreen_Addition(IncomeOrOutgo radioButtonsState)
		{
			// The main view is collapsed first. Initialize_AdditionScreen then only clears and
			// widens the recent-actions view, because the state is still the main one.
			AdditionScreen_Main.Visibility = Visibility.Collapsed;

			Initialize_AdditionScreen();

			// None leaves both radio buttons unchecked, as Hide_AdditionScreen_Addition left them;
			// AddNewHistory then reads an unchecked outgo button as income.
			switch (radioButtonsState)
			{
				case IncomeOrOutgo.Income:
					AdditionScreen_Addition_IncomeRadioButton.IsChecked = true;
					break;

				case IncomeOrOutgo.Outgo:
					AdditionScreen_Addition_OutgoRadioButton.IsChecked  = true;
					break;
			}
			// The boxes are filled with the current time even though they start disabled, so
			// unticking automatic time gives the current time as the starting point to edit.
			SetNowTime_AdditionScreen_Addition_DateBoxs();

			CurrentState = ScreenState.AdditionScreen_Addition;

			AdditionScreen_Addition.Visibility = Visibility.Visible;

			// Focus goes to the amount box rather than the caption box, so the suggestions list
			// stays hidden until the caption box is focused.
			AdditionScreen_Addition_ValueBox.Focus();
		}

		/// <summary>
		/// 収入の追加フォームを開く
		/// </summary>
		private void AdditionScreen_Main_AddIncomeButton_Click(object sender, RoutedEventArgs e)
		{
			Show_AdditionScreen_Addition(IncomeOrOutgo.Income);
		}

		/// <summary>
		/// 支出の追加フォームを開く
		/// </summary>
		private void AdditionScreen_Main_AddOutgoButton_Click(object sender, RoutedEventArgs e)
		{
			Show_AdditionScreen_Addition(IncomeOrOutgo.Outgo);
		}

		/// <summary>
		/// 記録の追加フォームを閉じる
		/// </summary>
		private void Hide_AdditionScreen_Addition()
		{
			// Resets the form for its next opening: automatic time on, hours and minutes off, and
			// all texts empty. SetIsEnabled runs after the checkboxes change, so every date box
			// ends up disabled.
			AdditionScreen_Addition.Visibility = Visibility.Collapsed;

			Hide_AdditionScreen_Addition_SuggestsControls();

			AdditionScreen_Addition_IncomeRadioButton.IsChecked = false;
			AdditionScreen_Addition_OutgoRadioButton.IsChecked  = false;
			
			AdditionScreen_Addition_ValueBox.Text = string.Empty;

			AdditionScreen_Addition_AutoSetNowTimeCheckBox.IsChecked = true;
			AdditionScreen_Addition_SetHoursAndMinutesCheckBox.IsChecked = false;

			SetIsEnabled_AdditionScreen_Addition_DateSettingControls();

			AdditionScreen_Addition_YearsBox.Text = string.Empty;
			AdditionScreen_Addition_MonthsBox.Text = string.Empty;
			AdditionScreen_Addition_DaysBox.Text = string.Empty;
			AdditionScreen_Addition_HoursBox.Text = string.Empty;
			AdditionScreen_Addition_MinutesBox.Text = string.Empty;

			AdditionScreen_Addition_CaptionBox.Text = string.Empty;

			// Undoes the wider width that Initialize_AdditionScreen set when the form was shown.
			AdditionScreen_Main_RecentActionsView.Width = WIDTH_AdditionScreen_Main_RecentActionsView;

			CurrentState = ScreenState.AdditionScreen_Main;

			AdditionScreen_Main.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 記録の追加フォームを閉じる [マウス操作時]
		/// </summary>
		private void AdditionScreen_Addition_CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Hide_AdditionScreen_Addition();
		}

		/// <summary>
		/// 追加項目の日付入力のボックスの有効・無効を切り換える
		/// </summary>
		private void SetIsEnabled_AdditionScreen_Addition_DateSettingControls()
		{
			// Two checkboxes give three outcomes. Automatic time disables all five boxes and their
			// labels; manual time enables year, month and day, and enables hours and minutes only
			// when the second box is ticked.
			if (AdditionScreen_Addition_AutoSetNowTimeCheckBox.IsChecked.Value)
			{
				AdditionScreen_Addition_YearsBox.IsEnabled = false;
				AdditionScreen_Addition_YearsBlock.IsEnabled = false;

				AdditionScreen_Addition_MonthsBox.IsEnabled = false;
				AdditionScreen_Addition_MonthsBlock.IsEnabled = false;

				AdditionScreen_Addition_DaysBox.IsEnabled = false;
				AdditionScreen_Addition_DaysBlock.IsEnabled = false;

				AdditionScreen_Addition_HoursBox.IsEnabled = false;
				AdditionScreen_Addition_HoursBlock.IsEnabled = false;

				AdditionScreen_Addition_MinutesBox.IsEnabled = false;
				AdditionScreen_Addition_MinutesBlock.IsEnabled = false;
			}
			else
			{
				AdditionScreen_Addition_YearsBox.IsEnabled = true;
				AdditionScreen_Addition_YearsBlock.IsEnabled = true;

				AdditionScreen_Addition_MonthsBox.IsEnabled = true;
				AdditionScreen_Addition_MonthsBlock.IsEnabled = true;

				AdditionScreen_Addition_DaysBox.IsEnabled = true;
				AdditionScreen_Addition_DaysBlock.IsEnabled = true;

				if (AdditionScreen_Addition_SetHoursAndMinutesCheckBox.IsChecked.Value)
				{
					AdditionScreen_Addition_HoursBox.IsEnabled = true;
					AdditionScreen_Addition_HoursBlock.IsEnabled = true;

					AdditionScreen_Addition_MinutesBox.IsEnabled = true;
					AdditionScreen_Addition_MinutesBlock.IsEnabled = true;
				}
				else
				{
					AdditionScreen_Addition_HoursBox.IsEnabled = false;
					AdditionScreen_Addition_HoursBlock.IsEnabled = false;

					AdditionScreen_Addition_MinutesBox.IsEnabled = false;
					AdditionScreen_Addition_MinutesBlock.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// 自動設定のチェックボックスの操作：日付ボックスの有効・無効を切り換える
		/// </summary>
		private void AdditionScreen_Addition_AutoSetNowTimeCheckBox_Click(object sender, RoutedEventArgs e)
		{
			SetIsEnabled_AdditionScreen_Addition_DateSettingControls();
		}

		/// <summary>
		/// 時間のチェックボックスの操作：日付ボックスの有効・無効を切り換える
		/// </summary>
		private void AdditionScreen_Addition_SetHoursAndMinutesCheckBox_Click(object sender, RoutedEventArgs e)
		{
			SetIsEnabled_AdditionScreen_Addition_DateSettingControls();
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム の
		/// 「補助情報」コントロールを表示する。
		/// </summary>
		private void Show_AdditionScreen_Addition_SuggestsControls()
		{
			// The suggestions list takes over the area used by the date controls and the cancel
			// and decision buttons, so everything there is collapsed before the list is shown.
			AdditionScreen_Addition_DateSettingPlaceBlock.Visibility = Visibility.Collapsed;

			AdditionScreen_Addition_AutoSetNowTimeCheckBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_SetHoursAndMinutesCheckBox.Visibility = Visibility.Collapsed;

			AdditionScreen_Addition_YearsBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_YearsBlock.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_MonthsBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_MonthsBlock.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_DaysBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_DaysBlock.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_HoursBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_HoursBlock.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_MinutesBox.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_MinutesBlock.Visibility = Visibility.Collapsed;

			AdditionScreen_Addition_CancelButton.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_DecisionButton.Visibility = Visibility.Collapsed;

			AdditionScreen_Addition_SuggestsPlaceBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_HideSuggestsLink.Visibility = Visibility.Visible;
			AdditionScreen_Addition_HideSuggestsLink_Link.IsEnabled = true;
			AdditionScreen_Addition_SuggestsList.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム の
		/// 「補助情報」コントロールを隠す。
		/// </summary>
		private void Hide_AdditionScreen_Addition_SuggestsControls()
		{
			AdditionScreen_Addition_SuggestsPlaceBlock.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_HideSuggestsLink.Visibility = Visibility.Collapsed;
			AdditionScreen_Addition_HideSuggestsLink_Link.IsEnabled = false;
			// The list is collapsed before its selection is cleared, so the SelectionChanged
			// raised by clearing sees it hidden and leaves the caption text as it was.
			AdditionScreen_Addition_SuggestsList.Visibility = Visibility.Collapsed;
			if (AdditionScreen_Addition_SuggestsList.HasItems)
			{
				AdditionScreen_Addition_SuggestsList.SelectedItem = null;
				// Guarded by HasItems because Items[0] throws on an empty list; scrolling to the
				// first entry makes the list open at the top next time.
				AdditionScreen_Addition_SuggestsList.ScrollIntoView(AdditionScreen_Addition_SuggestsList.Items[0]);
			}

			AdditionScreen_Addition_DateSettingPlaceBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_AutoSetNowTimeCheckBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_SetHoursAndMinutesCheckBox.Visibility = Visibility.Visible;

			AdditionScreen_Addition_YearsBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_YearsBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_MonthsBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_MonthsBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_DaysBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_DaysBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_HoursBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_HoursBlock.Visibility = Visibility.Visible;
			AdditionScreen_Addition_MinutesBox.Visibility = Visibility.Visible;
			AdditionScreen_Addition_MinutesBlock.Visibility = Visibility.Visible;
			
			AdditionScreen_Addition_CancelButton.Visibility = Visibility.Visible;
			AdditionScreen_Addition_DecisionButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 説明欄にフォーカスが当たった時 -> 記録追加フォーム の
		/// 「補助情報」コントロールを表示する。
		/// </summary>
		private void AdditionScreen_Addition_CaptionBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focusing the caption box, by click or by Tab, is the only way the suggestions list
			// appears.
			Show_AdditionScreen_Addition_SuggestsControls();
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム の
		/// 「補助情報」コントロールを隠す [マウス操作時]
		/// </summary>
		private void AdditionScreen_Addition_HideSuggestsLink_Link_Click(object sender, RoutedEventArgs e)
		{
			Hide_AdditionScreen_Addition_SuggestsControls();
		}

		/// <summary>
		/// 追加決定ボタンを押した場合 [マウス操作時]
		/// </summary>
		private void AdditionScreen_Addition_DecisionButton_Click(object sender, RoutedEventArgs e)
		{
			AddNewHistory();
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム -> 補助リスト の
		/// 選択の変更を説明欄に反映する
		/// </summary>
		private void AdditionScreen_Addition_SuggestsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only selection changes made while the list is visible copy text into the caption;
			// changes made while resetting the list are ignored.
			if (AdditionScreen_Addition_SuggestsList.Visibility == Visibility.Visible)
			{
				SetText_AdditionScreen_Addition_CaptionBox();
			}
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム -> 補助リスト の
		/// 説明欄に入力される文章の設定
		/// </summary>
		private void SetText_AdditionScreen_Addition_CaptionBox()
		{
			// A cleared selection empties the caption. Otherwise the item's Tag, which
			// SetItems_SuggestsLists sets to the suggestion text, replaces the caption rather than
			// being appended to it.
			if (AdditionScreen_Addition_SuggestsList.SelectedItem == null)
			{
				AdditionScreen_Addition_CaptionBox.Text = string.Empty;
			}
			else
			{
				AdditionScreen_Addition_CaptionBox.Text = (string)((ListBoxItem)AdditionScreen_Addition_SuggestsList.SelectedItem).Tag;
			}
		}

		#endregion



		#region 履歴画面 操作時に呼び出される手続き

		/// <summary>
		/// 履歴画面のメインメニュー上の操作を有効化する。
		/// </summary>
		private void Enable_HistoriesScreen_MainMenu()
		{
			HistoriesScreen_MainMenu.IsEnabled = true;
		}

		/// <summary>
		/// 履歴画面のメインメニュー上の操作を無効化する。
		/// </summary>
		private void Disable_HistoriesScreen_MainMenu()
		{
			HistoriesScreen_MainMenu.IsEnabled = false;
		}

		/// <summary>
		/// 履歴ビュー上の、記録の選択状態の変更
		/// </summary>
		private void HistoriesScreen_HistoriesView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The main menu's IsEnabled mirrors whether a row is selected, and the Return and
			// Delete shortcuts check it, so edit and delete never start without a selected row.
			if (HistoriesScreen_HistoriesView.SelectedItem == null)
			{
				Disable_HistoriesScreen_MainMenu();
			}
			else
			{
				Enable_HistoriesScreen_MainMenu();
			}

			// In the detail state the list stays enabled, so moving the selection or changing the
			// page keeps the detail fields in step with the selected record.
			if (CurrentState == ScreenState.HistoriesScreen_Detail)
			{
				SetValues_HistoriesScreen_Detail_Controls();
			}
		}

		/// <summary>
		/// 記録一覧画面の、記録削除の確認ボックスを表示する。
		/// </summary>
		private void Show_HistoriesScreen_Deletion()
		{
			HistoriesScreen_MainMenu.Visibility = Visibility.Collapsed;

			// While the confirmation shows, the list and the paging buttons are disabled, so the
			// selected row cannot change; its Tag is the index DeleteHistory removes.
			HistoriesScreen_HistoriesView.IsEnabled = false;
			HistoriesScreen_HistoriesView.ScrollIntoView(HistoriesScreen_HistoriesView.SelectedItem);
			HistoriesScreen_BackwardButton.IsEnabled = false;
			HistoriesScreen_ForwardButton.IsEnabled = false;

			CurrentState = ScreenState.HistoriesScreen_Deletion;

			HistoriesScreen_Deletion.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 記録一覧画面の、記録削除の確認ボックスを非表示にする。
		/// </summary>
		private void Hide_HistoriesScreen_Deletion()
		{
			HistoriesScreen_Deletion.Visibility = Visibility.Collapsed;

			HistoriesScreen_HistoriesView.IsEnabled = true;
			// The paging buttons are recomputed from the loaded period rather than simply
			// re-enabled, so they reflect whatever page is loaded now.
			SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton();

			CurrentState = ScreenState.HistoriesScreen_MainMenu;
			HistoriesScreen_MainMenu.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 記録一覧画面の、記録削除の確認ボックスを開く [マウス操作時]
		/// </summary>
		private void HistoriesScreen_MainMenu_DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			Show_HistoriesScreen_Deletion();
		}

		/// <summary>
		/// 記録削除の確認ボックスを閉じる [マウス操作時]
		/// </summary>
		private void HistoriesScreen_Deletion_CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Hide_HistoriesScreen_Deletion();
		}

		/// <summary>
		/// 記録一覧画面の、記録詳細を表示する。
		/// </summary>
		private void Show_HistoriesScreen_Detail()
		{
			HistoriesScreen_MainMenu.Visibility = Visibility.Collapsed;

			// The list shrinks to 230 so the detail panel fits, and it scrolls so the selected
			// record stays in view.
			HistoriesScreen_HistoriesView.Height = WHEN_Detail_HEIGHT_HistoriesScreen_HistoriesView;
			HistoriesScreen_HistoriesView.ScrollIntoView(HistoriesScreen_HistoriesView.SelectedItem);

			SetValues_HistoriesScreen_Detail_Controls();

			CurrentState = ScreenState.HistoriesScreen_Detail;

			HistoriesScreen_Detail_CloseLink_Link.IsEnabled = true;
			HistoriesScreen_Detail.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 記録一覧画面の、記録詳細を非表示にする。
		/// </summary>
		private void Hide_HistoriesScreen_Detail()
		{
			// 記録詳細

			HistoriesScreen_Detail.Visibility = Visibility.Collapsed;

			HistoriesScreen_Detail_CloseLink_Link.IsEnabled = false;

			HistoriesScreen_Detail_YearsBox.Text = string.Empty;
			HistoriesScreen_Detail_MonthsBox.Text = string.Empty;
			HistoriesScreen_Detail_DaysBox.Text = string.Empty;
			HistoriesScreen_Detail_HoursBox.Text = string.Empty;
			HistoriesScreen_Detail_MinutesBox.Text = string.Empty;
			HistoriesScreen_Detail_ValueBox.Text = string.Empty;
			HistoriesScreen_Detail_CaptionBox.Text = string.Empty;

			HistoriesScreen_Detail_IncomeOrOutgoBlock.Text = string.Empty;

			// メインメニュー

			HistoriesScreen_HistoriesView.Height = STANDARD_HEIGHT_HistoriesScreen_HistoriesView;

			CurrentState = ScreenState.HistoriesScreen_MainMenu;
			HistoriesScreen_MainMenu.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 記録一覧画面の、記録詳細を非表示にする [マウス操作時]
		/// </summary>
		private void HistoriesScreen_Detail_CloseLink_Link_Click(object sender, RoutedEventArgs e)
		{
			Hide_HistoriesScreen_Detail();
		}

		/// <summary>
		/// 記録一覧画面の、記録詳細を開く [マウス操作時]
		/// </summary>
		private void HistoriesScreen_MainMenu_ShowDetailButton_Click(object sender, RoutedEventArgs e)
		{
			Show_HistoriesScreen_Detail();
		}
		
		/// <summary>
		/// 時・分の入力欄の有効/無効を切り換える。
		/// </summary>
		private void SetIsEnabled_HistoriesScreen_Edition_HoursBoxAndMinutesBox()
		{
			// Year, month and day always stay editable in the edit form; only hours and minutes
			// follow this checkbox.
			if (HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked.Value)
			{
				HistoriesScreen_Edition_HoursBox.IsEnabled = true;
				HistoriesScreen_Edition_HoursBlock.IsEnabled = true;

				HistoriesScreen_Edition_MinutesBox.IsEnabled = true;
				HistoriesScreen_Edition_MinutesBlock.IsEnabled = true;
			}
			else
			{
				HistoriesScreen_Edition_HoursBox.IsEnabled = false;
				HistoriesScreen_Edition_HoursBlock.IsEnabled = false;

				HistoriesScreen_Edition_MinutesBox.IsEnabled = false;
				HistoriesScreen_Edition_MinutesBlock.IsEnabled = false;
			}
		}

		/// <summary>
		/// 履歴画面の編集を表示する。
		/// </summary>
		private void Show_HistoriesScreen_Edition()
		{
			// メインメニュー

			HistoriesScreen_MainMenu.Visibility = Visibility.Collapsed;

			// In the edit state the list is disabled and shrunk to 180, and paging is off, so the
			// Tag index that EditHistory sends still refers to the record loaded into the form.
			HistoriesScreen_HistoriesView.IsEnabled = false;
			HistoriesScreen_HistoriesView.Height = WHEN_Edition_HEIGHT_HistoriesScreen_HistoriesView;
			HistoriesScreen_HistoriesView.ScrollIntoView(HistoriesScreen_HistoriesView.SelectedItem);
			HistoriesScreen_BackwardButton.IsEnabled = false;
			HistoriesScreen_ForwardButton.IsEnabled = false;

			// 編集フォーム

			SetValues_HistoriesScreen_Edition_Controls();

			CurrentState = ScreenState.HistoriesScreen_Edition;

			HistoriesScreen_Edition.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 履歴画面の編集を非表示にする。
		/// </summary>
		private void Hide_HistoriesScreen_Edition()
		{
			// 編集フォーム

			HistoriesScreen_Edition.Visibility = Visibility.Collapsed;

			// The suggestions are folded back first so the list, the period label and the paging
			// buttons they covered become visible again.
			Hide_HistoriesScreen_SuggestsControls();		// 補助情報

			// Unticking and then calling the enable helper leaves the hours and minutes boxes
			// disabled for the next opening.
			HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked = false;
				SetIsEnabled_HistoriesScreen_Edition_HoursBoxAndMinutesBox();
			HistoriesScreen_Edition_YearsBox.Text = string.Empty;
			HistoriesScreen_Edition_MonthsBox.Text = string.Empty;
			HistoriesScreen_Edition_DaysBox.Text = string.Empty;
			HistoriesScreen_Edition_HoursBox.Text = string.Empty;
			HistoriesScreen_Edition_MinutesBox.Text = string.Empty;
			HistoriesScreen_Edition_IncomeRadioButton.IsChecked = false;
			HistoriesScreen_Edition_OutgoRadioButton.IsChecked = false;
			HistoriesScreen_Edition_ValueBox.Text = string.Empty;
			HistoriesScreen_Edition_CaptionBox.Text = string.Empty;

			// メインメニュー

			HistoriesScreen_HistoriesView.IsEnabled = true;
			HistoriesScreen_HistoriesView.Height = STANDARD_HEIGHT_HistoriesScreen_HistoriesView;

			// Recomputed here because Show_HistoriesScreen_Edition turned both paging buttons off
			// unconditionally.
			SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton();

			CurrentState = ScreenState.HistoriesScreen_MainMenu;
			HistoriesScreen_MainMenu.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 編集フォームを閉じる [マウス操作時]
		/// </summary>
		private void HistoriesScreen_Edition_CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Hide_HistoriesScreen_Edition();
		}

		/// <summary>
		/// 編集ボタンを押した場合 [マウス操作時]
		/// </summary>
		private void HistoriesScreen_MainMenu_EditButton_Click(object sender, RoutedEventArgs e)
		{
			Show_HistoriesScreen_Edition();
		}

		/// <summary>
		/// 時間のチェックボックスの操作：時・分の入力欄の有効/無効を切り換える
		/// </summary>
		private void HistoriesScreen_Edition_SetHoursAndMinutesCheckBox_Click(object sender, RoutedEventArgs e)
		{
			SetIsEnabled_HistoriesScreen_Edition_HoursBoxAndMinutesBox();
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム の
		/// 「補助情報」コントロールを表示する。
		/// </summary>
		private void Show_HistoriesScreen_SuggestsControls()
		{
			// On this screen the suggestions take the place of the record list, the period label
			// and the paging buttons, not the edit form's own fields.
			HistoriesScreen_BackwardButton.Visibility = Visibility.Collapsed;
			HistoriesScreen_ForwardButton.Visibility = Visibility.Collapsed;
			HistoriesScreen_DateTermLabel.Visibility = Visibility.Collapsed;
			HistoriesScreen_HistoriesView.Visibility = Visibility.Collapsed;

			HistoriesScreen_SuggestsBlock.Visibility = Visibility.Visible;
			HistoriesScreen_HideSuggestsLink.Visibility = Visibility.Visible;
				HistoriesScreen_HideSuggestsLink_Link.IsEnabled = true;
			
			HistoriesScreen_SuggestsList.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム の
		/// 「補助情報」コントロールを隠す。
		/// </summary>
		private void Hide_HistoriesScreen_SuggestsControls()
		{
			HistoriesScreen_SuggestsBlock.Visibility = Visibility.Collapsed;
			HistoriesScreen_HideSuggestsLink.Visibility = Visibility.Collapsed;
				HistoriesScreen_HideSuggestsLink_Link.IsEnabled = false;

			HistoriesScreen_SuggestsList.Visibility = Visibility.Collapsed;
			// HasItems guards the Items[0] read, and the collapse above it keeps the cleared
			// selection from touching the caption.
			if (HistoriesScreen_SuggestsList.HasItems)
			{
				HistoriesScreen_SuggestsList.SelectedItem = null;
				HistoriesScreen_SuggestsList.ScrollIntoView(HistoriesScreen_SuggestsList.Items[0]);
			}

			HistoriesScreen_BackwardButton.Visibility = Visibility.Visible;
			HistoriesScreen_ForwardButton.Visibility = Visibility.Visible;
			HistoriesScreen_DateTermLabel.Visibility = Visibility.Visible;
			HistoriesScreen_HistoriesView.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム の
		/// 「補助情報」コントロールを隠す [マウス操作時]
		/// </summary>
		private void HistoriesScreen_HideSuggestsLink_Link_Click(object sender, RoutedEventArgs e)
		{
			Hide_HistoriesScreen_SuggestsControls();
		}

		/// <summary>
		/// 説明欄にフォーカスが当たった時 -> 編集フォーム の
		/// 「補助情報」コントロールを表示する
		/// </summary>
		private void HistoriesScreen_Edition_CaptionBox_GotFocus(object sender, RoutedEventArgs e)
		{
			Show_HistoriesScreen_SuggestsControls();
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム -> 補助リスト の
		/// 記録の説明項目に表示する記録の変更
		/// </summary>
		private void HistoriesScreen_SuggestsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores selection changes made while the list is collapsed, as in the addition form.
			if (HistoriesScreen_SuggestsList.Visibility == Visibility.Visible)
			{
				SetText_HistoriesScreen_Edition_CaptionBox();
			}
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム -> 補助リスト の
		/// 記録の説明項目に表示される文章の変更
		/// </summary>
		private void SetText_HistoriesScreen_Edition_CaptionBox()
		{
			if (HistoriesScreen_SuggestsList.SelectedItem == null)
			{
				HistoriesScreen_Edition_CaptionBox.Text = string.Empty;
			}
			else
			{
				HistoriesScreen_Edition_CaptionBox.Text = (string)((ListBoxItem)HistoriesScreen_SuggestsList.SelectedItem).Tag;
			}
		}

		/// <summary>
		/// 記録参照の後退をする [マウス操作時]
		/// </summary>
		private void HistoriesScreen_BackwardButton_Click(object sender, RoutedEventArgs e)
		{
			GoBackwardPage_HistoriesScreen();
		}

		/// <summary>
		/// 記録参照の前進をする [マウス操作時]
		/// </summary>
		private void HistoriesScreen_ForwardButton_Click(object sender, RoutedEventArgs e)
		{
			GoForwardPage_HistoriesScreen();
		}

		/// <summary>
		/// 表示に使われている期間を表示する。
		/// </summary>
		private void SetText_HistoriesScreen_DateTermLabel()
		{
			// Needs a loaded page, because each .Value read throws InvalidOperationException on a
			// null field; it is called only from SetPage_HistoriesScreen after the fields are
			// assigned.
			HistoriesScreen_DateTermLabel.Content =
				DateTerm_ToString(ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value, ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value);
		}

		/// <summary>
		/// 削除の確認ボックスの決定ボタンを押した場合 [マウス操作時]
		/// </summary>
		private void HistoriesScreen_Deletion_DecisionButton_Click(object sender, RoutedEventArgs e)
		{
			DeleteHistory();
		}

		/// <summary>
		/// 編集フォームの決定ボタンを押した場合 [マウス操作時]
		/// </summary>
		private void HistoriesScreen_Edition_DecisionButton_Click(object sender, RoutedEventArgs e)
		{
			EditHistory();
		}

		#endregion



		#region 英語｢->｣日本語

		/// <summary>
		/// 操作が記された時間を日本語表記の文字列に変換する
		/// </summary>
		private static string ActionOfElement_ToDateString(ActionOfElement item)
		{
			// Only hours and minutes are zero-padded. For example, month 3, day 7 at 9:05 gives
			// "3月7日 09時05分" after the year.
			return item.Years + YEAR_CHARACTERS +
				item.Months + MONTH_CHARACTERS +
				item.Days + DAY_CHARACTERS + " " +
				item.Hours.ToString("00") + HOUR_CHARACTERS +
				item.Minutes.ToString("00") + MINUTE_CHARACTERS;
		}

		/// <summary>
		/// 操作の種類
		/// </summary>
		private static string ActionOfElement_ToActionTypeString(ActionOfElement item)
		{
			// Any type other than Add, Remove or Edit falls through to the default label rather
			// than throwing.
			switch (item.Type)
			{
				case ActionOfElement.ActionType.Add:
					return "記録の新規追加";
				case ActionOfElement.ActionType.Remove:
					return "記録の削除";
				case ActionOfElement.ActionType.Edit:
					return "記録の編集";
				default:
					return "不明なデータ";
			}
		}

		/// <summary>
		/// 操作の対象の記録を含む月を表示する
		/// </summary>
		private static string ActionOfElement_ToContainerString(ActionOfElement item)
		{
			return item.ContainedMonthOfElement.Years + YEAR_CHARACTERS + item.ContainedMonthOfElement.Months + MONTH_CHARACTERS;
		}

		/// <summary>
		/// 最近の操作の追加：一項目分のツールチップの作成
		/// </summary>
		private static string ActionOfElement_ToToolTipString(ActionOfElement item)
		{
			// The tooltip joins the date, the action type and the containing month with single
			// spaces.
			return ActionOfElement_ToDateString(item) + " " + ActionOfElement_ToActionTypeString(item) + " " + ActionOfElement_ToContainerString(item);
		}


		/// <summary>
		/// 時系列で正規化された日時を日本語表記の文字列に変換する
		/// </summary>
		private static string HistoryElement_ToDateString(HistoryElement item)
		{
			string   str = item.Date.Years + YEAR_CHARACTERS + item.Date.Months + MONTH_CHARACTERS + item.Date.Days + DAY_CHARACTERS;

			// Hours and minutes can each be missing, marked by HistoryDate.HOURS_NULL and
			// MINUTES_NULL. Both set gives " 09時05分", hours only " 09時", minutes only " 05分", and
			// neither gives the date alone; one space precedes the first time part.
			if (item.Date.Hours != HistoryDate.HOURS_NULL)
			{
				str += WHITESPACE + item.Date.Hours.ToString("00") + HOUR_CHARACTERS;

				if (item.Date.Minutes != HistoryDate.MINUTES_NULL)
				{
					str += item.Date.Minutes.ToString("00") + MINUTE_CHARACTERS;
				}
			}
			else if (item.Date.Minutes != HistoryDate.MINUTES_NULL)
			{
				str += WHITESPACE + item.Date.Minutes.ToString("00") + MINUTE_CHARACTERS;
			}
			
			return str;
		}

		/// <summary>
		/// 記録の値を日本語表記の文字列に変換する
		/// </summary>
		private static string HistoryElement_ToValueString(HistoryElement item)
		{
			// The sign picks the label: positive is income, negative is outgo shown as its
			// magnitude, and zero has no label. For example, -1500 gives "支出 1500円" and 0 gives
			// "0円". The checked block makes an overflowing negation throw OverflowException.
			if (item.Value > 0)
			{
				return INCOME_CHARACTERS + WHITESPACE + item.Value + MONETARY_UNIT_CHARACTERS;
			}
			else if (item.Value < 0)
			{
				checked
				{
					return OUTGO_CHARACTERS + WHITESPACE + (0 - item.Value) + MONETARY_UNIT_CHARACTERS;
				}
			}
			else
			{
				return item.Value + MONETARY_UNIT_CHARACTERS;
			}
		}

		/// <summary>
		/// 記録の説明を文字列に変換する
		/// </summary>
		private static string HistoryElement_ToCaptionString(HistoryElement item)
		{
			return item.Caption;
		}

		/// <summary>
		/// 記録一覧のツールチップの作成
		/// </summary>
		private static string HistoryElement_ToToolTipString(HistoryElement item)
		{
			string str = HistoryElement_ToDateString(item) + WHITESPACE + HistoryElement_ToValueString(item);

			string caption = HistoryElement_ToCaptionString(item);

			// When the caption is null or empty, both it and its separating space are left out.
			if (!string.IsNullOrEmpty(caption))
			{
				str += WHITESPACE + caption;
			}
			
			return str;
		}

		/// <summary>
		/// 記録一覧画面の、表示期間ラベルの内容の作成
		/// </summary>
		private static string DateTerm_ToString(ushort firstYears, byte firstMonths, ushort nextYears, byte nextMonths)
		{
			// The end pair is first replaced by what MainPresenter.GetOneMonthSubtractedDate
			// returns. When that equals the start pair, a single month is printed; otherwise the
			// label is a start-to-end range joined by "～".
			MainPresenter.GetOneMonthSubtractedDate(nextYears, nextMonths, out nextYears, out nextMonths);

			if ((firstMonths == nextMonths) && (firstYears == nextYears))
			{
				return firstYears + YEAR_CHARACTERS + firstMonths + MONTH_CHARACTERS;
			}
			else
			{
				return firstYears + YEAR_CHARACTERS + firstMonths + MONTH_CHARACTERS + " ～ " + nextYears + YEAR_CHARACTERS + nextMonths + MONTH_CHARACTERS;
			}
		}

		/// <summary>
		/// 記録の収支記録から、記録の文字の色を決定する
		///
		/// 0未満は赤、0は灰、0より大きいのは黒
		/// </summary>
		private static Brush GetForegroundBrushFromHistoryElement(HistoryElement item)
		{
			// Uses the same three-way sign split as HistoryElement_ToValueString, so the colour
			// and the income or outgo label agree on every row.
			if (item.Value > 0)
			{
				return Brushes.Black;
			}	
			else if (item.Value < 0)
			{
				return Brushes.Red;
			}
			else
			{
				return Brushes.Gray;
			}
		}

		/// <summary>
		/// 収入または支出を表す変数の値を文字列に変換する
		/// </summary>
		private static string IncomeOrOutgo_ToString(IncomeOrOutgo value)
		{
			switch (value)
			{
				case IncomeOrOutgo.None:
					return string.Empty;
				case IncomeOrOutgo.Income:
					return INCOME_CHARACTERS;
				case IncomeOrOutgo.Outgo:
					return OUTGO_CHARACTERS;
				default:
					// Reached only by a value cast from a number outside the three declared
					// members.
					throw new ArgumentException();
			}
		}
		
		/// <summary>
		/// 記録の各要素を作成する。
		/// </summary>
		/// <returns>変換の成功失敗</returns>
		private bool CreateHistoryValuesFromInputs(
			bool autoSetNowTime, bool setHoursAndMinutes, IncomeOrOutgo valueType, string inValue, out int vValue,
			string inYears, out ushort vYears, string inMonths, out byte vMonths,
			string inDays, out byte vDays, string inHours, out byte vHours, string inMinutes, out byte vMinutes,
			string inCaption, out string vCaption)
		{
			// Every out parameter is assigned first, because C# requires it and the date and time
			// parses below are skipped for automatic time or unticked hours; skipped fields stay
			// zero.
			vValue = 0;

			vYears = 0;
			vMonths = 0;
			vDays = 0;
			vHours = 0;
			vMinutes = 0;

			vCaption = inCaption;


			// 入力エラー

			bool error = false;

			// Each failed field adds a new line and its own message to this text, so one message
			// box lists every problem at once instead of stopping at the first.
			StringBuilder errorStrBuilder = new StringBuilder(MainGUI.Resources.MessageBoxsTexts.InputErrorText);

			// ・収入・支出の値

			if
			(!(
				int.TryParse(inValue, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vValue) &&
				(1 <= vValue) && (vValue <= 1000000000))
			)
			{
				// NumberStyles.None accepts digits only, with no sign, spaces or group separators.
				// So "1,000", "-5" and " 5" fail here, as does any amount outside 1 to 1000000000.
				error = true;
				errorStrBuilder.AppendLine();
				errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfValue);
			}
			else
			{
				if (valueType == IncomeOrOutgo.Outgo)
				{
					// The amount is always typed as a positive number, and outgo is stored
					// negated; for example, "1500" with outgo selected becomes -1500.
					checked { vValue = 0 - vValue; }
				}
			}

			// With automatic time, none of the date or time boxes is parsed.
			if (!autoSetNowTime)
			{
				// ・日付

				{
					// ・年

					if
					(!(
						ushort.TryParse(inYears, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vYears) &&
						(1 <= vYears) && (vYears <= 10000))
					)
					{
						// Years must be 1 to 10000 and months 1 to 12.
						error = true;
						errorStrBuilder.AppendLine();
						errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfYears);
					}

					// ・月

					if
					(!(
						byte.TryParse(inMonths, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vMonths) &&
						(1 <= vMonths) && (vMonths <= 12))
					)
					{
						error = true;
						errorStrBuilder.AppendLine();
						errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfMonths);
					}

					// ・日

					if
					(!(
						byte.TryParse(inDays, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vDays) &&
						(1 <= vDays) && (vDays <= byte.MaxValue))
					)
					{
						// Days pass anywhere from 1 to 255 here; this method does not check them
						// against the length of the month.
						error = true;
						errorStrBuilder.AppendLine();
						errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfDays);
					}
				}

				// ・時間

				if (setHoursAndMinutes)
				{
					// ・時

					if
					(!(
						byte.TryParse(inHours, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vHours) &&
						(0 <= vHours) && (vHours <= 23))
					)
					{
						// Hours and minutes are checked only when their checkbox is ticked: hours
						// 0 to 23 and minutes 0 to 59, so "24" or "60" adds an error line.
						error = true;
						errorStrBuilder.AppendLine();
						errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfHours);
					}

					// ・分

					if
					(!(
						byte.TryParse(inMinutes, NumberStyles.None, NumberFormatInfo.CurrentInfo, out vMinutes) &&
						(0 <= vMinutes) && (vMinutes <= 59))
					)
					{
						error = true;
						errorStrBuilder.AppendLine();
						errorStrBuilder.Append(MainGUI.Resources.MessageBoxsTexts.InputErrorOfMinutes);
					}
				}
			}

			// ・エラーの通知

			if (error)
			{
				// Returns false with the form left open for correction; callers must ignore the
				// out values in that case.
				MessageBox.Show(errorStrBuilder.ToString(), MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			else
			{
				return true;
			}
		}

		#endregion



		#region メイン

		/// <summary>
		/// 追加画面メイン画面の最近の操作一覧ビューの表示項目の設定
		/// </summary>
		private void SetItems_AdditionScreen_Main_RecentActionsView()
		{
			AdditionScreen_Main_RecentActionsView.Items.Clear();

			// Rows appear in the order the presenter returns. Each holds an anonymous object with
			// Date, ActionType and Container strings, plus the joined tooltip.
			foreach (ActionOfElement item in App.Presenter.GetRecentActions())
			{
				AdditionScreen_Main_RecentActionsView.Items.Add(new ListViewItem()
				{
					Content = new
					{
						Date       = ActionOfElement_ToDateString(item),
						ActionType = ActionOfElement_ToActionTypeString(item),
						Container  = ActionOfElement_ToContainerString(item)
					},
					ToolTip = ActionOfElement_ToToolTipString(item)
				});
			}
		}

		/// <summary>
		/// 補助情報用のリストの表示項目の設定
		/// </summary>
		private void SetItems_SuggestsLists()
		{
			// Both lists are built from the same suggestions, but each needs its own ListBoxItem
			// objects because a WPF element can have only one parent.
			AdditionScreen_Addition_SuggestsList.Items.Clear();
			HistoriesScreen_SuggestsList.Items.Clear();

			foreach (string str in App.Presenter.GetSuggests())
			{
				AdditionScreen_Addition_SuggestsList.Items.Add(new ListBoxItem() {
					Content = str,
					ToolTip = str,
					Tag     = str
				});

				HistoriesScreen_SuggestsList.Items.Add(new ListBoxItem() {
					Content = str,
					ToolTip = str,
					Tag     = str
				});
			}
		}

		/// <summary>
		/// 追加画面 -> 記録追加フォーム の
		/// 各日付入力ボックスに、現在の時間を設定する
		/// </summary>
		private void SetNowTime_AdditionScreen_Addition_DateBoxs()
		{
			ushort y;
			byte mon, d, h, min;
			MainPresenter.GetNowTime(out y, out mon, out d, out h, out min);

			AdditionScreen_Addition_YearsBox.Text   = y.ToString();
			AdditionScreen_Addition_MonthsBox.Text  = mon.ToString();
			AdditionScreen_Addition_DaysBox.Text    = d.ToString();
			AdditionScreen_Addition_HoursBox.Text   = h.ToString();
			AdditionScreen_Addition_MinutesBox.Text = min.ToString();
		}

		/// <summary>
		/// 記録の追加
		/// </summary>
		private void AddNewHistory()
		{
			ushort years;
			byte months, days, hours, minutes;

			int value;
			string caption;

			// Validation comes first. On failure, CreateHistoryValuesFromInputs has already shown
			// the errors and nothing below runs.
			if
			(CreateHistoryValuesFromInputs
			(
				AdditionScreen_Addition_AutoSetNowTimeCheckBox.IsChecked.Value,
				AdditionScreen_Addition_SetHoursAndMinutesCheckBox.IsChecked.Value,
				AdditionScreen_Addition_OutgoRadioButton.IsChecked.Value ? IncomeOrOutgo.Outgo : IncomeOrOutgo.Income,
				AdditionScreen_Addition_ValueBox.Text, out value,
				AdditionScreen_Addition_YearsBox.Text, out years,
				AdditionScreen_Addition_MonthsBox.Text, out months,
				AdditionScreen_Addition_DaysBox.Text, out days,
				AdditionScreen_Addition_HoursBox.Text, out hours,
				AdditionScreen_Addition_MinutesBox.Text, out minutes,
				AdditionScreen_Addition_CaptionBox.Text, out caption
			))
			{
				bool error;

				// Four presenter calls cover the two checkboxes. Automatic time passes only the
				// flag that says whether hours and minutes are kept; manual time passes the parsed
				// date with or without them.
				if (AdditionScreen_Addition_SetHoursAndMinutesCheckBox.IsChecked.Value)
				{
					if (AdditionScreen_Addition_AutoSetNowTimeCheckBox.IsChecked.Value)
					{
						App.Presenter.AddToHistoriesWithAutoSetNowTime(value, caption, true, out error);
					}
					else
					{
						App.Presenter.AddToHistories(value, caption, years, months, days, hours, minutes, out error);
					}
				}
				else
				{
					if (AdditionScreen_Addition_AutoSetNowTimeCheckBox.IsChecked.Value)
					{
						App.Presenter.AddToHistoriesWithAutoSetNowTime(value, caption, false, out error);
					}
					else
					{
						App.Presenter.AddToHistories(value, caption, years, months, days, out error);
					}
				}

				// The savings label and recent actions are refreshed whether or not the presenter
				// set error; only the message box differs.
				SetValue_SavingLabel();

				// 画面の更新

				SetItems_AdditionScreen_Main_RecentActionsView();

				if (error)
				{
					MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.AdditionSavingInvalid, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else
				{
					MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.AdditionSuccess, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Information);
				}

				// The form closes once the message box is dismissed, in either outcome.
				Hide_AdditionScreen_Addition();
			}
		}

		/// <summary>
		/// 所持金ラベルを更新する
		/// </summary>
		private void SetValue_SavingLabel()
		{
			// "#,0" groups thousands using the current culture; for example, 1234567 becomes
			// "1,234,567" where the group separator is a comma.
			string str = PREFIX_TITLE_SavingLabel + App.Presenter.CurrentSaving.ToString("#,0") + MONETARY_UNIT_CHARACTERS;
			
			SavingLabel_ValueBlock.Text = str;
			SavingLabel.ToolTip = str;
		}

		#endregion

		/// <summary>
		/// 履歴参照の後退・前進の操作が可能かどうかに状態を合わせる
		/// </summary>
		private void SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton()
		{
			// With no page loaded, both buttons are disabled directly, because the nullable .Value
			// reads below would throw.
			if (ViewingHistories == null)
			{
				HistoriesScreen_BackwardButton.IsEnabled = false;
				HistoriesScreen_ForwardButton.IsEnabled = false;
			}
			else
			{
				HistoriesScreen_BackwardButton.IsEnabled = App.Presenter.GetPreviousHistoriesExistence(
					ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value, ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value);
	
				HistoriesScreen_ForwardButton.IsEnabled = App.Presenter.GetNextHistoriesExistence(
					ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value, ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value);
			}
		}

		/// <summary>
		/// 履歴参照から、記録の一覧ビューに一項目分を追加する。
		/// 末尾から先頭へ持ってくる順に使うと、時系列が昇順になる。
		/// </summary>
		private void AddItemFromViewingHistories_HistoriesScreen_HistoriesView(int index)
		{
			// The row's Tag keeps this array index, and the detail form, the edit form,
			// DeleteHistory and EditHistory use it to find the record again.
			HistoryElement item = ViewingHistories[index];

			HistoriesScreen_HistoriesView.Items.Add(new ListViewItem()
			{
				Content = new
				{
					Date    = HistoryElement_ToDateString(item),
					Value   = HistoryElement_ToValueString(item),
					Caption = HistoryElement_ToCaptionString(item)
				},
				ToolTip = HistoryElement_ToToolTipString(item),
				Foreground = GetForegroundBrushFromHistoryElement(item),
				Tag = index
			});
		}

		/// <summary>
		/// 履歴参照から、記録の一覧ビュー・その他UIの表示項目を設定する。
		/// </summary>
		private void SetPage_HistoriesScreen()
		{
			// Relies on the period fields having been assigned just before this call.
			SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton();
			SetText_HistoriesScreen_DateTermLabel();
			
			// Clearing removes any selection, which disables the main menu through the
			// SelectionChanged handler until a row is picked again.
			HistoriesScreen_HistoriesView.Items.Clear();
			// Rows are added from the last array element to the first. With three records, the
			// list shows indexes 2, 1 and 0 from top to bottom, and each row's Tag still points at
			// its own element.
			for (int i = ViewingHistories.Length - 1; i >= 0; i--)
			{
				AddItemFromViewingHistories_HistoriesScreen_HistoriesView(i);
			}
		}

		/// <summary>
		/// 履歴画面の表示項目を設定する [初期化用]
		/// </summary>
		private void InitializePage_HistoriesScreen()
		{
			HistoryElement[] histories;
			ushort firstYears;
			byte firstMonths;
			ushort nextYears;
			byte nextMonths;

			// Loads the latest period. When the presenter has none, the page is cleared and the
			// label reports that no records exist.
			if (App.Presenter.TryGetLastHistories(out histories,
				out firstYears, out firstMonths, out nextYears, out nextMonths))
			{
				ViewingHistories = histories;
				ViewingHistories_FirstYears  = firstYears;
				ViewingHistories_FirstMonths = firstMonths;
				ViewingHistories_NextYears   = nextYears;
				ViewingHistories_NextMonths  = nextMonths;

				SetPage_HistoriesScreen();
			}
			else
			{
				ViewingHistories = null;
				ViewingHistories_FirstYears  = null;
				ViewingHistories_FirstMonths = null;
				ViewingHistories_NextYears   = null;
				ViewingHistories_NextMonths  = null;

				HistoriesScreen_DateTermLabel.Content = HISTORIESNOEXIST_TEXT_HistoriesScreen_DateTermLabel;

				SetIsEnabled_HistoriesScreen_BackwardButtonAndForwardButton();
				
				HistoriesScreen_HistoriesView.Items.Clear();
			}
		}

		/// <summary>
		/// 記録参照の後退をする
		/// </summary>
		private void GoBackwardPage_HistoriesScreen()
		{
			HistoryElement[] histories;
			ushort firstYears;
			byte firstMonths;
			ushort nextYears;
			byte nextMonths;

			// On success all five fields are replaced together and the list is rebuilt. On failure
			// the current page stays as it is and an error box is shown.
			if (App.Presenter.TryGetPreviousHistories(
				ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value,
				ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
				out histories, out firstYears, out firstMonths, out nextYears, out nextMonths))
			{
				ViewingHistories = histories;
				ViewingHistories_FirstYears  = firstYears;
				ViewingHistories_FirstMonths = firstMonths;
				ViewingHistories_NextYears   = nextYears;
				ViewingHistories_NextMonths  = nextMonths;

				SetPage_HistoriesScreen();
			}
			else
			{
				ShowMessageBox_NoExistedHistoriesLoading();
			}
		}

		/// <summary>
		/// 記録参照の前進をする
		/// </summary>
		private void GoForwardPage_HistoriesScreen()
		{
			HistoryElement[] histories;
			ushort firstYears;
			byte firstMonths;
			ushort nextYears;
			byte nextMonths;

			// Same pattern as GoBackwardPage_HistoriesScreen, asking for the period after the
			// current one.
			if (App.Presenter.TryGetNextHistories(
				ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value,
				ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
				out histories, out firstYears, out firstMonths, out nextYears, out nextMonths))
			{
				ViewingHistories = histories;
				ViewingHistories_FirstYears  = firstYears;
				ViewingHistories_FirstMonths = firstMonths;
				ViewingHistories_NextYears   = nextYears;
				ViewingHistories_NextMonths  = nextMonths;

				SetPage_HistoriesScreen();
			}
			else
			{
				ShowMessageBox_NoExistedHistoriesLoading();
			}
		}

		/// <summary>
		/// 前後の操作が受け付けられない事を明示するメッセージ
		/// </summary>
		private void ShowMessageBox_NoExistedHistoriesLoading()
		{
			MessageBox.Show
			(
				MainGUI.Resources.MessageBoxsTexts.HistoriesScreensErrorOfNoExistedHistoriesLoading,
				MainGUI.Resources.MessageBoxsTexts.Title,
				MessageBoxButton.OK, MessageBoxImage.Error			
			);
		}

		/// <summary>
		/// 記録管理から記録を削除する
		/// </summary>
		private void DeleteHistory()
		{
			bool error;
			// The index is the selected row's Tag, that is, the element's position in
			// ViewingHistories, and it is sent with the period that array was loaded for.
			App.Presenter.RemoveInHistories(ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value, ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
				(int)((ListViewItem)HistoriesScreen_HistoriesView.SelectedItem).Tag, out error);

			SetValue_SavingLabel();

			SetItems_AdditionScreen_Main_RecentActionsView();

			if (error)
			{
				MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.DeletionSavingInvalid, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			else
			{
				MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.DeletionSuccess, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}

			// 再描画

			RefreshPage_HistoriesScreen();

			// The box is closed after the refresh, so the paging buttons it recomputes reflect the
			// reloaded period.
			Hide_HistoriesScreen_Deletion();
		}

		/// <summary>
		/// 記録一覧の表示項目の設定と、属性・一部UIの再設定 [更新用]
		/// </summary>
		private void RefreshPage_HistoriesScreen()
		{
			HistoryElement[] histories;
			ushort firstYears;
			byte firstMonths;
			ushort nextYears;
			byte nextMonths;

			// Reloads the same period after a change. If the presenter reports failure,
			// InitializePage_HistoriesScreen falls back to the latest period or to the empty
			// state.
			if (App.Presenter.TryGetThereHistories(
				ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value,
				ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
				
				out histories, out firstYears, out firstMonths, out nextYears, out nextMonths))
			{
				ViewingHistories = histories;
				ViewingHistories_FirstYears  = firstYears;
				ViewingHistories_FirstMonths = firstMonths;
				ViewingHistories_NextYears   = nextYears;
				ViewingHistories_NextMonths  = nextMonths;

				SetPage_HistoriesScreen();
			}
			else
			{
				InitializePage_HistoriesScreen();
			}

		}

		/// <summary>
		/// 履歴画面 -> メインメニュー の要素選択の状態によって、
		/// 記録詳細 のコントロールの値を設定する
		/// </summary>
		private void SetValues_HistoriesScreen_Detail_Controls()
		{
			if (HistoriesScreen_HistoriesView.SelectedItem == null)
			{
				HistoriesScreen_Detail_YearsBox.Text = string.Empty;
				HistoriesScreen_Detail_MonthsBox.Text = string.Empty;
				HistoriesScreen_Detail_DaysBox.Text = string.Empty;
				HistoriesScreen_Detail_HoursBox.Text = string.Empty;
				HistoriesScreen_Detail_MinutesBox.Text = string.Empty;
				
				HistoriesScreen_Detail_IncomeOrOutgoBlock.Text = string.Empty;
				HistoriesScreen_Detail_ValueBox.Text = string.Empty;
				
				HistoriesScreen_Detail_CaptionBox.Text = string.Empty;
			}
			else
			{
				// The Tag indexes ViewingHistories directly, because the row order is the reverse
				// of the array order.
				HistoryElement item = ViewingHistories[(int)((ListViewItem)HistoriesScreen_HistoriesView.SelectedItem).Tag];

				HistoriesScreen_Detail_YearsBox.Text = item.Date.Years.ToString();
				HistoriesScreen_Detail_MonthsBox.Text = item.Date.Months.ToString();
				HistoriesScreen_Detail_DaysBox.Text = item.Date.Days.ToString();

				if (item.Date.Hours == HistoryDate.HOURS_NULL)
				{
					HistoriesScreen_Detail_HoursBox.Text = string.Empty;
				}
				else
				{
					HistoriesScreen_Detail_HoursBox.Text = item.Date.Hours.ToString();
				}

				if (item.Date.Minutes == HistoryDate.MINUTES_NULL)
				{
					HistoriesScreen_Detail_MinutesBox.Text = string.Empty;
				}
				else
				{
					HistoriesScreen_Detail_MinutesBox.Text = item.Date.Minutes.ToString();
				}

				// Detail shows the magnitude with a separate income or outgo label, and zero gets
				// an empty label; for example, -300 shows outgo and "300".
				if (item.Value > 0)
				{
					HistoriesScreen_Detail_IncomeOrOutgoBlock.Text = IncomeOrOutgo_ToString(IncomeOrOutgo.Income);
					HistoriesScreen_Detail_ValueBox.Text = item.Value.ToString();
				}
				else if (item.Value < 0)
				{
					checked
					{
						HistoriesScreen_Detail_IncomeOrOutgoBlock.Text = IncomeOrOutgo_ToString(IncomeOrOutgo.Outgo);
						HistoriesScreen_Detail_ValueBox.Text = (0 - item.Value).ToString();
					}
				}
				else
				{
					HistoriesScreen_Detail_IncomeOrOutgoBlock.Text = IncomeOrOutgo_ToString(IncomeOrOutgo.None);
					HistoriesScreen_Detail_ValueBox.Text = item.Value.ToString();
				}

				HistoriesScreen_Detail_CaptionBox.Text = item.Caption;
			}
		}

		/// <summary>
		/// 履歴画面 -> 編集フォーム の
		/// 要素選択の状態によって、編集フォーム のコントロールの値を設定する
		/// </summary>
		private void SetValues_HistoriesScreen_Edition_Controls()
		{
			// Callers reach this through the main menu or the Return shortcut, and both are gated
			// on HistoriesScreen_MainMenu.IsEnabled, which follows the selection.
			HistoryElement item = ViewingHistories[(int)((ListViewItem)HistoriesScreen_HistoriesView.SelectedItem).Tag];

			// The box is ticked only when both hours and minutes are set. A record with just one
			// of them opens unticked with that box filled but disabled, and saving it unticked
			// uses the EditHistory overload without a time.
			if (item.Date.Hours == HistoryDate.HOURS_NULL || item.Date.Minutes == HistoryDate.MINUTES_NULL)
			{
				HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked = false;
			}
			else
			{
				HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked = true;
			}
				SetIsEnabled_HistoriesScreen_Edition_HoursBoxAndMinutesBox();

			HistoriesScreen_Edition_YearsBox.Text = item.Date.Years.ToString();
			HistoriesScreen_Edition_MonthsBox.Text = item.Date.Months.ToString();
			HistoriesScreen_Edition_DaysBox.Text = item.Date.Days.ToString();

			if (item.Date.Hours == HistoryDate.HOURS_NULL)
			{
				HistoriesScreen_Edition_HoursBox.Text = string.Empty;
			}
			else
			{
				HistoriesScreen_Edition_HoursBox.Text = item.Date.Hours.ToString();
			}

			if (item.Date.Minutes == HistoryDate.MINUTES_NULL)
			{
				HistoriesScreen_Edition_MinutesBox.Text = string.Empty;
			}
			else
			{
				HistoriesScreen_Edition_MinutesBox.Text = item.Date.Minutes.ToString();
			}

			// Zero selects the income button. A negative value selects outgo and shows the
			// magnitude, matching how CreateHistoryValuesFromInputs negates outgo when saving.
			if (item.Value >= 0)
			{
				HistoriesScreen_Edition_IncomeRadioButton.IsChecked = true;
				HistoriesScreen_Edition_ValueBox.Text = item.Value.ToString();
			}
			else
			{
				checked
				{
					HistoriesScreen_Edition_OutgoRadioButton.IsChecked = true;
					HistoriesScreen_Edition_ValueBox.Text = (0 - item.Value).ToString();
				}
			}

			HistoriesScreen_Edition_CaptionBox.Text = item.Caption;
		}

		/// <summary>
		/// 記録管理を使って、記録を編集する。
		/// </summary>
		private void EditHistory()
		{
			ushort years;
			byte months, days, hours, minutes;

			int value;
			string caption;

			// False is passed for automatic time, so the date boxes are always validated here;
			// hours and minutes are validated only when ticked.
			if
			(CreateHistoryValuesFromInputs
			(
				false,
				HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked.Value,
				HistoriesScreen_Edition_OutgoRadioButton.IsChecked.Value ? IncomeOrOutgo.Outgo : IncomeOrOutgo.Income,
				HistoriesScreen_Edition_ValueBox.Text, out value,
				HistoriesScreen_Edition_YearsBox.Text, out years,
				HistoriesScreen_Edition_MonthsBox.Text, out months,
				HistoriesScreen_Edition_DaysBox.Text, out days,
				HistoriesScreen_Edition_HoursBox.Text, out hours,
				HistoriesScreen_Edition_MinutesBox.Text, out minutes,
				HistoriesScreen_Edition_CaptionBox.Text, out caption
			))
			{
				// Read before the refresh below rebuilds the list, which drops the selection.
				int index = (int)((ListViewItem)HistoriesScreen_HistoriesView.SelectedItem).Tag;

				bool error;
				
				if (HistoriesScreen_Edition_SetHoursAndMinutesCheckBox.IsChecked.Value)
				{
					// The period fields tell the presenter which loaded page the index belongs to.
					App.Presenter.EditHistory(value, caption, years, months, days, hours, minutes,
						ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value,
						ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
						index, out error);
				}
				else
				{
					App.Presenter.EditHistory(value, caption, years, months, days,
						ViewingHistories_FirstYears.Value, ViewingHistories_FirstMonths.Value,
						ViewingHistories_NextYears.Value, ViewingHistories_NextMonths.Value,
						index, out error);
				}

				SetValue_SavingLabel();

				SetItems_AdditionScreen_Main_RecentActionsView();

				if (error)
				{
					MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.EditionSavingInvalid, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else
				{
					MessageBox.Show(MainGUI.Resources.MessageBoxsTexts.EditionSuccess, MainGUI.Resources.MessageBoxsTexts.Title, MessageBoxButton.OK, MessageBoxImage.Information);
				}

				// 再描画

				RefreshPage_HistoriesScreen();

				// Closing after the refresh re-enables the list and recomputes the paging buttons
				// from the reloaded period.
				Hide_HistoriesScreen_Edition();
			}
		}
	}
}
