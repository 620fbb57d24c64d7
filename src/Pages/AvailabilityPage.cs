/*
 * Shows and edits an employee's weekly availability for one selected schedule unit, then posts the
 * edited rows as a change request. The constructor builds the layout and selects the first unit,
 * which starts GetData. GetData loads three things in order: the first hour of the business day,
 * the saved availability (copied into availabilityGroup, the list view's source) and the unit's
 * availability setting. Taps and adds in the list open an AvailabilityPopupPage, whose confirm
 * handlers rewrite availabilityGroup and merge same-day ranges through MergeIntoTimerangeList. On
 * submit, CheckChanges compares availabilityGroup with the loaded snapshot in
 * listEmployeeAvailability and sets isTimeChanged, which also decides whether back and cancel ask
 * before leaving. A separate set of per-day buttons, pickers and time pickers has its own handlers
 * that keep start and end ordered and set the same flag.
 */
using Mopups.Pages;
using Mopups.Services;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System.Collections.ObjectModel;
using Image = Microsoft.Maui.Controls.Image;
using Label = Microsoft.Maui.Controls.Label;
using Picker = Microsoft.Maui.Controls.Picker;

namespace SymeRia.Pages;

/// <summary>
/// Availability state is held entirely in instance fields shared by the load, edit and submit
/// paths. isTimeChanged is read by the back button, the Cancel button and ImgCancel_CLicked to
/// decide whether to ask before leaving the page.
/// </summary>
public class AvailabilityPage : ContentPage
{
	///**************************************************/
	///********************** Fields ********************/
	///**************************************************/

	bool isCallingAPI = false;
	/// <summary>
	/// Taken from the unit chosen in pickerUnit and passed to every service call that is scoped to
	/// a unit.
	/// </summary>
	short UnitID;
	/// <summary>
	/// Looked up in PickerUnit_SelectedIndexChanged from the first unit whose UnitID matches the
	/// selected one.
	/// </summary>
	int EmployeeID;
	/// <summary>
	/// Stays 4 until getFirstHourOfDay replaces it with the server value. Placeholder rows start
	/// and end at this hour, and CheckChanges treats rows at exactly that range as unchanged.
	/// </summary>
	short firstHourOfBusinessDay = 4;
	/// <summary>
	/// Result of getAvailabilitySetting. When false, the list view is disabled and the popup delete
	/// handler does nothing.
	/// </summary>
	bool isAvailabilityEnable;
	/// <summary>
	/// Time values captured in PropertyChanging, just before a change, so the PropertyChanged
	/// handlers can tell whether the time really moved. One pair is shared by all seven days.
	/// </summary>
	TimeSpan tsStartTime;
	TimeSpan tsEndTime;
	/// <summary>
	/// Set when a time picker gains focus and cleared on its next Time change. Only changes that
	/// follow user focus are checked and flagged; programmatic time changes pass through unchecked.
	/// </summary>
	bool timePickerSelected = false;
	/// <summary>
	/// Pending-edit flag. It is set by the picker handlers and by CheckChanges, and cleared after a
	/// successful post and at the end of SetDisplayValues.
	/// </summary>
	bool isTimeChanged = false;
	/// <summary>
	/// Monday-first full names, used to walk the per-day controls in SetDisplayValues.
	/// </summary>
	List<string> listWeekDays = new List<string>() { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
	/// <summary>
	/// Sunday-first codes in the form used by EmployeeAvailabilityModel.DOW. Their order fixes the
	/// row order built in getEmployeeAvailability and the sort in CheckChanges.
	/// </summary>
	List<string> listShortWeekDays = new List<string>() { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
	/// <summary>
	/// Preset availability choices from getAvailabilityFillList, shared as ItemsSource by all seven
	/// day pickers.
	/// </summary>
	List<AvailabilityFillModel> listAvailabilityFill;
	/// <summary>
	/// Snapshot of the saved availability from the server. getEmployeeAvailability adds copies
	/// rather than these objects to availabilityGroup, so list edits leave this snapshot intact for
	/// CheckChanges.
	/// </summary>
	List<EmployeeAvailabilityModel> listEmployeeAvailability;
	/// <summary>
	/// Per-day records built by AddChanges for SaveChanges; cleared after a successful post.
	/// </summary>
	List<EmployeeAvailabilityModel> listChanges;

	List<ScheduleUnitModel> unitList;
	/// <summary>
	/// Weekday/From/To header grid; Tgr_Tapped appends auto-height rows to it.
	/// </summary>
	Grid gridAvailable;
	/// <summary>
	/// Holds Submit and Cancel side by side; getAvailabilitySetting makes it visible when
	/// availability editing is enabled.
	/// </summary>
	Grid gridBtnSumit;
	/// <summary>
	/// Custom list that raises ItemAdded and PickerIndexChanged for its rows; its source is
	/// availabilityGroup.
	/// </summary>
	AvailabilityListView availabilityListView;
	/// <summary>
	/// Rows shown in the list, one or more per weekday code. This is the exact collection that
	/// BtnSubmit_Clicked posts.
	/// </summary>
	ObservableCollection<EmployeeAvailabilityModel> availabilityGroup;
	CustomActivityIndicator loadingIndicator = new CustomActivityIndicator() { IsVisible = false, IsRunning = true, Color = CustomColor.blue_400.ToFormsColor() };

	/// <summary>
	/// ClassId holds the full day name; handlers switch on it to reach the matching day's controls.
	/// </summary>
	CustomLabel lblMon = new CustomLabel() { ClassId = "Monday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblTue = new CustomLabel() { ClassId = "Tuesday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblWed = new CustomLabel() { ClassId = "Wednesday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblThu = new CustomLabel() { ClassId = "Thursday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblFri = new CustomLabel() { ClassId = "Friday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblSat = new CustomLabel() { ClassId = "Saturday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	CustomLabel lblSun = new CustomLabel() { ClassId = "Sunday", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(0, 0, 0) };
	/// <summary>
	/// Day buttons whose ClassId selects, in Tgr_Tapped, which picker to open;
	/// Picker_SelectedIndexChanged sets their text and colour.
	/// </summary>
	CustomButton btnMon = new CustomButton() { ClassId = "Monday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnTue = new CustomButton() { ClassId = "Tuesday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnWed = new CustomButton() { ClassId = "Wednesday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnThu = new CustomButton() { ClassId = "Thursday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnFri = new CustomButton() { ClassId = "Friday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnSat = new CustomButton() { ClassId = "Saturday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };
	CustomButton btnSun = new CustomButton() { ClassId = "Sunday", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromRgb(00, 00, 00), BackgroundColor = CustomColor.gray_200.ToFormsColor() };

	/// <summary>
	/// Day pickers are keyed by Title rather than ClassId, because Picker_SelectedIndexChanged
	/// switches on Title.
	/// </summary>
	CustomPicker pickerMon = new CustomPicker() { Title = "Monday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerTue = new CustomPicker() { Title = "Tuesday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerWed = new CustomPicker() { Title = "Wednesday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerThu = new CustomPicker() { Title = "Thursday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerFri = new CustomPicker() { Title = "Friday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerSat = new CustomPicker() { Title = "Saturday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };
	CustomPicker pickerSun = new CustomPicker() { Title = "Sunday", HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true };

	/// <summary>
	/// ClassId names the day. The PropertyChanged handlers use it to pick the start/end pair to
	/// reorder, and AddChanges uppercases it into DOW.
	/// </summary>
	CustomTimePicker tpMonStartHr = new CustomTimePicker() { ClassId = "Monday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpMonEndHr = new CustomTimePicker() { ClassId = "Monday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpTueStartHr = new CustomTimePicker() { ClassId = "Tuesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpTueEndHr = new CustomTimePicker() { ClassId = "Tuesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpWedStartHr = new CustomTimePicker() { ClassId = "Wednesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpWedEndHr = new CustomTimePicker() { ClassId = "Wednesday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpThuStartHr = new CustomTimePicker() { ClassId = "Thursday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpThuEndHr = new CustomTimePicker() { ClassId = "Thursday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpFriStartHr = new CustomTimePicker() { ClassId = "Friday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpFriEndHr = new CustomTimePicker() { ClassId = "Friday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpSatStartHr = new CustomTimePicker() { ClassId = "Saturday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpSatEndHr = new CustomTimePicker() { ClassId = "Saturday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpSunStartHr = new CustomTimePicker() { ClassId = "Sunday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };
	CustomTimePicker tpSunEndHr = new CustomTimePicker() { ClassId = "Sunday", Format = "HH:mm", HorizontalOptions = LayoutOptions.CenterAndExpand };

	/// <summary>
	/// Images keyed by ClassId; Tgr_Tapped acts only on the Monday one.
	/// </summary>
	Image imgMon = new Image() { ClassId = "Monday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgTue = new Image() { ClassId = "Tuesday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgWed = new Image() { ClassId = "Wednesday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgThu = new Image() { ClassId = "Thursday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgFri = new Image() { ClassId = "Friday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgSat = new Image() { ClassId = "Saturday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };
	Image imgSun = new Image() { ClassId = "Sunday", Source = "newEntry.png", HorizontalOptions = LayoutOptions.Center };

	/// <summary>
	/// Filled with unit names in the constructor in unitList order, so its SelectedIndex also
	/// indexes unitList.
	/// </summary>
	Picker pickerUnit = new Picker() { HorizontalOptions = LayoutOptions.FillAndExpand };
	StackLayout layoutUnit = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

	/// <summary>
	/// Default text; getAvailabilitySetting replaces it according to the setting and any pending
	/// request.
	/// </summary>
	Label lblInstruction = new Label() { Text = "Edit and submit an availability change request to your manager.", HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = CustomColor.gray_400.ToFormsColor() };
	CustomButton btnSubmit = new CustomButton()
	{
		BackgroundColor = CustomColor.blue_400.ToFormsColor(),
		HorizontalOptions = LayoutOptions.FillAndExpand,
		Text = "Submit Request",
		TextColor = Color.FromRgb(255, 255, 255),
		FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
	};
	CustomButton btnCancel = new CustomButton()
	{
		BackgroundColor = Colors.LightGray,
		HorizontalOptions = LayoutOptions.FillAndExpand,
		Text = "Cancel",
		FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
	};

	///**************************************************/
	///********************** Events ********************/
	///**************************************************/
	protected override bool OnBackButtonPressed()
	{
		base.OnBackButtonPressed();

		// Returning true cancels the default back navigation. The page is then either popped or
		// submitted from the alert callback.
		if (isTimeChanged)
		{
			// Asked without blocking the UI thread; the page stays until the answer.
			Device.BeginInvokeOnMainThread(async () =>
			{
				var action = await DisplayAlert("Save Changes?", "Changes have been made. Do you want to save the changes?", "Yes", "No");

				if (!action)
				{
					await Navigation.PopAsync();
				}
				else
				{
					// Null sender and args are passed because BtnSubmit_Clicked reads neither. It
					// runs CheckChanges first, so it can still answer that there are no changes to
					// save.
					BtnSubmit_Clicked(null, null);
				}
			});
			return true;
		}

		// No pending edits, so false lets the platform navigate back normally.
		return false;
	}

	///**************************************************/
	///********************* Methods ********************/
	///**************************************************/
	public AvailabilityPage(List<ScheduleUnitModel> inputUnitList)
	{
		// The constructor only builds controls and wiring; data arrives through the unit picker
		// event and OnAppearing.
		Title = "My Availability";

		// The lists start empty, and getEmployeeAvailability fetches only while
		// listEmployeeAvailability is empty.
		listEmployeeAvailability = new List<EmployeeAvailabilityModel>();
		listChanges = new List<EmployeeAvailabilityModel>();
		listAvailabilityFill = new List<AvailabilityFillModel>();

		unitList = inputUnitList;

		foreach (ScheduleUnitModel unit in unitList)
		{
			pickerUnit.Items.Add(unit.UnitName);
		}
		// The handler is subscribed before SelectedIndex is set so that selecting the first unit
		// raises the event. The event fills UnitID and EmployeeID and starts the first load.
		pickerUnit.SelectedIndexChanged += PickerUnit_SelectedIndexChanged;
		pickerUnit.SelectedIndex = 0;

		layoutUnit.Children.Add(new Label()
		{
			Text = "Select a location:",
			FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
			TextColor = Color.FromRgb(00, 00, 00),
			VerticalTextAlignment = TextAlignment.Center
		});
		layoutUnit.Children.Add(pickerUnit);

		//Check if we have multiple units. If we have more than one units we should show business unit picker
		layoutUnit.IsVisible = pickerUnit.Items.Count > 1;

		btnSubmit.Clicked += BtnSubmit_Clicked;
		// Confirmation is asked only when isTimeChanged is set. The NavigationStack check avoids
		// popping when nothing is on the stack.
		btnCancel.Clicked += async (s, e) =>
		{
			if (isTimeChanged == true)
			{
				if (await DisplayAlert("Discard Changes?", "", "Yes", "No"))
				{
					if (Navigation.NavigationStack.Count > 0)
					{
						await Navigation.PopAsync();
					}
				}
			}
			else if (Navigation.NavigationStack.Count > 0)
			{
				await Navigation.PopAsync();
			}
		};

		// Two equal star columns split the width evenly between Submit and Cancel.
		gridBtnSumit = new Grid()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.EndAndExpand,
			RowDefinitions =
			{
				new RowDefinition{Height=new GridLength(1, GridUnitType.Auto)}
			},
			ColumnDefinitions =
			{
				new ColumnDefinition{Width=new GridLength (5, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (5, GridUnitType.Star)}
			},
			ColumnSpacing = 6
		};
		gridBtnSumit.Add(btnSubmit, 0, 0);
		gridBtnSumit.Add(btnCancel, 1, 0);

		StackLayout mainForm = new StackLayout()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Padding = App.PagePadding,
			Spacing = 10,
		};

		gridAvailable = new Grid()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			RowDefinitions =
			{
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)},
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)}
			},
			ColumnDefinitions =
			{
				new ColumnDefinition{Width=new GridLength (1, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (1.5, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (0.95, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (0.95, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (0.95, GridUnitType.Star)}
			}
		};
		gridAvailable.Add(new CustomLabel()
		{
			Text = "Weekday",
			TextColor = CustomColor.blue_400.ToFormsColor(),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		}, 0, 0);
		gridAvailable.Add(new CustomLabel()
		{
			Text = "From",
			TextColor = CustomColor.blue_400.ToFormsColor(),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		}, 2, 0);
		gridAvailable.Add(new CustomLabel()
		{
			Text = "To",
			TextColor = CustomColor.blue_400.ToFormsColor(),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		}, 3, 0);

		mainForm.Children.Add(lblInstruction);
		mainForm.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = CustomColor.gray_200.ToFormsColor() });
		mainForm.Children.Add(layoutUnit);

		// List header for the list view; columns 0 and 2 carry the Weekday and Time captions.
		Grid gridHeader = new Grid()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			RowDefinitions =
			{
				new RowDefinition{Height=new GridLength (1, GridUnitType.Auto)}
			},
			ColumnDefinitions =
			{
				new ColumnDefinition{Width=new GridLength (2, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (2.5, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (4.5, GridUnitType.Star)},
				new ColumnDefinition{Width=new GridLength (1, GridUnitType.Star)}
			}
		};
		gridHeader.Add(new CustomLabel()
		{
			Text = "Weekday",
			TextColor = CustomColor.blue_400.ToFormsColor(),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.Center,
		}, 0, 0);
		gridHeader.Add(new CustomLabel()
		{
			Text = "Time",
			TextColor = CustomColor.blue_400.ToFormsColor(),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		}, 2, 0);

		// Created before the list view so it can be its ItemsSource; every later edit mutates this
		// same instance.
		availabilityGroup = new ObservableCollection<EmployeeAvailabilityModel>();
		availabilityListView = new AvailabilityListView()
		{
			VerticalOptions = LayoutOptions.Start,
			SeparatorColor = Color.FromRgb(126, 126, 126),
			SeparatorVisibility = SeparatorVisibility.None,
			SelectedItem = null,
			HasUnevenRows = false,
			Header = gridHeader,
			ItemsSource = availabilityGroup
		};

		// ItemAdded opens the add popup, PickerIndexChanged checks that a day keeps one kind of
		// availability, and ItemTapped opens the edit popup.
		availabilityListView.ItemAdded += new AvailabilityListView.ItemAddHandler(AvailabilityListView_ItemAdded);
		availabilityListView.PickerIndexChanged += new AvailabilityListView.PickerIndexChangedHandler(AvailabilityListView_PickerIndexChanged);
		availabilityListView.ItemTapped += AvailabilityListView_ItemTapped;
		mainForm.Add(availabilityListView);

		mainForm.Add(gridBtnSumit);
		Content = mainForm;
	}

	private async void AvailabilityListView_ItemTapped(object sender, ItemTappedEventArgs e)
	{
		// The tapped row object itself; the delete handler removes exactly this instance.
		var item = (EmployeeAvailabilityModel)e.Item;
		if (item != null)
		{

			// First row equal in day, kind and both times. With two identical rows this may be the
			// other one, and it is the object the confirm handler overwrites.
			var selectedItem = availabilityGroup.FirstOrDefault(i => i.DOW == item.DOW && i.Available == item.Available && i.StartTime == item.StartTime && i.EndTime == item.EndTime);

			// Check if we are editing the existing record.
			var isEdit = false;
			var selectedRecordsCount = 0;
			// More than one row on the day puts the popup in edit mode and passes the row count;
			// for example, two MON rows give isEdit true and count 2.
			var selectedRecords = availabilityGroup.Where(i => i.DOW == item.DOW).ToList();
			if (selectedRecords != null && selectedRecords.Count() > 1)
			{
				selectedRecordsCount = selectedRecords.Count();
				isEdit = true;
			}

			var pageAdd = new AvailabilityPopupPage(item, firstHourOfBusinessDay, true, isEdit, selectedRecordsCount);
			pageAdd.CloseWhenBackgroundIsClicked = false;
			// Runs when the popup confirms. On rejection the popup stays open, because PopAsync is
			// reached only at the end.
			pageAdd.BtnConfirmClicked += async (returnModel) =>
			{
				// Only one kind of availability is allowed on the same day.
				var hasDifferentAvailability = false;
				// The check includes the tapped row with its old value. With MON rows 09:00-12:00
				// Y and 13:00-17:00 Y, changing one to N finds two differing rows and is rejected,
				// while a day with a single row may switch kind freely.
				var sameDayRecords = availabilityGroup.Where(i => i.DOW == returnModel.DOW).ToList();
				if (sameDayRecords != null && sameDayRecords.Count() > 1)
				{
					var findDifferences = sameDayRecords.Where(i => i.Available != returnModel.Available).ToList();
					if (findDifferences != null && findDifferences.Count > 0)
					{
						hasDifferentAvailability = true;
					}
				}

				if (hasDifferentAvailability)
				{
					await DisplayAlert("Notice", "Please select the same availability in the same day.", "OK");
					return;
				}

				// selectedItem now equals returnModel in its times. The merge below therefore
				// drops it as a range contained in returnModel, and returnModel takes its place.
				selectedItem.Available = returnModel.Available;
				selectedItem.StartTime = returnModel.StartTime;
				selectedItem.EndTime = returnModel.EndTime;

				// Collects every row of that day and kind, including the one just updated.
				selectedRecords = availabilityGroup.Where(i => i.DOW == selectedItem.DOW && i.Available == selectedItem.Available).ToList();
				if (selectedRecords != null && selectedRecords.Count() >= 1)
				{
					// The index of the first such row is taken before removal, so the merged rows
					// go back where that day's group began.
					var previousIndex = availabilityGroup.IndexOf(selectedRecords.First());
					foreach (var record in selectedRecords)
					{
						availabilityGroup.Remove(record);
					}

					// Returns the rows that did not touch the new range, plus returnModel,
					// possibly widened.
					selectedRecords = MergeIntoTimerangeList(returnModel, selectedRecords);

					// Inserting at one index in descending start order leaves the rows ascending.
					// For example, 13:00 is inserted at p, then 09:00 is inserted at p and pushes
					// 13:00 to p+1.
					foreach (var model in selectedRecords.OrderByDescending(i => i.StartTime))
					{
						availabilityGroup.Insert(previousIndex, model);
					}
				}

				// Setting ItemsSource to null and back forces the list view to rebind and redraw
				// every row, including rows whose fields changed in place.
				availabilityListView.ItemsSource = null;
				availabilityListView.ItemsSource = availabilityGroup;

				// PopAsync is called only when a popup is on the Mopups stack.
				if (MopupService.Instance.PopupStack.Count() > 0)
				{
					await MopupService.Instance.PopAsync(true);
				}

			};

			// Delete works only while availability editing is enabled; otherwise the button does
			// nothing and the popup stays open.
			pageAdd.BtnDeleteClicked += async () =>
			{

				if (isAvailabilityEnable == true)
				{
					if (await DisplayAlert("Deleting Availability", "Are you sure you want to delete this availability?", "Yes", "No"))
					{
						// Removes the exact tapped object rather than selectedItem.
						var returnItem = (EmployeeAvailabilityModel)e.Item;
						if (returnItem != null)
						{
							availabilityGroup.Remove(returnItem);
						}

						if (MopupService.Instance.PopupStack.Count() > 0)
						{
							await MopupService.Instance.PopAsync(true);
						}
					}
				}
			};

			pageAdd.BtnCancelClicked += PageAdd_BtnCancelClicked;
			await MopupService.Instance.PushAsync(pageAdd);
		}
	}

	private async void AvailabilityListView_PickerIndexChanged(EmployeeAvailabilityModel selectedItem)
	{
		if (selectedItem != null)
		{
			// This handler only warns: the row keeps the newly chosen kind. The ItemTapped confirm
			// handler is what rejects a mix of kinds on one day.
			var selectedRecords = availabilityGroup.Where(i => i.DOW == selectedItem.DOW).ToList();
			//We have to make sure only one record has same availability
			if (selectedRecords != null && selectedRecords.Count() > 1)
			{
				var findDifferences = selectedRecords.Where(i => i.Available != selectedItem.Available).ToList();
				if (findDifferences != null && findDifferences.Count > 0)
				{
					await DisplayAlert("Notice", "Please select the same availability in the same day.", "OK");
				}
			}
		}
	}

	private async void AvailabilityListView_ItemAdded(EmployeeAvailabilityModel selectedItem)
	{
		if (selectedItem != null)
		{

			// Opens the popup for a new range on selectedItem's day; the false, false, 1 arguments
			// differ from the edit call in ItemTapped.
			var pageAdd = new AvailabilityPopupPage(selectedItem, firstHourOfBusinessDay, false, false, 1);
			pageAdd.CloseWhenBackgroundIsClicked = false;
			pageAdd.BtnConfirmClicked += async (returnModel) =>
			{

				// Groups by selectedItem's kind, not returnModel's, so the new range is merged
				// with the rows that share the kind of the row it was added from.
				var selectedRecords = availabilityGroup.Where(i => i.DOW == selectedItem.DOW && i.Available == selectedItem.Available).ToList();
				if (selectedRecords != null && selectedRecords.Count() >= 1)
				{
					// The first row's index is taken before removal so the merged block is
					// reinserted in the same place, ascending by start as in the edit handler.
					var previousIndex = availabilityGroup.IndexOf(selectedRecords.First());
					foreach (var record in selectedRecords)
					{
						availabilityGroup.Remove(record);
					}

					selectedRecords = MergeIntoTimerangeList(returnModel, selectedRecords);

					foreach (var model in selectedRecords.OrderByDescending(i => i.StartTime))
					{
						availabilityGroup.Insert(previousIndex, model);
					}
				}
				else
				{
					// Reached only when selectedItem itself is no longer in the group. IndexOf
					// then gives -1, so the new row goes in at index 0.
					availabilityGroup.Insert(availabilityGroup.IndexOf(selectedItem) + 1, returnModel);
				}

				availabilityListView.ItemsSource = null;
				availabilityListView.ItemsSource = availabilityGroup;

				if (MopupService.Instance.PopupStack.Count() > 0)
				{
					await MopupService.Instance.PopAsync(true);
				}

			};

			pageAdd.BtnCancelClicked += PageAdd_BtnCancelClicked;
			await MopupService.Instance.PushAsync(pageAdd);
		}
	}

	/// <summary>
	/// Merges theNewTimeRange into the same-day, same-kind ranges in theTimeRangeList, editing both
	/// in place. Ranges that it overlaps, contains, or adjoins within one minute are removed and
	/// the new range widens to cover them; then it is appended. The result is unordered, so callers
	/// sort by StartTime. Each entry is checked once, against the range as widened so far.
	/// </summary>
	private List<EmployeeAvailabilityModel> MergeIntoTimerangeList(EmployeeAvailabilityModel theNewTimeRange, List<EmployeeAvailabilityModel> theTimeRangeList)
	{
		/***************************************************************
		 ** Step 1: Merge and/or Remove existing entries if necessary **
		 ***************************************************************/
		for (int i = 0; i < theTimeRangeList.Count(); i++)
		{
			// Removing at i and stepping i back keeps the loop on the entry that slid into
			// position i.
			var job = theTimeRangeList[i];

			// Left overlap: an existing range that starts earlier, reaches the new start or ends
			// one minute before it, and ends no later than the new end. For example, 09:00-12:00
			// with new 12:01-15:00 gives 09:00-15:00.
			if (job.StartTime < theNewTimeRange.StartTime)
			{
				if (theNewTimeRange.StartTime <= job.EndTime || theNewTimeRange.StartTime <= job.EndTime.Add(new TimeSpan(0, 1, 0)))
				{
					if (theNewTimeRange.EndTime >= job.EndTime)
					{
						theNewTimeRange.StartTime = job.StartTime;
						theTimeRangeList.RemoveAt(i);
						i -= 1;
						continue;
					}
				}
			}

			// Right overlap: the new range starts earlier, ends before the existing end, and ends
			// at most one minute before the existing start. For example, new 08:00-11:59 with
			// 12:00-14:00 gives 08:00-14:00.
			if (theNewTimeRange.EndTime >= job.StartTime || theNewTimeRange.EndTime.Add(new TimeSpan(0, 1, 0)) >= job.StartTime)
			{
				if (theNewTimeRange.EndTime < job.EndTime && theNewTimeRange.StartTime < job.StartTime)
				{
					theNewTimeRange.EndTime = job.EndTime;
					theTimeRangeList.RemoveAt(i);
					i -= 1;
					continue;
				}
			}

			// An existing range inside the new one is dropped, for example 10:00-11:00 inside
			// 09:00-12:00; an identical range also lands here.
			if (job.StartTime >= theNewTimeRange.StartTime && theNewTimeRange.StartTime <= job.EndTime && theNewTimeRange.EndTime >= job.EndTime)
			{
				theTimeRangeList.RemoveAt(i);
				i -= 1;
			}
			else if (theNewTimeRange.StartTime >= job.StartTime && theNewTimeRange.StartTime <= job.EndTime && theNewTimeRange.EndTime <= job.EndTime)
			{
				// The new range lies inside an existing one, for example 10:00-11:00 inside
				// 09:00-12:00. It takes the existing bounds and the old entry is removed, so
				// exactly one copy remains.
				theNewTimeRange.StartTime = job.StartTime;
				theNewTimeRange.EndTime = job.EndTime;
				theTimeRangeList.RemoveAt(i);
				i -= 1;
			}
			else if (job.StartTime == theNewTimeRange.StartTime && theNewTimeRange.EndTime == job.EndTime)
			{
				// Identical ranges that none of the checks above matched are dropped as well.
				theTimeRangeList.RemoveAt(i);
				i -= 1;
			}
		}

		/***********************************
		 ** Step 2: Add the new time range **
		 ***********************************/
		theTimeRangeList.Add(theNewTimeRange);

		return theTimeRangeList;
	}

	private async void PageAdd_BtnCancelClicked()
	{
		// Shared by both popups; closes the top popup without touching availabilityGroup.
		if (MopupService.Instance.PopupStack.Count() > 0)
		{
			await MopupService.Instance.PopAsync(true);
		}
	}

	/// <summary>
	/// Adds the tap recognizer and binds the label text to the picker's SelectedItem through
	/// TextConverter. The binding names its own source, so it does not read the BindingContext set
	/// on the line before.
	/// </summary>
	private void AssignPickerGesture(Microsoft.Maui.Controls.Label lbl, CustomPicker picker, TapGestureRecognizer tgr)
	{
		lbl.GestureRecognizers.Add(tgr);
		lbl.BindingContext = picker.ItemsSource;
		lbl.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Binding("SelectedItem", converter: new TextConverter(), source: picker));
	}

	private void AssignImgGesture(Image img, TapGestureRecognizer tgr)
	{
		img.GestureRecognizers.Add(tgr);
	}

	private async void PickerUnit_SelectedIndexChanged(object sender, EventArgs e)
	{
		// SelectedIndex indexes unitList directly because the picker items were added from it in
		// the same order.
		UnitID = (short)unitList[pickerUnit.SelectedIndex].UnitID;
		// EmployeeID comes from the first unit with this UnitID.
		EmployeeID = unitList.FirstOrDefault(i => i.UnitID == UnitID).EmployeeID;

		// Emptying the snapshot is what lets getEmployeeAvailability fetch again for the new unit.
		listEmployeeAvailability.Clear();

		// Loads read App.scheduleListGlobal[0].CompanyID, so nothing is fetched while that list is
		// empty.
		if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
		{
			await GetData();
		}
	}

	private void Tgr_Tapped(object sender, EventArgs e)
	{
		// Dispatches on the runtime type name: images add a grid row, and anything else is cast to
		// CustomButton. Only the Monday image case does anything.
		if (sender.GetType().ToString().Contains("Image"))
		{
			Image selectedImg = (Image)sender;
			if (selectedImg != null)
			{
				switch (selectedImg.ClassId)
				{
					case ("Monday"):
						{
							gridAvailable.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
						}
						break;
				}
			}
		}
		else
		{
			CustomButton selectedBtn = (CustomButton)sender;
			if (selectedBtn != null)
			{
				switch (selectedBtn.ClassId)
				{
					case ("Monday"):
						{
							// Unfocusing first means Focus always produces a fresh focus change,
							// even when the picker already has focus.
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerMon.IsFocused) { pickerMon.Unfocus(); }
								pickerMon.Focus();
							});

						}
						break;
					case ("Tuesday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerTue.IsFocused) { pickerTue.Unfocus(); }
								pickerTue.Focus();
							});

						}
						break;
					case ("Wednesday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerWed.IsFocused) { pickerWed.Unfocus(); }
								pickerWed.Focus();
							});

						}
						break;
					case ("Thursday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerThu.IsFocused) { pickerThu.Unfocus(); }
								pickerThu.Focus();
							});

						}
						break;
					case ("Friday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerFri.IsFocused) { pickerFri.Unfocus(); }
								pickerFri.Focus();
							});

						}
						break;
					case ("Saturday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerSat.IsFocused) { pickerSat.Unfocus(); }
								pickerSat.Focus();
							});

						}
						break;
					case ("Sunday"):
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (pickerSun.IsFocused) { pickerSun.Unfocus(); }
								pickerSun.Focus();
							});

						}
						break;
				}
			}
		}
	}

	private void AssignTimePickerEvent()
	{
		// Hooks both start and end pickers for all seven days. RemoveTimePickerEvent detaches the
		// same handlers; each call here adds another subscription.
		tpMonStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpTueStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpWedStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpThuStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpFriStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpSunStartHr.PropertyChanging += TpStartHr_PropertyChanging;
		tpSatStartHr.PropertyChanging += TpStartHr_PropertyChanging;

		tpMonStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpTueStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpWedStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpThuStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpFriStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpSatStartHr.PropertyChanged += TpStartHr_PropertyChanged;
		tpSunStartHr.PropertyChanged += TpStartHr_PropertyChanged;

		tpMonEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpTueEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpWedEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpThuEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpFriEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpSunEndHr.PropertyChanging += TpEndHr_PropertyChanging;
		tpSatEndHr.PropertyChanging += TpEndHr_PropertyChanging;

		tpMonEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpTueEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpWedEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpThuEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpFriEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpSunEndHr.PropertyChanged += TpEndHr_PropertyChanged;
		tpSatEndHr.PropertyChanged += TpEndHr_PropertyChanged;
	}

	private void RemoveTimePickerEvent()
	{
		tpMonStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpTueStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpWedStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpThuStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpFriStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpSunStartHr.PropertyChanging -= TpStartHr_PropertyChanging;
		tpSatStartHr.PropertyChanging -= TpStartHr_PropertyChanging;

		tpMonStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpTueStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpWedStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpThuStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpFriStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpSatStartHr.PropertyChanged -= TpStartHr_PropertyChanged;
		tpSunStartHr.PropertyChanged -= TpStartHr_PropertyChanged;

		tpMonEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpTueEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpWedEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpThuEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpFriEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpSunEndHr.PropertyChanging -= TpEndHr_PropertyChanging;
		tpSatEndHr.PropertyChanging -= TpEndHr_PropertyChanging;

		tpMonEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpTueEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpWedEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpThuEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpFriEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpSunEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
		tpSatEndHr.PropertyChanged -= TpEndHr_PropertyChanged;
	}

	/// <summary>
	/// PropertyChanging fires for any property. tsStartTime therefore holds the Time value from
	/// just before the latest change of any kind on any start picker.
	/// </summary>
	private void TpStartHr_PropertyChanging(object sender, PropertyChangingEventArgs e)
	{
		TimePicker picker = (TimePicker)sender;
		tsStartTime = picker.Time;
	}
	private void TpEndHr_PropertyChanging(object sender, PropertyChangingEventArgs e)
	{
		TimePicker picker = (TimePicker)sender;
		tsEndTime = picker.Time;
	}

	private void TpStartHr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		TimePicker picker = (TimePicker)sender;

		// Gaining focus arms the check; losing focus is ignored.
		if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
		{
			if (picker.IsFocused) { timePickerSelected = true; }
		}
		else if (e.PropertyName == TimePicker.TimeProperty.PropertyName && timePickerSelected)
		{
			// Compared with the value captured in PropertyChanging. An unchanged time does not set
			// isTimeChanged but still runs the ordering check.
			if (tsStartTime != picker.Time) { isTimeChanged = true; }

			// Cleared before CheckStartTime so that moving the end picker there does not re-enter
			// this check through the end picker's handler.
			timePickerSelected = false;

			switch (picker.ClassId)
			{
				case "Monday":
					{
						CheckStartTime(tpMonStartHr, tpMonEndHr);
					}
					break;
				case "Tuesday":
					{
						CheckStartTime(tpTueStartHr, tpTueEndHr);
					}
					break;
				case "Wednesday":
					{
						CheckStartTime(tpWedStartHr, tpWedEndHr);
					}
					break;
				case "Thursday":
					{
						CheckStartTime(tpThuStartHr, tpThuEndHr);
					}
					break;
				case "Friday":
					{
						CheckStartTime(tpFriStartHr, tpFriEndHr);
					}
					break;
				case "Saturday":
					{
						CheckStartTime(tpSatStartHr, tpSatEndHr);
					}
					break;
				case "Sunday":
					{
						CheckStartTime(tpSunStartHr, tpSunEndHr);
					}
					break;
			}
		}
	}

	private void TpEndHr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		TimePicker picker = (TimePicker)sender;
		if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
		{
			if (picker.IsFocused) { timePickerSelected = true; }
		}
		else if (e.PropertyName == TimePicker.TimeProperty.PropertyName && timePickerSelected)
		{
			// Mirror of the start handler: the end picker's own change is flagged, then
			// CheckEndTime pulls the start down if needed.
			if (tsEndTime != picker.Time) { isTimeChanged = true; }

			timePickerSelected = false;

			switch (picker.ClassId)
			{
				case "Monday":
					{
						CheckEndTime(tpMonStartHr, tpMonEndHr);
					}
					break;
				case "Tuesday":
					{
						CheckEndTime(tpTueStartHr, tpTueEndHr);
					}
					break;
				case "Wednesday":
					{
						CheckEndTime(tpWedStartHr, tpWedEndHr);
					}
					break;
				case "Thursday":
					{
						CheckEndTime(tpThuStartHr, tpThuEndHr);
					}
					break;
				case "Friday":
					{
						CheckEndTime(tpFriStartHr, tpFriEndHr);
					}
					break;
				case "Saturday":
					{
						CheckEndTime(tpSatStartHr, tpSatEndHr);
					}
					break;
				case "Sunday":
					{
						CheckEndTime(tpSunStartHr, tpSunEndHr);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Keeps the end no earlier than the start by pushing the end up; for example, start 10:00 with
	/// end 09:00 sets end to 10:00.
	/// </summary>
	private void CheckStartTime(TimePicker tpStartHr, TimePicker tpEndHr)
	{
		if (tpEndHr.Time < tpStartHr.Time)
		{
			tpEndHr.Time = tpStartHr.Time;
		}
	}

	/// <summary>
	/// Pulls the start down to the end; for example, end 08:00 with start 09:30 sets start to
	/// 08:00.
	/// </summary>
	private void CheckEndTime(TimePicker tpStartHr, TimePicker tpEndHr)
	{
		if (tpEndHr.Time < tpStartHr.Time)
		{
			tpStartHr.Time = tpEndHr.Time;
		}
	}

	/// <summary>
	/// Maps the day picker's current item text to the Available code: exactly "Unavailable" gives
	/// N, and any other item gives Y. Needs a selection, because SelectedIndex -1 is out of range
	/// for Items.
	/// </summary>
	private void SetAvailableValue(CustomPicker picker, EmployeeAvailabilityModel selectedDay)
	{
		if (picker.Items[picker.SelectedIndex] == "Unavailable")
		{
			selectedDay.Available = "N";
		}
		else
		{
			selectedDay.Available = "Y";
		}
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// Reloads each time the page appears, unless a load from an earlier call is still running.
		if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0 && !isCallingAPI)
		{
			await GetData();
		}
	}

	async Task GetData()
	{
		// The first hour is fetched first because getEmployeeAvailability stamps it into every row
		// and uses it for placeholder times.
		isCallingAPI = true;

		await this.getFirstHourOfDay();

		await this.getEmployeeAvailability();
		// The setting comes last; it decides whether the list is enabled and which instruction
		// text shows.
		await this.getAvailabilitySetting();

		isCallingAPI = false;
	}

	private async Task getFirstHourOfDay()
	{
		// On failure firstHourOfBusinessDay keeps its previous value, which is 4 on first load.
		ServiceResult<short> result = await ServiceController.GetFirstHourOfBusinessDay<short>(this);
		if (result.IsOK)
		{
			firstHourOfBusinessDay = result.Result;
		}
	}

	private async Task getAvailabilitySetting()
	{
		var result = await ServiceController.GetAvailabilitySetting<bool>(this, UnitID);
		if (result.IsOK)
		{
			isAvailabilityEnable = result.Result;

			if (!isAvailabilityEnable)
			{
				lblInstruction.Text = "To make changes to your availability, please reach out to your manager.";
				availabilityListView.IsEnabled = false;
			}
			else
			{
				// Get the pending availability list.
				var pendingAvailabilityResult = await ServiceController.GetPendingAvailability<List<EmployeeAvailabilityModel>>(this, App.scheduleListGlobal[0].CompanyID, UnitID, EmployeeID);
				if (pendingAvailabilityResult.IsOK)
				{
					var list = pendingAvailabilityResult.Result;
					if (list.Count > 0)
					{
						// The discard ignores parse failure; processedOn then stays
						// default(DateTime) and is formatted like any other date. Only the first
						// pending entry's time is shown.
						_ = DateTime.TryParse(list[0].ProcessedOn, out DateTime processedOn);

						lblInstruction.Text = "Submitting a new availability change request will replace your previous request submitted on "
											+ processedOn.ToString("M/d/yy")
											+ " at " + processedOn.ToString("h:mm tt")
											+ ", which is still pending manager approval.";
					}
					else
					{
						lblInstruction.Text = "Edit and submit an availability change request to your manager.";
					}
				}
				availabilityListView.IsEnabled = true;
				gridBtnSumit.IsVisible = true;
			}
		}
		else
		{
			IsBusy = false;
		}
	}

	private async Task getEmployeeAvailability()
	{

		// Fetches only while the snapshot is empty, which holds on first load and after a unit
		// change.
		if (listEmployeeAvailability != null && listEmployeeAvailability.Count == 0)
		{
			var result = await ServiceController.GetEmployeeAvailability<List<EmployeeAvailabilityModel>>(this, App.scheduleListGlobal[0].CompanyID, UnitID, EmployeeID);
			if (result.IsOK)
			{
				listEmployeeAvailability = result.Result;

				availabilityGroup.Clear();

				if (listEmployeeAvailability == null)
				{
					// A null result is treated as no saved availability.
					listEmployeeAvailability = new List<EmployeeAvailabilityModel>();
				}

				if (listEmployeeAvailability != null && listEmployeeAvailability.Count > 0)
				{
					// Rows are built day by day in SUN-to-SAT order, so the list shows days in
					// that order whatever order the server returns.
					foreach (var day in listShortWeekDays)
					{
						var records = listEmployeeAvailability.FindAll(s => s.DOW == day);
						if (records.Count > 0)
						{
							foreach (EmployeeAvailabilityModel model in records)
							{
								// A copy is added so the snapshot stays as loaded for
								// CheckChanges.
								EmployeeAvailabilityModel newModel = new EmployeeAvailabilityModel()
								{
									Available = model.Available,
									Comments = model.Comments,
									CompanyID = model.CompanyID,
									DOW = model.DOW,
									EmployeeID = model.EmployeeID,
									EndHour = model.EndHour,
									EndMinute = model.EndMinute,
									EndTime = model.EndTime,
									FirstName = model.FirstName,
									LastName = model.LastName,
									SelectedIndex = model.SelectedIndex,
									StartHour = model.StartHour,
									StartMinute = model.StartMinute,
									StartTime = model.StartTime,
									FirstHourOfBusinessDay = firstHourOfBusinessDay,
									UnitID = model.UnitID
								};

								availabilityGroup.Add(newModel);
							}
						}
						else
						{
							// Days without saved rows get a placeholder row: available, starting
							// and ending at the first business hour (04:00-04:00 with the
							// default). The names come from the first saved record.
							availabilityGroup.Add(new() { DOW = day, FirstHourOfBusinessDay = firstHourOfBusinessDay, StartHour = firstHourOfBusinessDay, StartMinute = 0, EndHour = firstHourOfBusinessDay, EndMinute = 0, Available = "Y", CompanyID = App.scheduleListGlobal[0].CompanyID, UnitID = UnitID, EmployeeID = EmployeeID, FirstName = listEmployeeAvailability[0].FirstName, LastName = listEmployeeAvailability[0].LastName });
						}
					}

				}
				else
				{
					foreach (var day in listShortWeekDays)
					{
						// With no saved rows at all, seven placeholders are added without names.
						availabilityGroup.Add(new() { DOW = day, FirstHourOfBusinessDay = firstHourOfBusinessDay, StartHour = firstHourOfBusinessDay, StartMinute = 0, EndHour = firstHourOfBusinessDay, EndMinute = 0, Available = "Y", CompanyID = App.scheduleListGlobal[0].CompanyID, UnitID = UnitID, EmployeeID = EmployeeID });
					}
				}
			}
			else
			{
				IsBusy = false;
			}
		}

	}

	private void SetDisplayValues(string employeeName)
	{
		// Each call adds another subscription of Picker_SelectedIndexChanged to every day picker.
		pickerMon.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerTue.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerWed.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerThu.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerFri.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerSat.SelectedIndexChanged += Picker_SelectedIndexChanged;
		pickerSun.SelectedIndexChanged += Picker_SelectedIndexChanged;

		// Only records whose FullName equals employeeName are used.
		var availabilities = listEmployeeAvailability.Where(i => i.FullName == employeeName);

		if (availabilities.Count() > 0)
		{
			foreach (string day in listWeekDays)
			{
				// Matches a full day name to a code by containment: "monday" contains "mon", so a
				// MON record lands on Monday. Only the first match is used.
				var specificDay = availabilities.FirstOrDefault(e => day.ToLower().Contains(e.DOW.ToLower()));
				CustomButton btn = null;
				CustomPicker picker = null;
				TimePicker tpStartHr = null;
				TimePicker tpEndHr = null;

				switch (day)
				{
					case ("Monday"):
						{
							btn = btnMon;
							picker = pickerMon;
							tpStartHr = tpMonStartHr;
							tpEndHr = tpMonEndHr;
						}
						break;
					case ("Tuesday"):
						{
							btn = btnTue;
							picker = pickerTue;
							tpStartHr = tpTueStartHr;
							tpEndHr = tpTueEndHr;
						}
						break;
					case ("Wednesday"):
						{
							btn = btnWed;
							picker = pickerWed;
							tpStartHr = tpWedStartHr;
							tpEndHr = tpWedEndHr;
						}
						break;
					case ("Thursday"):
						{
							btn = btnThu;
							picker = pickerThu;
							tpStartHr = tpThuStartHr;
							tpEndHr = tpThuEndHr;
						}
						break;
					case ("Friday"):
						{
							btn = btnFri;
							picker = pickerFri;
							tpStartHr = tpFriStartHr;
							tpEndHr = tpFriEndHr;
						}
						break;
					case ("Saturday"):
						{
							btn = btnSat;
							picker = pickerSat;
							tpStartHr = tpSatStartHr;
							tpEndHr = tpSatEndHr;
						}
						break;

					case ("Sunday"):
						{
							btn = btnSun;
							picker = pickerSun;
							tpStartHr = tpSunStartHr;
							tpEndHr = tpSunEndHr;
						}
						break;
				}

				if (specificDay != null)
				{
					var startTime = new TimeSpan(specificDay.StartHour, specificDay.StartMinute, 0);
					var endTime = new TimeSpan(specificDay.EndHour, specificDay.EndMinute, 0);

					if (specificDay.Available == "N")
					{
						SetNotAvailableTime(btn, picker, tpStartHr, tpEndHr, startTime, endTime);
					}
					else if (specificDay.Available == "Y")
					{
						SetAvailableTime(btn, picker, tpStartHr, tpEndHr, startTime, endTime);
					}
				}
				else
				{
					// No record for this day, so it shows available all day, 00:00 to 23:59.
					picker.SelectedItem = "Available";
					picker.SelectedIndex = picker.Items.IndexOf("Available");
					btn.Text = "Available";
					tpStartHr.Time = new TimeSpan(0, 0, 0);
					tpEndHr.Time = new TimeSpan(23, 59, 0);
				}
			}
		}
		else
		{
			#region Set default
			// No records for the employee, so every day gets the same all-day default.
			pickerMon.SelectedIndex = pickerMon.Items.IndexOf("Available");
			pickerTue.SelectedIndex = pickerTue.Items.IndexOf("Available");
			pickerWed.SelectedIndex = pickerWed.Items.IndexOf("Available");
			pickerThu.SelectedIndex = pickerThu.Items.IndexOf("Available");
			pickerFri.SelectedIndex = pickerFri.Items.IndexOf("Available");
			pickerSat.SelectedIndex = pickerSat.Items.IndexOf("Available");
			pickerSun.SelectedIndex = pickerSun.Items.IndexOf("Available");

			btnMon.Text = btnTue.Text = btnWed.Text = btnThu.Text = btnFri.Text = btnSat.Text = btnSun.Text = "Available";
			tpMonStartHr.Time = tpTueStartHr.Time = tpWedStartHr.Time = tpThuStartHr.Time = tpFriStartHr.Time = tpSatStartHr.Time = tpSunStartHr.Time = new TimeSpan(0, 0, 0);
			tpMonEndHr.Time = tpTueEndHr.Time = tpWedEndHr.Time = tpThuEndHr.Time = tpFriEndHr.Time = tpSatEndHr.Time = tpSunEndHr.Time = new TimeSpan(23, 59, 0);
			#endregion
		}

		// Setting the pickers above can run Picker_SelectedIndexChanged, which sets isTimeChanged,
		// so the flag is cleared once the display values are in place.
		isTimeChanged = false;
	}

	private void SetNotAvailableTime(Button btn, CustomPicker picker, TimePicker tpStartHr, TimePicker tpEndHr, TimeSpan startTime, TimeSpan endTime)
	{
		// Shows the day as unavailable with the given times. If the picker has no "Unavailable"
		// item, IndexOf returns -1 and the selection is cleared.
		tpStartHr.Time = startTime;
		tpEndHr.Time = endTime;
		picker.SelectedItem = "Unavailable";
		picker.SelectedIndex = picker.Items.IndexOf("Unavailable");
		btn.Text = "Unavailable";
	}

	/// <summary>
	/// Chooses the picker item for an available day: all day, a preset from listAvailabilityFill
	/// whose start and end strings equal the times, or plain Available.
	/// </summary>
	private void SetAvailableTime(Button btn, Picker picker, TimePicker tpStart, TimePicker tpEnd, TimeSpan startTime, TimeSpan endTime)
	{
		// Check if the range covers the whole day
		if (startTime.ToString("hh':'mm':'ss") == "00:00:00" && (endTime.ToString("hh':'mm':'ss") == "23:59:00" || endTime.ToString("hh':'mm':'ss") == "00:00:00"))
		{
			picker.SelectedItem = "Available";
			picker.SelectedIndex = picker.Items.IndexOf("Available");
			btn.Text = "Available";
		}
		else
		{
			int index = -1;

			for (int i = 0; i < picker.Items.Count; i++)
			{
				if (picker.Items[i] != "Unavailable")
				{
					// A preset matches when its Description equals the item text and its StartTime
					// and EndTime strings equal the formatted times; for example, 09:00:00 and
					// 17:00:00 for a 09:00-17:00 day.
					var availability = listAvailabilityFill.FirstOrDefault(fill => fill.Description == picker.Items[i]);
					if (availability != null && startTime.ToString("hh':'mm':'ss") == availability.StartTime && endTime.ToString("hh':'mm':'ss") == availability.EndTime)
					{
						index = i; break;
					}
				}
			}

			if (index > -1)
			{
				picker.SelectedIndex = index;
				btn.Text = "Available";
			}
			else //Set Custom Time Available
			{
				picker.SelectedItem = "Available";
				picker.SelectedIndex = picker.Items.IndexOf("Available");
				btn.Text = "Available";
			}
		}

		// Times are applied after the selection, so the record's times remain even if the
		// selection change wrote a preset's times into the pickers.
		tpStart.Time = startTime;
		tpEnd.Time = endTime;
	}

	private async Task getAvailabilityFillList()
	{
		var result = await ServiceController.GetAvailabilityFillList<List<AvailabilityFillModel>>(this, App.scheduleListGlobal[0].CompanyID, UnitID, EmployeeID);
		if (result.IsOK)
		{
			listAvailabilityFill = result.Result;

			// All seven pickers share one list instance as ItemsSource.
			pickerMon.ItemsSource = pickerTue.ItemsSource = pickerWed.ItemsSource = pickerThu.ItemsSource = pickerFri.ItemsSource = pickerSat.ItemsSource = pickerSun.ItemsSource = listAvailabilityFill;

			SetTime(pickerMon, tpMonStartHr, tpMonEndHr);
			SetTime(pickerTue, tpTueStartHr, tpTueEndHr);
			SetTime(pickerWed, tpWedStartHr, tpWedEndHr);
			SetTime(pickerThu, tpThuStartHr, tpThuEndHr);
			SetTime(pickerFri, tpFriStartHr, tpFriEndHr);
			SetTime(pickerSat, tpSatStartHr, tpSatEndHr);
			SetTime(pickerSun, tpSunStartHr, tpSunEndHr);
		}
		else
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Shows each preset by Description and binds the time pickers' Time to StartTime and EndTime,
	/// with the picker's item list as the binding context.
	/// </summary>
	private void SetTime(Picker picker, TimePicker tpStart, TimePicker tpEnd)
	{
		picker.ItemDisplayBinding = new Binding("Description");
		tpStart.BindingContext = picker.ItemsSource;
		tpStart.SetBinding(TimePicker.TimeProperty, "StartTime");
		tpEnd.BindingContext = picker.ItemsSource;
		tpEnd.SetBinding(TimePicker.TimeProperty, "EndTime");
	}

	private void Picker_SelectedIndexChanged(object sender, EventArgs e)
	{
		CustomPicker picker = (CustomPicker)sender;
		// Index -1 means no selection and is ignored.
		if (picker.SelectedIndex > -1)
		{
			// The as cast returns null for items of another type, and those items are skipped.
			AvailabilityFillModel model = picker.ItemsSource[picker.SelectedIndex] as AvailabilityFillModel;
			if (model != null)
			{
				switch (picker.Title)
				{
					case ("Monday"):
						{
							// Any Description containing Unavailable marks the day red; every
							// other preset marks it green.
							if (model.Description.Contains("Unavailable"))
							{
								btnMon.Text = "Unavailable";
								btnMon.BackgroundColor = CustomColor.red_300.ToFormsColor();

							}
							else
							{
								btnMon.Text = "Available";
								btnMon.BackgroundColor = CustomColor.green_400.ToFormsColor();
							}

							// Preset times are strings parsed with TimeSpan.Parse; for example,
							// "09:00:00" gives 9 hours.
							tpMonStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpMonEndHr.Time = TimeSpan.Parse(model.EndTime);
							// Only the Monday branch hides its picker after a choice.
							pickerMon.IsVisible = false;
						}
						break;
					case ("Tuesday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnTue.Text = "Unavailable";
								btnTue.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnTue.Text = "Available";
								btnTue.BackgroundColor = CustomColor.green_400.ToFormsColor();
							}

							tpTueStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpTueEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
					case ("Wednesday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnWed.Text = "Unavailable";
								btnWed.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnWed.Text = "Available";
								btnWed.BackgroundColor = CustomColor.green_400.ToFormsColor();

							}
							tpWedStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpWedEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
					case ("Thursday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnThu.Text = "Unavailable";
								btnThu.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnThu.Text = "Available";
								btnThu.BackgroundColor = CustomColor.green_400.ToFormsColor();
							}

							tpThuStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpThuEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
					case ("Friday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnFri.Text = "Unavailable";
								btnFri.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnFri.Text = "Available";
								btnFri.BackgroundColor = CustomColor.green_400.ToFormsColor();
							}

							tpFriStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpFriEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
					case ("Saturday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnSat.Text = "Unavailable";
								btnSat.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnSat.Text = "Available";
								btnSat.BackgroundColor = CustomColor.green_400.ToFormsColor();
							}
							tpSatStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpSatEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
					case ("Sunday"):
						{
							if (model.Description.Contains("Unavailable"))
							{
								btnSun.Text = "Unavailable";
								btnSun.BackgroundColor = CustomColor.red_300.ToFormsColor();
							}
							else
							{
								btnSun.Text = "Available";
								btnSun.BackgroundColor = CustomColor.green_400.ToFormsColor();

							}
							tpSunStartHr.Time = TimeSpan.Parse(model.StartTime);
							tpSunEndHr.Time = TimeSpan.Parse(model.EndTime);
						}
						break;
				}

				// Any accepted selection counts as an edit.
				isTimeChanged = true;
			}
		}
	}

	/// <summary>
	/// Sets isTimeChanged by comparing availabilityGroup with the loaded snapshot for the same
	/// employee; called at the start of BtnSubmit_Clicked.
	/// </summary>
	private void CheckChanges()
	{
		// Matches on the first row's EmployeeID and FullName. availabilityGroup[0] is read for
		// each snapshot record, so the group must not be empty when the snapshot has records.
		var filteredList = listEmployeeAvailability.Where(i => i.EmployeeID == availabilityGroup[0].EmployeeID && i.FullName == availabilityGroup[0].FullName).ToList();
		if (filteredList != null)
		{
			if (filteredList.Count == 0)
			{
				// No saved rows: any row that is not a placeholder (Y, first hour to first hour,
				// e.g. 04:00-04:00), or a row count other than 7, means something changed.
				var defaultList = availabilityGroup.Where(i => i.Available != "Y" || i.StartTime != new TimeSpan(firstHourOfBusinessDay, 0, 0) || i.EndTime != new TimeSpan(firstHourOfBusinessDay, 0, 0)).ToList();
				if ((defaultList != null && defaultList.Count() > 0) || availabilityGroup.Count != 7)
				{
					isTimeChanged = true;
				}
				else
				{
					isTimeChanged = false;
				}
			}
			else if (filteredList.Count > 0)
			{
				// Sorting by SUN-to-SAT index lines the saved rows up in the same day order as
				// availabilityGroup.
				filteredList = filteredList.OrderBy(j => listShortWeekDays.IndexOf(j.DOW)).ToList();

				// The first pass picks candidate rows: a row that differs from some saved row of
				// its day, or a non-placeholder row on a day with no saved rows. If MON is saved
				// as 09:00-12:00 and 13:00-17:00, each unchanged row still differs from the other
				// saved row. The day therefore becomes a candidate and is settled in the pairwise
				// pass below.
				var changes = availabilityGroup.Where(ii => filteredList.Any(j => j.DOW == ii.DOW && (j.Available != ii.Available || j.StartTime != ii.StartTime || j.EndTime != ii.EndTime))
					|| (!filteredList.Any(j => j.DOW == ii.DOW) && (ii.Available != "Y" || ii.StartTime != new TimeSpan(firstHourOfBusinessDay, 0, 0) || ii.EndTime != new TimeSpan(firstHourOfBusinessDay, 0, 0)))).ToList();

				if (changes != null && changes.Count() > 0)
				{
					// This pass only ever sets the flag. If every candidate day matches pairwise,
					// isTimeChanged keeps its earlier value.
					foreach (string day in changes.Select(x => x.DOW).Distinct().ToList())
					{
						var recordsToCheck = availabilityGroup.Where(k => k.DOW == day).ToList();
						var originalRecords = filteredList.Where(l => l.DOW == day).ToList();

						if ((recordsToCheck != null && recordsToCheck.Count > 0) && originalRecords != null)
						{
							// A different number of records for the same day counts as a change.
							if (recordsToCheck.Count == originalRecords.Count)
							{
								// With equal counts, rows are compared pairwise in order; for
								// example, saved 09:00-12:00 against current 09:00-12:30 sets the
								// flag.
								for (var i = 0; i < recordsToCheck.Count; i++)
								{
									var modifiedRecord = recordsToCheck[i];
									var originalRecord = originalRecords[i];

									if (modifiedRecord.Available != originalRecord.Available || modifiedRecord.StartTime != originalRecord.StartTime || modifiedRecord.EndTime != originalRecord.EndTime)
									{
										isTimeChanged = true;
										break;
									}
								}
							}
							else
							{
								// A day with no saved rows has an empty originalRecords, so any
								// candidate row on that day lands here.
								isTimeChanged = true;
							}
						}
					}
				}
				else
				{
					isTimeChanged = false;
				}
			}
		}
	}

	private async void BtnSubmit_Clicked(object sender, EventArgs e)
	{
		// CheckChanges may clear a flag set by the pickers, or set it for edits made only through
		// the popups.
		CheckChanges();

		if (isTimeChanged)
		{

			// DisplayTime is computed by the model. Rows showing All Day are rewritten to the
			// fixed 04:00-03:59 before posting, regardless of firstHourOfBusinessDay.
			var fullDayList = availabilityGroup.Where(i => i.DisplayTime == "All Day").ToList();
			if (fullDayList != null && fullDayList.Count > 0)
			{
				foreach (var model in fullDayList)
				{
					model.StartTime = new TimeSpan(4, 0, 0);
					model.EndTime = new TimeSpan(3, 59, 0);
				}
			}

			// Posts the whole availabilityGroup, not only the changed days.
			var result = await ServiceController.PostEmployeeAvailability<bool>(this, availabilityGroup.ToList());
			if (result.IsOK == true && result.Result == true)
			{
				isTimeChanged = false;

				await DisplayAlert("Request Submitted", "Your availability change request has been submitted for manager approval.", "OK");

				if (Navigation.NavigationStack.Count > 0)
				{
					await Navigation.PopAsync();
				}

				listChanges.Clear();
			}
			else
			{
				// On failure the page is closed after the alert, and the edits are not kept.
				await DisplayAlert("Oops Something went wrong", "Please try again later", "OK");

				if (Navigation.NavigationStack.Count > 0)
				{
					await Navigation.PopAsync();
				}
			}

		}
		else
		{
			await DisplayAlert("Notice", "There are no changes to save.", "OK");
		}
	}

	/// <summary>
	/// Builds one record per day from the time pickers and day pickers, then posts listChanges.
	/// listChanges is cleared only on success.
	/// </summary>
	private async Task SaveChanges()
	{
		AddChanges(tpMonStartHr, tpMonEndHr);
		AddChanges(tpTueStartHr, tpTueEndHr);
		AddChanges(tpWedStartHr, tpWedEndHr);
		AddChanges(tpThuStartHr, tpThuEndHr);
		AddChanges(tpFriStartHr, tpFriEndHr);
		AddChanges(tpSatStartHr, tpSatEndHr);
		AddChanges(tpSunStartHr, tpSunEndHr);

		var result = await ServiceController.PostEmployeeAvailability<bool>(this, listChanges);
		if (result.IsOK == true && result.Result == true)
		{
			isTimeChanged = false;

			await DisplayAlert("Request Submitted", "Your availability change request has been submitted for manager approval.", "OK");

			listChanges.Clear();
		}
		else
		{
			await DisplayAlert("Oops Something went wrong", "Please try again later", "OK");

			if (Navigation.NavigationStack.Count > 0)
			{
				await Navigation.PopAsync();
			}
		}
	}

	private void AddChanges(TimePicker tpStartHr, TimePicker tpEndHr)
	{
		// DOW is the uppercased full day name, such as MONDAY, unlike the three-letter codes in
		// availabilityGroup. Hours and minutes come from the pickers' Time.
		var newModel = new EmployeeAvailabilityModel
		{
			CompanyID = App.scheduleListGlobal[0].CompanyID,
			UnitID = UnitID,
			EmployeeID = EmployeeID,
			StartHour = tpStartHr.Time.Hours,
			StartMinute = tpStartHr.Time.Minutes,
			EndHour = tpEndHr.Time.Hours,
			EndMinute = tpEndHr.Time.Minutes,
			DOW = tpStartHr.ClassId.ToUpper(),
			Comments = "",
		};

		// The start picker's ClassId picks the day picker whose selection decides Available.
		switch (tpStartHr.ClassId)
		{
			case ("Monday"):
				{
					SetAvailableValue(pickerMon, newModel);
				}
				break;
			case ("Tuesday"):
				{
					SetAvailableValue(pickerTue, newModel);
				}
				break;
			case ("Wednesday"):
				{
					SetAvailableValue(pickerWed, newModel);
				}
				break;
			case ("Thursday"):
				{
					SetAvailableValue(pickerThu, newModel);
				}
				break;
			case ("Friday"):
				{
					SetAvailableValue(pickerFri, newModel);
				}
				break;
			case ("Saturday"):
				{
					SetAvailableValue(pickerSat, newModel);
				}
				break;
			case ("Sunday"):
				{
					SetAvailableValue(pickerSun, newModel);
				}
				break;
		}

		listChanges.Add(newModel);
	}

	private async void ImgCancel_CLicked(object s, EventArgs e)
	{
		// Same discard logic as the Cancel button wired in the constructor.
		if (isTimeChanged == true)
		{
			var action = await DisplayAlert("Discard Changes?", "", "Yes", "No");

			if (action)
			{
				if (Navigation.NavigationStack.Count > 0)
				{
					await Navigation.PopAsync();

				}
			}
		}
		else if (Navigation.NavigationStack.Count > 0)
		{
			await Navigation.PopAsync();

		}
	}
}
