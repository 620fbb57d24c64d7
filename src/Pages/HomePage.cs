/*
 * Builds and refreshes the schedule home page. The constructor lays out an empty weekday header, a
 * two-row calendar and a grouped list. OnAppearing then calls LoadSchedule, which asks the service
 * for the business week start and rebuilds fourteen calendar cells. It fetches schedules and
 * available shifts for that range, makes one list group per day and paints each day's working
 * hours onto its calendar cell. LoadSchedule also runs a one-time review prompt, shows new
 * announcements in a popup and rebuilds the chat and help toolbar items. Calendar taps and the
 * group headers use child and group indexes that LoadSchedule lays out in a fixed order.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.ApplicationModel;
using Mopups.Interfaces;
using Mopups.Services;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace SymeRia.Pages;

public class HomePage : ContentPage
{
	/// <summary>
	/// Last schedule list returned by the service; replaced on every load and never left null once
	/// the available-shift call succeeds.
	/// </summary>
	List<ScheduleModel> scheduleModelList;
	/// <summary>
	/// Items source of the list view: after a successful load it holds exactly one group per day,
	/// oldest first, so a group index equals days since the week start.
	/// </summary>
	ObservableCollection<ScheduleListViewModel> groupedSchedules;
	IPopupNavigation navPopup = MopupService.Instance;
	CustomActivityIndicator ai;
	ScheduleListView scheduleListView;
	/// <summary>
	/// Recreated by LoadSchedule each time the toolbar is rebuilt; stays null until a load finds a
	/// schedule that allows chat.
	/// </summary>
	ToolbarItem tbiChat;
	ToolbarItem tbiHelp;
	/// <summary>
	/// Single row of seven equal columns holding the weekday abbreviations, filled by LoadSchedule
	/// once the week start is known.
	/// </summary>
	Grid gridDate;
	/// <summary>
	/// Two rows (two weeks) by seven columns; each row is a tenth of the device height, and
	/// LoadSchedule fills every cell with an hour strip plus a day-number button.
	/// </summary>
	Grid gridCalendar;
	/// <summary>
	/// Legend grid: one row per entry, with a color box in the narrow column and its name in the
	/// column three times wider.
	/// </summary>
	Grid gridInstruction;

	/// <summary>
	/// Builds only the static layout; weekday labels, calendar cells and list groups depend on the
	/// week start returned by the service, so they are filled later by LoadSchedule.
	/// </summary>
	public HomePage()
	{
		ai = new CustomActivityIndicator
		{
			IsVisible = false,
			IsRunning = true,
			Color = CustomColor.blue_400.ToFormsColor()
		};
		gridDate = new Grid
		{
			VerticalOptions = LayoutOptions.Start,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			RowDefinitions =
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
			},
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //SUN
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //MON
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //TUE
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //WED
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //THU
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //FRI
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //SAT
			},
			ColumnSpacing = 1
		};
		gridCalendar = new Grid
		{
			VerticalOptions = LayoutOptions.Start,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			RowDefinitions =
			{
				new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute)},
				new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute)}
			},
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //SUN
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //MON
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //TUE
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //WED
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //THU
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //FRI
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //SAT
			},
			ColumnSpacing = 1,
			RowSpacing = 1
		};
		gridInstruction = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
			},
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //color box
				new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }, //text description
			},
			Padding = 5,
			BackgroundColor = CustomColor.blue_200.ToFormsColor()
		};
		#region XAML
		Title = "Schedule";
		IconImageSource = "schedule.png";

		// Legend entries in row order; the colors match the ones the calendar uses for working
		// hours and for posted days off.
		var instructions = new List<InstructionModel> {
			new InstructionModel {Name = "Working", Color = CustomColor.green_500.ToFormsColor()},
			new InstructionModel {Name = "Request Off", Color = CustomColor.orange_500.ToFormsColor()},
			new InstructionModel {Name = "Off", Color = CustomColor.red_300.ToFormsColor()},
			new InstructionModel {Name = "Not yet posted", Color = Color.FromRgb(255, 255, 255)}
		};
		// Row index and list index are the same, so entry N sits in row N of the legend grid.
		for (int row = 0; row < instructions.Count; row++)
		{
			var box = new BoxView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = instructions[row].Color
			};

			var label = new Label
			{
				Text = instructions[row].Name,
				TextColor = Colors.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				LineBreakMode = LineBreakMode.WordWrap
			};

			gridInstruction.Add(box, 0, row);
			gridInstruction.Add(label, 1, row);
		}

		//scheduleListView
		groupedSchedules = new ObservableCollection<ScheduleListViewModel>();
		scheduleListView = new ScheduleListView()
		{
			ItemsSource = groupedSchedules,
			SelectedItem = null,
			HasUnevenRows = true,
			SeparatorVisibility = SeparatorVisibility.None,
			IsGroupingEnabled = true
		};
		// Tapping a row's detail label opens the break detail page for that schedule.
		scheduleListView.lblDetailTapped += ScheduleListView_lblDetailTapped;
		// Header template for each day group; it binds to the group's ScheduleDate and
		// AvailableShiftCount.
		scheduleListView.GroupHeaderTemplate = new DataTemplate(() =>
		{
			var lblGroup = new Label
			{
				TextColor = CustomColor.blue_800.ToFormsColor(),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			}.Bind(Label.TextProperty, "ScheduleDate", stringFormat: "{0:ddd, MMM dd, yyyy}");

			var imgShift = new Image
			{
				Margin = new Thickness(0, 0, 12, 3),
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End,
				Source = "shift_blue.png"
			};
			// Tapping the shift icon opens the requesting page at this header's date.
			var tapShift = new TapGestureRecognizer();
			tapShift.Tapped += (s, e) =>
			{
				DateTime date;
				// Parses the bound header text back into a date with the same pattern; if the text
				// is empty or does not parse, today's date is used.
				if (!DateTime.TryParseExact(lblGroup.Text, new string[] { "ddd, MMM dd, yyyy" }, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
				{
					date = DateTime.Today;
				}
				// Assumes this page sits inside a RootPage whose second child is a
				// RequestingListPage; that page gets the date before it becomes the current tab.
				var mainPage = Parent as RootPage;
				var destinationPage = mainPage.Children[1] as RequestingListPage;
				destinationPage.SetDate(date);
				mainPage.CurrentPage = destinationPage;
			};
			imgShift.GestureRecognizers.Add(tapShift);

			var headerView = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = CustomColor.gray_200.ToFormsColor(),
				Spacing = 0,
				Children =
				{
					new BoxView { Color = CustomColor.bluegray_100.ToFormsColor(), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1.0 },
					new StackLayout
					{
						Padding = new Thickness(12, 0, 16, 5),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							new ContentView
							{
								HorizontalOptions = LayoutOptions.StartAndExpand,
								Padding = new Thickness(0,10,0,0),
								Content = lblGroup
							},
							new Grid
							{
								HorizontalOptions = LayoutOptions.EndAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								Children =
								{
									new Grid
									{
										Children =
										{
											new Label
											{
												Margin = new Thickness(0,0,0,0),
												WidthRequest = 30,
												FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
												FontAttributes = FontAttributes.Bold,
												TextColor = Color.FromRgb(255,0,0),
												HorizontalOptions = LayoutOptions.End,
												VerticalOptions = LayoutOptions.Start,
												HorizontalTextAlignment = TextAlignment.End
											}.Bind(Label.TextProperty, "AvailableShiftCount", stringFormat: "{0:#}"),
											imgShift
										}
									}
								}
							}
						}
					}
				}
			};

			return new ViewCell { View = headerView };
		});

		// Stacks, top to bottom: weekday header, calendar, a one-unit separator, the loading
		// indicator and the schedule list.
		Content = new StackLayout
		{
			Spacing = 0,
			Children =
			{
				gridDate,
				gridCalendar,
				new BoxView { Color = CustomColor.gray_500.ToFormsColor(), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1 },
				ai,
				scheduleListView
			}
		};
		#endregion
	}

	/// <summary>
	/// Pushes a BreakDetailPage for the tapped schedule onto the navigation stack; its OK button
	/// pops that page again.
	/// </summary>
	private async void ScheduleListView_lblDetailTapped(ScheduleModel model)
	{
		BreakDetailPage bdp = new BreakDetailPage(model);
		// Background taps do not dismiss the page, so the OK button is its only close path here.
		bdp.CloseWhenBackgroundIsClicked = false;
		bdp.BtnOKClicked += async () =>
		{
			await Navigation.PopAsync(true);
		};
		await Navigation.PushAsync(bdp, true);
	}

	/// <summary>
	/// Runs on every appearance, so the calendar, list and toolbar are rebuilt each time the user
	/// returns to this page.
	/// </summary>
	protected override async void OnAppearing()
	{
		// The indicator stays visible until LoadSchedule and any chat redirect have finished.
		ai.IsVisible = true;
		gridInstruction.IsVisible = false;

		await LoadSchedule();

		// A redirect flag set elsewhere in the app is used once: it is cleared first, then the
		// chat handler runs as if the toolbar item had been tapped.
		if (App.IsRedirected)
		{
			App.IsRedirected = false;
			TbiChat_Clicked(null, null);
		}

		ai.IsVisible = false;
	}

	/// <summary>
	/// Loads the business week, builds the calendar and the day groups, then runs the review
	/// prompt, announcements and toolbar. If the first week request fails, the else branch repeats
	/// the request once and runs the same steps. Any exception is logged with schedule and device
	/// details and reported by an alert.
	/// </summary>
	async Task LoadSchedule()
	{
		try
		{
			// Today is sent as MM-dd-yyyy with the invariant culture, so the request text does not
			// depend on the device's regional settings.
			ServiceResult<DateTime> resDate = await ServiceController.GetFirstDateOfBusinessWeek<DateTime>(this, DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
			if (resDate.IsOK)
			{
				DateTime firstDateOfCurrentWeek = resDate.Result;
				// Stored app-wide so other pages can use the same week start.
				App.firstDateOfWeek = firstDateOfCurrentWeek;
				var dayOfWeek = (int)DateTime.Now.DayOfWeek;
				// Offset of today from the week's first day, counted in weekdays only; for example
				// a week starting Monday (1) and today Sunday (0) gives -1, which wraps to 6.
				int dayOfWeekDifferent = dayOfWeek - (int)firstDateOfCurrentWeek.DayOfWeek;
				if (dayOfWeekDifferent < 0)
				{
					dayOfWeekDifferent += 7;
				}
				// Adding 13 days gives an inclusive 14-day range, one day for each of the 14
				// calendar cells.
				DateTime lastDateOfNextWeek = firstDateOfCurrentWeek.AddDays(13);

				//SHOW CALENDAR
				List<string> day = new List<string>();
				for (int i = 0; i < 7; i++)
				{
					var currentDay = firstDateOfCurrentWeek.AddDays(i);
					// DayOfWeek enum names are English, so this yields labels such as WED for
					// Wednesday, starting from the week's first weekday.
					day.Add(currentDay.DayOfWeek.ToString().ToUpper().Substring(0, 3));
				}

				// Cleared first because this method runs on every appearance and would otherwise
				// stack new labels on old ones.
				gridDate.Children.Clear();
				for (int i = 0; i < day.Count; i++)
				{
					// Each label goes in row 0 of its own column, so column order follows the week
					// start, not Sunday.
					gridDate.Add(new Label
					{
						HeightRequest = App.DeviceHeight / 15,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						BackgroundColor = CustomColor.gray_500.ToFormsColor(),
						Text = day[i],
						TextColor = Colors.White,
						FontSize = Device.GetNamedSize((Device.Idiom == TargetIdiom.Tablet) ? NamedSize.Medium : NamedSize.Small, typeof(Label)),
						VerticalOptions = LayoutOptions.EndAndExpand
					}, i, 0);
				}

				// The calendar is rebuilt from scratch; the index math in btnNumber_Clicked and
				// setGridCalendarBackgroundColor relies on the exact order of the children added
				// below.
				gridCalendar.Children.Clear();
				// Rows are the outer loop and columns the inner one, so day k (k = row * 7 + col)
				// adds its strip grid at child index 2k and its button at 2k + 1.
				for (int row = 0; row < 2; row++)
				{
					for (int col = 0; col < 7; col++)
					{
						// Vertical strip of 20 equal rows, one per hour slot;
						// setGridCalendarBackgroundColor maps shift hours 4 through 23 onto rows 0
						// through 19.
						Grid grid = new Grid
						{
							Padding = 0,
							RowSpacing = 0,
							VerticalOptions = LayoutOptions.Start,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions =
							{
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },//12
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }//20
							},
							ColumnDefinitions =
							{
								new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
							}
						};
						// The boxes are added in row order, so child index i of the strip is the
						// box in row i; the painting code recolors boxes by that index.
						var bv0 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv0, 0, 0);
						var bv1 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv1, 0, 1);
						var bv2 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv2, 0, 2);
						var bv3 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv3, 0, 3);
						var bv4 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv4, 0, 4);
						var bv5 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv5, 0, 5);
						var bv6 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv6, 0, 6);
						var bv7 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv7, 0, 7);
						var bv8 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv8, 0, 8);
						var bv9 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv9, 0, 9);
						var bv10 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv10, 0, 10);
						var bv11 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv11, 0, 11);
						var bv12 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv12, 0, 12);
						var bv13 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv13, 0, 13);
						var bv14 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv14, 0, 14);
						var bv15 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv15, 0, 15);
						var bv16 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv16, 0, 16);
						var bv17 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv17, 0, 17);
						var bv18 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv18, 0, 18);
						var bv19 = new BoxView { BackgroundColor = Colors.Transparent };
						grid.Add(bv19, 0, 19);

						Button btnNumber = new Button
						{
							Text = (firstDateOfCurrentWeek.AddDays(row * 7 + col).Day).ToString(),
							HorizontalOptions = LayoutOptions.Fill,
							VerticalOptions = LayoutOptions.Fill,
							BackgroundColor = Colors.Transparent,
							TextColor = Color.FromRgb(0, 0, 0),
							CornerRadius = 0
						};
						// All 14 buttons share one handler, which finds the day from the button's
						// position among the calendar children.
						btnNumber.Clicked += btnNumber_Clicked;

						// The strip is added before the button so the transparent button sits on
						// top and takes taps, and so strips land on even indexes and buttons on
						// odd ones.
						gridCalendar.Add(grid, col, row);
						gridCalendar.Add(btnNumber, col, row);

						// Only the first week is marked: days before today are greyed out and
						// today gets a green border; the second week is left unmarked.
						if (row == 0)
						{
							if (col < dayOfWeekDifferent)
							{
								btnNumber.BackgroundColor = CustomColor.gray_400.ToFormsColor();
							}
							else if (col == dayOfWeekDifferent)
							{
								btnNumber.BorderColor = CustomColor.green_400.ToFormsColor();
								btnNumber.CornerRadius = 1;
								btnNumber.BorderWidth = 2;
							}
						}
					}
				}

				//SHOW CONTENT
				ServiceResult<List<ScheduleModel>> resSchedule = await ServiceController.GetEmployeeSchedule<List<ScheduleModel>>(this, firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
				// Schedules and available shifts are both requested for the same 14-day range as
				// the calendar.
				if (resSchedule.IsOK)
				{
					scheduleModelList = resSchedule.Result;
					// Shared app-wide; the chat handlers, review model and error logging below all
					// read the first entry of this list.
					App.scheduleListGlobal = scheduleModelList;
					// Old groups are removed before the new ones are added, so the list never
					// mixes two loads.
					groupedSchedules.Clear();
					ServiceResult<List<AvailableShiftModel>> resAvailableShift = await ServiceController.GetAvailableShift<List<AvailableShiftModel>>(this, firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
					if (resAvailableShift.IsOK)
					{
						List<AvailableShiftModel> lstAvailableShift = resAvailableShift.Result;
						// Available shifts are also shared app-wide; the retry branch below does
						// not store them.
						App.availableShiftListGlobal= lstAvailableShift;
						// A null result is treated as no schedules, so the day loop still builds
						// one placeholder group per day.
						if (scheduleModelList == null)
						{
							scheduleModelList = new List<ScheduleModel>();
						}
						// Visits each of the 14 days in order and adds exactly one group per day,
						// which keeps group index equal to the day offset.
						for (DateTime currentDate = firstDateOfCurrentWeek; currentDate <= lastDateOfNextWeek; currentDate = currentDate.AddDays(1))
						{
							List<ScheduleModel> groupedSchedule = scheduleModelList.FindAll(s => s.BusinessDate.Date == currentDate.Date);
							// Counts available shifts whose business date is this day; the header
							// shows this number beside the shift icon.
							int availableShiftCount = lstAvailableShift.Count(s => s.BusinessDate.Date == currentDate.Date);
							if (groupedSchedule.Count == 0)
							{
								//tambah elemen kosong di wek datetime
								ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
								// A day with no schedule gets one default, empty item, so every
								// group has at least one row for ScrollTo to target.
								model.Add(new ScheduleModel());
								groupedSchedules.Add(model);
							}
							else
							{
								// If any entry that day is working, only the working entries are
								// listed and the non-working ones are dropped from the list.
								if (groupedSchedule.Any(s => s.IsWorking))
								{
									ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
									foreach (var itemSchedule in groupedSchedule.FindAll(s => s.IsWorking))
									{
										model.Add(itemSchedule);
									}
									groupedSchedules.Add(model);
								}
								else
								{
								// A day with entries but none working gets one non-working item
								// dated at midnight of that day.
								ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
								model.Add(new ScheduleModel {
									BusinessDate = currentDate.Date,
									StartTime = currentDate.Date,
									EndTime = currentDate.Date,
									IsWorking = false
								}
								);
								groupedSchedules.Add(model);
							}

								// Every entry of the day, working or not, is painted onto the
								// calendar, even the ones left out of the list.
								foreach (var itemSchedule in groupedSchedule)
								{
									if (groupedSchedules != null && groupedSchedules.Count > 0)
									{
										// The group just added is the last one, so Count - 1 is
										// this day's offset; for example the third day (index 2)
										// paints child 4 of the calendar.
										setGridCalendarBackgroundColor(itemSchedule, groupedSchedules.Count - 1);
									}
								}
								
							}
						}
						// Scrolls to today's group using the weekday offset; every group has at
						// least one item, so index 0 exists.
						scheduleListView.ScrollTo(groupedSchedules[dayOfWeekDifferent][0], groupedSchedules[dayOfWeekDifferent], ScrollToPosition.Start, true);
						// The review prompt needs exactly five recorded review dates, no earlier
						// prompt, the app-wide review switch on, and at least one schedule.
						if (App.listDateReview.Count == 5 && !Settings.IsPopupReviewShowed  && App.ShowAppReview && scheduleModelList.Count > 0)
						{
							// The flag is set before any awaited dialog, so another load during
							// the prompt skips it.
							Settings.IsPopupReviewShowed =true;
							// Today's date is added once, and the whole list is saved as JSON in
							// secure storage under the key listDateReview.
							if (!App.listDateReview.Contains(DateTime.Today))
							{
								App.listDateReview.Add(DateTime.Today);
								var strListDateReview = JsonConvert.SerializeObject(App.listDateReview);
								CrossSecureStorage.Current.SetValue("listDateReview", strListDateReview);
							}
							var isLove = await DisplayAlert("Review", "Do you love having your schedule with you all the time?", "Not really", "Yes I do");
							// Company, unit and employee are taken from the first schedule entry;
							// the count check above makes sure that entry exists.
							UserReactionModel model = new UserReactionModel
							{
								ClientID = Constant.ClientId,
								CompanyID = App.scheduleListGlobal[0].CompanyID,
								UnitID = App.scheduleListGlobal[0].UnitID,
								EmployeeID = App.scheduleListGlobal[0].EmployeeID,
								DetailName = "SchedulingAppDislikeOn",
							};
							if (isLove)
							{
								model.DetailName = "SchedulingAppDislikeOn";
							}
							else
							{
								model.DetailName = "SchedulingAppOfferedToReviewOn";

							}
							// An error alert appears only when the call succeeds but returns
							// false; a failed call shows nothing here.
							ServiceResult<bool> resPostUserReaction = await ServiceController.PostUserReaction<bool>(this, model);
							if (resPostUserReaction.IsOK)
							{
								if (resPostUserReaction.Result == false)
								{
									await DisplayAlert("Oops there is something wrong", "Please try again later", "OK");
								}
							}
							// When isLove is true a review popup opens; otherwise the platform's
							// store page opens in the browser.
							if(isLove)
							{
								ReviewPopupPage page = new ReviewPopupPage();
								page.CloseWhenBackgroundIsClicked = true;
								await MopupService.Instance.PushAsync(page, true); 
							}
							else
							{
								string url = string.Empty;

								// The store link is chosen by runtime platform; only Android and
								// iOS set a link.
								switch (Device.RuntimePlatform)
								{
									case "Android":
										url = "https://play.google.com/store/apps/details?id=com.example.mobilescheduling";
										break;
									case "iOS":
										url = "https://itunes.apple.com/us/app/mobile-scheduling/id0000000000?ls=1&mt=8";
										break;
								}
								// The browser call is not awaited, so loading goes on to
								// announcements while the browser opens.
								_ = Browser.Default.OpenAsync(new Uri(url));
							}
						}

						//PUSH NOTIFICATION
						ServiceResult<List<MessageDayModel>> resMessage = await ServiceController.GetMessage<List<MessageDayModel>>(this);
						// Announcements come from a separate message request; if it fails, this
						// step is skipped without an alert.
						if (resMessage.IsOK)
						{
							List<MessageDayModel> lstMessage = resMessage.Result;
							var lstAnnouncement = new List<MessageModel>();
							if (lstMessage != null && lstMessage.Count > 0)
							{
								foreach (var itemMessage in lstMessage)
								{
									foreach (var itemAnnouncement in itemMessage.messages)
									{
										// Removes only the <br>, <b> and </b> tags from the body;
										// other markup is left in the plain-text copy.
										itemAnnouncement.MsgBodyNoHtml = itemAnnouncement.MsgBody.Replace("<br>", "").Replace("<b>", "").Replace("</b>", "");
										// Only messages whose New flag is Y and whose FromSSN
										// equals -2 are collected as announcements.
										if (itemAnnouncement.New == "Y" && itemAnnouncement.FromSSN == -2)
										{
											lstAnnouncement.Add(itemAnnouncement);
										}
									}
								}
								if (lstAnnouncement.Count > 0)
								{
									// Keeps the ten newest announcements by sent date, then sent
									// time.
									var lstShownAnnouncement = lstAnnouncement.OrderByDescending(i => i.SentDate).ThenByDescending(i => i.SentTime).Take(10).ToList();
									if (lstShownAnnouncement.Count > 0)
									{
										// The chosen announcements are sorted back into
										// oldest-first order for the popup; its confirm button
										// calls PageConfirm_BtnConfirmClicked.
										PushNotificationConfirmPage popup = new PushNotificationConfirmPage(lstShownAnnouncement.OrderBy(i => i.SentDate).ThenBy(i => i.SentTime).ToList());
										popup.CloseWhenBackgroundIsClicked = false;
										popup.BtnConfirmClicked += PageConfirm_BtnConfirmClicked;
										await MopupService.Instance.PushAsync(popup, true);
									}
								}
							}
						}

						// The toolbar is rebuilt only when at least one schedule exists; with
						// none, the toolbar from the previous load stays as it is.
						if (scheduleModelList != null && scheduleModelList.Count > 0)
						{
							// After clearing, the Contains checks below find nothing, so each load
							// creates new toolbar items and subscribes the new chat item.
							ToolbarItems.Clear();

							bool canChat = false;
							// Chat is offered if any schedule in the range allows it, no matter
							// which unit it belongs to.
							if (scheduleModelList.FirstOrDefault(i => i.AllowChat) != null)
							{
								canChat = true;
							}

							if(canChat)
							{
								if (!ToolbarItems.Contains(tbiChat))
								{
									tbiChat = new ToolbarItem()
									{
										IconImageSource = "chat.png",
										Text = "Chat",
										Order = ToolbarItemOrder.Primary
									};
									tbiChat.Clicked += TbiChat_Clicked;
									ToolbarItems.Add(tbiChat);
								}

								if (!ToolbarItems.Contains(tbiHelp))
								{
									tbiHelp = new ToolbarItem("Info", "help.png", () =>
									{
										Navigation.PushAsync(new TutorialPage("HomePage"));
									}, ToolbarItemOrder.Primary);
									ToolbarItems.Add(tbiHelp);
								}

								// The chat icon shows unread messages for the phone and name of
								// the first schedule entry.
								if (await App.GetUnreadChatMessage(scheduleModelList[0].CellPhone, scheduleModelList[0].EmployeeName) > 0)
								{
									tbiChat.IconImageSource = "chathasmessage.png";
								}
								else
								{
									tbiChat.IconImageSource = "chat.png";
								}
							}
							else
							{
								if (!ToolbarItems.Contains(tbiHelp))
								{
									tbiHelp = new ToolbarItem("Info", "help.png", () =>
									{
										Navigation.PushAsync(new TutorialPage("HomePage"));
									}, ToolbarItemOrder.Primary);
									ToolbarItems.Add(tbiHelp);
								}
							}
						}
					}
					else
					{
						// Reached when the available-shift request fails; the schedule groups were
						// already cleared above, so the list is empty.
						await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
					}
				}
				else
				{
					// Reached when the schedule request fails; calendar cells are already rebuilt
					// but no groups or colors are added.
					await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
				}
			}
			else
			{
				// When the first week request fails, it is sent once more with the same date, and
				// on success the same build runs.
				var resDateTemp = await ServiceController.GetFirstDateOfBusinessWeek<DateTime>(this, DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
				if (resDateTemp.IsOK)
				{
					DateTime firstDateOfCurrentWeek = resDateTemp.Result;
					App.firstDateOfWeek = firstDateOfCurrentWeek;
					var dayOfWeek = (int)DateTime.Now.DayOfWeek;
					int dayOfWeekDifferent = dayOfWeek - (int)firstDateOfCurrentWeek.DayOfWeek;
					if (dayOfWeekDifferent < 0)
					{
						dayOfWeekDifferent += 7;
					}
					DateTime lastDateOfNextWeek = firstDateOfCurrentWeek.AddDays(13);

					//SHOW CALENDAR
					List<string> day = new List<string>();
					for (int i = 0; i < 7; i++)
					{
						var currentDay = firstDateOfCurrentWeek.AddDays(i);
						day.Add(currentDay.DayOfWeek.ToString().ToUpper().Substring(0, 3));
					}

					gridDate.Children.Clear();
					for (int i = 0; i < day.Count; i++)
					{
						gridDate.Add(new Label
						{
							HeightRequest = App.DeviceHeight / 15,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalTextAlignment = TextAlignment.Center,
							BackgroundColor = CustomColor.gray_500.ToFormsColor(),
							Text = day[i],
							TextColor = Colors.White,
							FontSize = Device.GetNamedSize((Device.Idiom == TargetIdiom.Tablet) ? NamedSize.Medium : NamedSize.Small, typeof(Label)),
							VerticalOptions = LayoutOptions.EndAndExpand
						}, i, 0);
					}

					gridCalendar.Children.Clear();
					for (int row = 0; row < 2; row++)
					{
						for (int col = 0; col < 7; col++)
						{
							Grid grid = new Grid
							{
								Padding = 0,
								RowSpacing = 0,
								VerticalOptions = LayoutOptions.Start,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								RowDefinitions =
							{
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },//12
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }//20
							},
								ColumnDefinitions =
							{
								new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
							}
							};
							var bv0 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv0, 0, 0);
							var bv1 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv1, 0, 1);
							var bv2 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv2, 0, 2);
							var bv3 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv3, 0, 3);
							var bv4 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv4, 0, 4);
							var bv5 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv5, 0, 5);
							var bv6 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv6, 0, 6);
							var bv7 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv7, 0, 7);
							var bv8 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv8, 0, 8);
							var bv9 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv9, 0, 9);
							var bv10 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv10, 0, 10);
							var bv11 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv11, 0, 11);
							var bv12 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv12, 0, 12);
							var bv13 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv13, 0, 13);
							var bv14 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv14, 0, 14);
							var bv15 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv15, 0, 15);
							var bv16 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv16, 0, 16);
							var bv17 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv17, 0, 17);
							var bv18 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv18, 0, 18);
							var bv19 = new BoxView { BackgroundColor = Colors.Transparent };
							grid.Add(bv19, 0, 19);

							Button btnNumber = new Button
							{
								Text = (firstDateOfCurrentWeek.AddDays(row * 7 + col).Day).ToString(),
								HorizontalOptions = LayoutOptions.Fill,
								VerticalOptions = LayoutOptions.Fill,
								BackgroundColor = Colors.Transparent,
								TextColor = Colors.Black,
								CornerRadius = 0
							};
							btnNumber.Clicked += btnNumber_Clicked;

							gridCalendar.Add(grid, col, row);
							gridCalendar.Add(btnNumber, col, row);

							if (row == 0)
							{
								if (col < dayOfWeekDifferent)
								{
									// The retry path uses the built-in gray and green colors
									// instead of the custom palette for past days and today.
									btnNumber.BackgroundColor = Colors.Gray;
								}
								else if (col == dayOfWeekDifferent)
								{
									btnNumber.BorderColor = Colors.Green;
									btnNumber.CornerRadius = 1;
									btnNumber.BorderWidth = 2;
								}
							}
						}
					}

					//SHOW CONTENT
					var resSchedule = await ServiceController.GetEmployeeSchedule<List<ScheduleModel>>(this, firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
					if (resSchedule.IsOK)
					{
						scheduleModelList = resSchedule.Result;
						App.scheduleListGlobal = scheduleModelList;
						groupedSchedules.Clear();
						var resAvailableShift = await ServiceController.GetAvailableShift<List<AvailableShiftModel>>(this, firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
						if (resAvailableShift.IsOK)
						{
							// Unlike the first pass, this path does not store the available shifts
							// in the app-wide list.
							List<AvailableShiftModel> lstAvailableShift = resAvailableShift.Result;
							if (scheduleModelList == null)
							{
								scheduleModelList = new List<ScheduleModel>();
							}
							for (DateTime currentDate = firstDateOfCurrentWeek; currentDate <= lastDateOfNextWeek; currentDate = currentDate.AddDays(1))
							{
								List<ScheduleModel> groupedSchedule = scheduleModelList.FindAll(s => s.BusinessDate.Date == currentDate.Date);
								int availableShiftCount = lstAvailableShift.Count(s => s.BusinessDate.Date == currentDate.Date);
								if (groupedSchedule.Count == 0)
								{
									ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
									model.Add(new ScheduleModel());
									groupedSchedules.Add(model);
								}
								else
								{
									if (groupedSchedule.Any(s => s.IsWorking))
									{
										ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
										foreach (var itemSchedule in groupedSchedule.FindAll(s => s.IsWorking))
										{
											model.Add(itemSchedule);
										}
										groupedSchedules.Add(model);
									}
									else
									{
									ScheduleListViewModel model = new ScheduleListViewModel(currentDate.Date, availableShiftCount);
                                        model.Add(new ScheduleModel
                                        {
                                            BusinessDate = currentDate.Date,
                                            StartTime = currentDate.Date,
                                            EndTime = currentDate.Date,
                                            IsWorking = false
                                        }
                                        );
                                        groupedSchedules.Add(model);
                                }

									foreach (var itemSchedule in groupedSchedule)
									{
										if (groupedSchedules != null && groupedSchedules.Count > 0)
										{
											setGridCalendarBackgroundColor(itemSchedule, groupedSchedules.Count - 1);
										}
									}
								}
							}
							// Same scroll to today's group as the first pass, using the same
							// weekday offset.
							scheduleListView.ScrollTo(groupedSchedules[dayOfWeekDifferent][0], groupedSchedules[dayOfWeekDifferent], ScrollToPosition.Start, true);
							if (App.listDateReview.Count == 5 && !Settings.IsPopupReviewShowed && App.ShowAppReview && scheduleModelList.Count > 0)
							{
								Settings.IsPopupReviewShowed =true;
								if (!App.listDateReview.Contains(DateTime.Today))
								{
									App.listDateReview.Add(DateTime.Today);
									var strListDateReview = JsonConvert.SerializeObject(App.listDateReview);
									CrossSecureStorage.Current.SetValue("listDateReview", strListDateReview);
								}
								// As in the first pass, isLove is true when the button labelled
								// Not really is tapped.
								var isLove = await DisplayAlert("Review", "Do you love having your schedule with you all the time?", "Not really", "Yes I do");
								UserReactionModel model = new UserReactionModel
								{
									ClientID = Constant.ClientId,
									CompanyID = App.scheduleListGlobal[0].CompanyID,
									UnitID = App.scheduleListGlobal[0].UnitID,
									EmployeeID = App.scheduleListGlobal[0].EmployeeID,
									DetailName = "SchedulingAppDislikeOn",
								};
								// In this path the reaction is posted and the review popup opened
								// in the same branch.
								if (isLove)
								{
									model.DetailName = "SchedulingAppDislikeOn";
									ServiceResult<bool> resPostUserReaction = await ServiceController.PostUserReaction<bool>(this, model);
									if (resPostUserReaction.IsOK)
									{
										if (resPostUserReaction.Result == false)
										{
											await DisplayAlert("Oops there is something wrong", "Please try again later", "OK");
										}
									}
									ReviewPopupPage page = new ReviewPopupPage();
									page.CloseWhenBackgroundIsClicked = true;
									await MopupService.Instance.PushAsync(page, true); 
								}
								else
								{
									model.DetailName = "SchedulingAppOfferedToReviewOn";
									// In this path a second dialog asks for a rating; only its
									// cancel button, labelled Yes, posts the reaction and opens
									// the store page.
									if (!await DisplayAlert("Review", "Could you spare a moment to rate the app?", "Not now", "Yes"))
									{
										ServiceResult<bool> resPostUserReaction = await ServiceController.PostUserReaction<bool>(this, model);
										if (resPostUserReaction.IsOK)
										{
											if (resPostUserReaction.Result == false)
											{
												await DisplayAlert("Oops there is something wrong", "Please try again later", "OK");
											}
										}
										string url = string.Empty;

										switch (Device.RuntimePlatform)
										{
											case "Android":
												url = "https://play.google.com/store/apps/details?id=com.example.mobilescheduling";
												break;
											case "iOS":
												url = "https://itunes.apple.com/us/app/mobile-scheduling/id0000000000?ls=1&mt=8";
												break;
										}
										_ = Browser.Default.OpenAsync(new Uri(url));
									}
								}
							}

							//PUSH NOTIFICATION
							ServiceResult<List<MessageDayModel>> resMessage = await ServiceController.GetMessage<List<MessageDayModel>>(this);
							if (resMessage.IsOK)
							{
								List<MessageDayModel> lstMessage = resMessage.Result;
								var lstAnnouncement = new List<MessageModel>();
								if (lstMessage != null && lstMessage.Count > 0)
								{
									foreach (var itemMessage in lstMessage)
									{
										foreach (var itemAnnouncement in itemMessage.messages)
										{
											itemAnnouncement.MsgBodyNoHtml = itemAnnouncement.MsgBody.Replace("<br>", "").Replace("<b>", "").Replace("</b>", "");
											if (itemAnnouncement.New == "Y" && itemAnnouncement.FromSSN == -2)
											{
												lstAnnouncement.Add(itemAnnouncement);
											}
										}
									}
									if (lstAnnouncement.Count > 0)
									{
										var lstShownAnnouncement = lstAnnouncement.OrderByDescending(i => i.SentDate).ThenByDescending(i => i.SentTime).Take(10).ToList();
										if (lstShownAnnouncement.Count > 0)
										{
											PushNotificationConfirmPage popup = new PushNotificationConfirmPage(lstShownAnnouncement.OrderBy(i => i.SentDate).ThenBy(i => i.SentTime).ToList());
											popup.CloseWhenBackgroundIsClicked = false;
											popup.BtnConfirmClicked += PageConfirm_BtnConfirmClicked;
											await MopupService.Instance.PushAsync(popup, true);
										}
									}
								}
							}

							// Toolbar rebuild matches the first pass: chat and help when any
							// schedule allows chat, help only otherwise.
							if (scheduleModelList != null && scheduleModelList.Count > 0)
							{
								ToolbarItems.Clear();

								bool canChat = false;
								if (scheduleModelList.FirstOrDefault(i => i.AllowChat) != null)
								{
									canChat = true;
								}
								if (canChat)
								{
									if (!ToolbarItems.Contains(tbiChat))
									{
										tbiChat = new ToolbarItem()
										{
											IconImageSource = "chat.png",
											Text = "Chat",
											Order = ToolbarItemOrder.Primary
										};
										tbiChat.Clicked += TbiChat_Clicked;
										ToolbarItems.Add(tbiChat);
									}

									if (!ToolbarItems.Contains(tbiHelp))
									{
										tbiHelp = new ToolbarItem("Info", "help.png", () =>
										{
											Navigation.PushAsync(new TutorialPage("HomePage"));
										}, ToolbarItemOrder.Primary);
										ToolbarItems.Add(tbiHelp);
									}

									if (await App.GetUnreadChatMessage(scheduleModelList[0].CellPhone, scheduleModelList[0].EmployeeName) > 0)
									{
										tbiChat.IconImageSource = "chathasmessage.png";
									}
									else
									{
										tbiChat.IconImageSource = "chat.png";
									}
								}
								else
								{
									if (!ToolbarItems.Contains(tbiHelp))
									{
										tbiHelp = new ToolbarItem("Info", "help.png", () =>
										{
											Navigation.PushAsync(new TutorialPage("HomePage"));
										}, ToolbarItemOrder.Primary);
										ToolbarItems.Add(tbiHelp);
									}
								}
							}
						}
						else
						{
							await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
						}
					}
					else
					{
						await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
					}
				}
				else
				{
					// Both week requests failed, so the message asks the user to reload the page
					// or restart the app.
					await DisplayAlert("Oops! Something went wrong", "Please change to a different tab and go back to this page. Or just close and re-open the app.", "OK");
				}
			}
		}
		catch (Exception ex)
		{
			// Error properties always include the function name and device details; schedule
			// details are added only when the shared list has an entry.
			var eventError = new Dictionary<string, string>
			{
				{ "Function", "LoadSchedule" }
			};
			if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
			{
				eventError.Add("CompanyID", App.scheduleListGlobal[0].CompanyID.ToString());
				eventError.Add("UnitID", App.scheduleListGlobal[0].UnitID.ToString());
				eventError.Add("EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString());
				eventError.Add("CellPhone", App.scheduleListGlobal[0].CellPhone.ToString());
			}
			eventError.Add("DeviceModel", App.DeviceModel);
			eventError.Add("DeviceID", App.DeviceID);
			// The exception goes to App Center Crashes with the stack trace attached as a text
			// file, then the user sees a generic alert.
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventError, Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "log.txt"));
			await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
		}
	}

	/// <summary>
	/// Public so OnAppearing can call it directly with null arguments; it does nothing unless some
	/// shared schedule allows chat.
	/// </summary>
	public async void TbiChat_Clicked(object sender, EventArgs e)
	{
		try
		{
			if (App.scheduleListGlobal != null && App.scheduleListGlobal.Any(i => i.AllowChat))
			{
				// Anonymous types compare by value, so Distinct keeps one entry per unit ID, unit
				// name and chat flag.
				var listUnit = App.scheduleListGlobal.Select(i => new { i.UnitID, i.UnitName, i.AllowChat }).Distinct();
				if (listUnit.Count() > 1)
				{
					// A picker appears only when units differ in their chat flag; if every unit
					// allows chat, the chat opens at once.
					if (listUnit.Select(i => i.AllowChat).Distinct().Count() > 1)
					{
						// The picker lists distinct unit names; the Cancel button's text is
						// returned when the user cancels.
						string selectedUnit = await DisplayActionSheet("Select a unit to open chat", "Cancel", null, listUnit.Select(i => i.UnitName).Distinct().ToArray());
						if (selectedUnit != "Cancel")
						{
							// The unit is matched by name only, so two units with the same name
							// resolve to the first match.
							var selectedSchedule = listUnit.FirstOrDefault(i => i.UnitName == selectedUnit);
							if (selectedSchedule != null)
							{
								if (selectedSchedule.AllowChat)
								{
									// The chat page gets the full shared schedule list, not only
									// the selected unit.
									await openChatPage();
								}
								else
								{
									await DisplayAlert("Notice", "The chat feature is disabled for this unit. Please contact your manager.", "OK");
								}
							}
							else
							{
								await DisplayAlert("Oops! Something went wrong", "The unit you have selected doesn't exist. Please try again later", "OK");
							}
						}
					}
					else
					{
						await openChatPage();
					}
				}
				else
				{
					await openChatPage();
				}
			}
		}
		catch (Exception ex)
		{
			// Logs the failure to App Center with the list count, the first schedule entry's
			// details and the device details; the user is not alerted.
			var eventError = new Dictionary<string, string>
			{
				{ "Function", "TbiChat_Clicked" },
				{ "App.scheduleListGlobal.Count", App.scheduleListGlobal.Count.ToString() },
				{ "CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
				{ "UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
				{ "EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
				{ "CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
				{ "DeviceModel", App.DeviceModel },
				{ "DeviceID", App.DeviceID }
			};
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventError);
		}
	}

	/// <summary>
	/// Opens the web chat with the shared schedule list, and only when that list has at least one
	/// entry.
	/// </summary>
	public async Task openChatPage()
	{
		if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
		{
			WebChatPage chatPage = new WebChatPage(App.scheduleListGlobal);
			// When the chat page closes, the unread count is checked again and the icon goes back
			// to the plain chat image if nothing is unread.
			chatPage.Disappearing += async (sender, ev) =>
			{
				if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
				{
					if (tbiChat != null && await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName) == 0)
					{
						tbiChat.IconImageSource = "chat.png";
					}
				}
			};
			await Navigation.PushAsync(chatPage);
		}
	}

	/// <summary>
	/// Handles the announcement popup's confirm button: pops the top navigation page, then also
	/// closes the top popup if any popup is still open.
	/// </summary>
	private async void PageConfirm_BtnConfirmClicked()
	{
		await Navigation.PopAsync(true);

		//KALO NOTIFICATION CANCEL KEBUKA
		if (MopupService.Instance.PopupStack.Any())
		{
			await MopupService.Instance.PopAsync(true);
		}
	}

	/// <summary>
	/// Uses the child layout from LoadSchedule: buttons sit at odd indexes 2k + 1, so integer
	/// division by 2 gives day k; for example the child at index 19 gives day 9, the second Tuesday
	/// of a Sunday-start week.
	/// </summary>
	void btnNumber_Clicked(object sender, EventArgs e)
	{
		var btn = (sender as Button);
		// Tapping does nothing when no groups are loaded, as after a failed schedule request.
		if (groupedSchedules.Count > 0)
		{
			var dayIndex = gridCalendar.Children.IndexOf(btn) / 2;
			scheduleListView.ScrollTo(groupedSchedules[dayIndex][0], groupedSchedules[dayIndex], ScrollToPosition.Start, true);
		}
	}

	/// <summary>
	/// Returns the start of the week containing date, using the current culture's first weekday.
	/// </summary>
	public static DateTime getFirstDateOfWeek(DateTime date)
	{
		// The dividend is always between -13 and -1, and C# remainder keeps the dividend's sign,
		// so the offset is 0 to -6; for example a Sunday-first culture and a Wednesday give (0 - 3
		// - 7) % 7 = -3, back to Sunday.
		int dayOfWeek = ((int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)date.DayOfWeek - 7) % 7;
		return date.AddDays(dayOfWeek);
	}

	/// <summary>
	/// Paints one schedule onto the hour strip of calendar day dateIndex. Working entries color
	/// their hour rows with the schedule's DetailColor. Posted non-working entries turn the whole
	/// strip red unless a box already holds the working green.
	/// </summary>
	void setGridCalendarBackgroundColor(ScheduleModel itemSchedule, int dateIndex)
	{
		try
		{
			// Each day owns two calendar children, and the strip grid comes first, so day d's
			// strip sits at child index 2d.
			int rowIndex = dateIndex * 2;
			// Indexes outside the calendar's children are ignored instead of painted.
			if (rowIndex >= 0 && rowIndex <= gridCalendar.Children.Count - 1)
			{
				Grid gridChild = null;
				try
				{
					gridChild = gridCalendar.Children[rowIndex] as Grid;
				}
				catch (Exception ex)
				{
					var eventError = new Dictionary<string, string>
					{
						{ "Function", "setGridCalendarBackgroundColor" },
						{ "Where", "get gridChild" },
						{ "dateIndex", dateIndex.ToString() },
						{ "gridCalendar.Children.Count", gridCalendar.Children.Count.ToString() },
						{ "CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
						{ "UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
						{ "EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
						{ "CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
						{ "DeviceModel", App.DeviceModel },
						{ "DeviceID", App.DeviceID }
					};
					Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventError);
				}

				if (gridChild != null)
				{
					// Non-working entries only change the strip's background; the hour boxes are
					// left as they are.
					if (!itemSchedule.IsWorking)
					{
						//default was red
						//only change to red if it's not yet posted
						bool haveGreen = false;
						// Every strip child is a BoxView, so the cast holds; any box already
						// colored the working green marks the day as having work.
						foreach (Microsoft.Maui.Controls.BoxView itemStack in gridChild.Children)
						{
							if (itemStack.BackgroundColor == CustomColor.green_500.ToFormsColor())
							{
								haveGreen = true;
							}
						}
						// A ScheduleID of 0, as in the default placeholder items, never turns the
						// day red.
						if (itemSchedule.ScheduleID != 0 && !haveGreen)
						{
							gridChild.BackgroundColor = CustomColor.red_300.ToFormsColor();
						}
					}
					else
					{
						// A working entry clears any red background set earlier for the same day,
						// so a working shift listed after a day-off entry still shows.
						gridChild.BackgroundColor = Colors.Transparent;
						// Hours map to rows 0 through 19 as hour minus 4; hours 4 and earlier map
						// to row 0. For example 09:00 to 17:00 fills rows 5 through 13.
						var startHr = itemSchedule.StartTime.Hour;
						var endHr = itemSchedule.EndTime.Hour;
						try
						{
							//cari posisi jam
							if (startHr <= 4)
							{
								startHr = 0;
							}
							else
							{
								startHr = startHr - 4;
							}

							// The end hour is compared with the already shifted start row. An end
							// of midnight, or an end below that row, fills down to the last row;
							// for example 23:00 to 02:00 gives start row 19 and end row 19.
							if (endHr == 0 || endHr < startHr)
							{
								endHr = 19;
							}
							else
							{
								endHr = endHr - 4;
							}
							// An end hour before 4 still gives a negative row, which also fills to
							// row 19; for example 02:00 to 03:00 fills rows 0 through 19.
							if (endHr < 0)
							{
								endHr = 19;
							}
							// Row i matches child i because the strip's boxes were added in row
							// order; every row from start to end, inclusive, gets the schedule's
							// DetailColor.
							for (int i = startHr; i <= endHr; i++)
							{
								var childContent = gridChild.Children[i] as Microsoft.Maui.Controls.View;
								if (childContent != null)
								{
									childContent.BackgroundColor = itemSchedule.DetailColor;
								}
							}
						}
						catch (Exception ex)
						{
							// Logs the computed start and end rows with the day and schedule
							// details, so a bad hour mapping can be traced; the rest of the
							// painting carries on.
							var eventError = new Dictionary<string, string>
							{
								{ "Function", "setGridCalendarBackgroundColor" },
								{ "Where", "work day" },
								{ "dateIndex", dateIndex.ToString() },
								{ "startHr", startHr.ToString() },
								{ "endHr", endHr.ToString() },
								{ "gridCalendar.Children.Count", gridCalendar.Children.Count.ToString() },
								{ "CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
								{ "UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
								{ "EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
								{ "CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
								{ "DeviceModel", App.DeviceModel },
								{ "DeviceID", App.DeviceID }
							};
							Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventError);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The outer handler catches anything the two inner handlers do not, logs it to App
			// Center and lets the caller carry on with the next entry.
			var eventError = new Dictionary<string, string>
			{
				{ "Function", "setGridCalendarBackgroundColor" },
				{ "Where", "HomePage.cs" },
				{ "dateIndex", dateIndex.ToString() },
				{ "gridCalendar.Children.Count", gridCalendar.Children.Count.ToString() },
				{ "CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
				{ "UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
				{ "EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
				{ "CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
				{ "DeviceModel", App.DeviceModel },
				{ "DeviceID", App.DeviceID }
			};
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventError);
		}
	}
}
