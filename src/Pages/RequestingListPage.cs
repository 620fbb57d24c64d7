/*
 * Shows one selected day of shift trading. The user sees their own shifts and the shifts other
 * people have posted, can post a shift or request or cancel a posted one, and can open break
 * details, the roster, request-to-work and chat. The constructor builds the layout and wires the
 * handlers. Each load runs through OnAppearing into GetData, which works out a two-week window,
 * takes schedules and posted shifts from the App-level lists when they are filled and otherwise
 * fetches them, then filters both down to currentDate. Changing the date and closing a page pushed
 * from here both end in a direct OnAppearing call, so the page reloads through the same path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Globalization;
using SymeRia.Services;
using SymeRia.Models;
using SymeRia.Helpers;
using SymeRia.Controls;
using Microsoft.AppCenter.Crashes;

namespace SymeRia.Pages
{
    public class RequestingListPage : ContentPage
    {
        /// <summary>
        /// Set at the start of GetData and cleared at its end; while it is set, OnAppearing only
        /// shows the indicator and leaves the data load to the call already running.
        /// </summary>
        bool isCallingAPI = false;
        bool isFirstTimeLoading = true;
        /// <summary>
        /// Holds the whole two-week list of posted shifts and is the same list object as
        /// App.availableShiftListGlobal; availableShiftGrouped holds just the entries for
        /// currentDate that the list view shows.
        /// </summary>
        List<AvailableShiftModel> availableShiftModelList;
        ObservableCollection<AvailableShiftModel> availableShiftGrouped;
        /// <summary>
        /// Every filter in this page compares against the date part only, so the time of day
        /// carried in from DateTime.Now does not affect which entries are shown.
        /// </summary>
        DateTime currentDate;
        /// <summary>
        /// Holds the user's schedule for the whole window; the flags on its first entry decide
        /// whether the two bottom buttons may open their pages.
        /// </summary>
        List<ScheduleModel> scheduleModelList;
        ObservableCollection<ScheduleModel> schedulesGrouped;
        ToolbarItem tbiChat;
        ToolbarItem tbiHelp;
        CustomActivityIndicator ai;
        PostRequestListView availableShiftListView, scheduleListView;
        Label lblNotAvailable;
        CenteredDatePicker dpDate;
        CustomButton btnRoster;
        CustomButton btnRequestToWork;

        public RequestingListPage()
        {
            // Goes into the same grid cell as the page content, so while a load runs it shows on
            // top of the content.
            ai = new CustomActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor()
            };

            // Made visible by populateAvailableData when the list of posted shifts is null or
            // empty, or has nothing on the selected day.
            lblNotAvailable = new Label
            {
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 0),
                Text = "No posted shifts",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false
            };

            dpDate = new CenteredDatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "ddd, MMM dd"
            };

            btnRoster = new CustomButton
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Others' Schedules",
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(255, 255, 255),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            };

            btnRequestToWork = new CustomButton
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Request To Work",
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(255, 255, 255),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            };

            Title = "Trade Shifts";
            IconImageSource = "shift.png";

            // Runs before the DateSelected handler is attached further down, so setting the
            // picker's first date here does not start a load; OnAppearing does that when the page
            // is shown.
            SetDate(DateTime.Now);

            schedulesGrouped = new ObservableCollection<ScheduleModel>();
            // Its HeightRequest is not fixed here; populateScheduleData sets it on each load from
            // the number of rows and whether they carry comments or break details.
            scheduleListView = new PostRequestListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = schedulesGrouped,
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            scheduleListView.ItemTapped += ScheduleListView_ItemTapped;
            scheduleListView.lblMyShiftBreakDetailTapped += ScheduleListView_lblDetailTapped;

            availableShiftGrouped = new ObservableCollection<AvailableShiftModel>();
            availableShiftListView = new PostRequestListView
            {
                ItemsSource = availableShiftGrouped,
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Microsoft.Maui.Graphics.Color.FromRgb(255, 255, 255),

            };
            availableShiftListView.ItemTapped += availableShiftListView_ItemTapped;
            // Replaces the white separator colour set in the initializer just above.
            availableShiftListView.SeparatorColor = Microsoft.Maui.Graphics.Color.FromRgba(150, 0, 0, 0);

            availableShiftListView.lblAvailableShiftBreakDetailTapped += AvailableShiftListView_lblDetailTapped;

            var horizontalScheduleHeader = new StackLayout
            {
                Spacing = 4f,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new ContentView()
                    {
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                        Padding = new Thickness(12, 1, 16, 1),
                        Content = new Label()
                        {
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Text = "My Shifts",
                            TextColor = CustomColor.blue_800.ToFormsColor(),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                        }
                    },
                    scheduleListView,
                }
            };

            var horizontalAvailableShiftHeader = new StackLayout
            {
                Spacing = 0f,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new ContentView()
                    {
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                        Padding = new Thickness(12, 0, 16, 0),
                        Content = new Label()
                        {
                            Text = "Posted Shifts",
                            TextColor = CustomColor.blue_800.ToFormsColor(),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            VerticalOptions = LayoutOptions.StartAndExpand
                        }
                    },
                    availableShiftListView,
                    lblNotAvailable,
                }
            };

            // Reloads for the picked day by calling OnAppearing directly, since no page navigation
            // takes place.
            dpDate.DateSelected += (s, e) =>
            {
                SetDate(dpDate.Date);
                OnAppearing();
            };

            var btnPreviousDay = new Button
            {
                BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Microsoft.Maui.Graphics.Colors.Black,
                Text = "<",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            // SetDate writes the picker's date, which also raises DateSelected and starts a load,
            // so one click can produce two OnAppearing calls; isCallingAPI makes the later call
            // skip loading while the earlier one is still running.
            btnPreviousDay.Clicked += (s, e) =>
            {
                SetDate(currentDate.AddDays(-1));
                OnAppearing();
            };

            var btnNextDay = new Button
            {
                BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
                TextColor = Microsoft.Maui.Graphics.Colors.Black,
                Text = ">",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            btnNextDay.Clicked += (s, e) =>
            {
                SetDate(currentDate.AddDays(1));
                OnAppearing();
            };

            // Two equal star columns hold the two action buttons; this grid sits in the
            // auto-height bottom row of contentGrid, so the buttons stay below the lists.
            var mainLayout = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = App.PagePadding,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            mainLayout.Add(btnRoster, 0, 0);
            mainLayout.Add(btnRequestToWork, 1, 0);
            // Each button asks for 40% of the device width, so the two together leave some width
            // for padding and spacing.
            btnRoster.WidthRequest = App.DeviceWidth * 0.4;
            btnRequestToWork.WidthRequest = App.DeviceWidth * 0.4;
            btnRequestToWork.Clicked += BtnRequestToWork_Clicked;
            btnRoster.Clicked += BtnRoster_Clicked;

            var dateLayout = new StackLayout
            {
                Padding = new Thickness(4),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { btnPreviousDay, dpDate, btnNextDay }
            };

            // Row 0 takes the remaining height for the date bar and both lists; row 1 sizes itself
            // to the buttons.
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }
                }
            };
            contentGrid.Add(new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    dateLayout,
                    horizontalScheduleHeader,
                    horizontalAvailableShiftHeader,
                }
            }, 0, 0);
            // Added after the content stack in the same cell, so the indicator is drawn on top of
            // it.
            contentGrid.Add(ai, 0, 0);
            contentGrid.Add(mainLayout, 0, 1);

            Content = contentGrid;
        }

        /// <summary>
        /// BreakDetailPage takes a ScheduleModel, so the five break slots of the posted shift are
        /// copied field by field into a new one; all other fields keep their defaults.
        /// </summary>
        private void AvailableShiftListView_lblDetailTapped(AvailableShiftModel model)
        {
            var selectedModel = new ScheduleModel()
            {
                Break1Length = model.Break1Length,
                Break1StartMinute = model.Break1StartMinute,
                Break1EndMinute = model.Break1EndMinute,
                Break1IsPaid = model.Break1IsPaid,
                Break2Length = model.Break2Length,
                Break2StartMinute = model.Break2StartMinute,
                Break2EndMinute = model.Break2EndMinute,
                Break2IsPaid = model.Break2IsPaid,
                Break3Length = model.Break3Length,
                Break3StartMinute = model.Break3StartMinute,
                Break3EndMinute = model.Break3EndMinute,
                Break3IsPaid = model.Break3IsPaid,
                Break4Length = model.Break4Length,
                Break4StartMinute = model.Break4StartMinute,
                Break4EndMinute = model.Break4EndMinute,
                Break4IsPaid = model.Break4IsPaid,
                Break5Length = model.Break5Length,
                Break5StartMinute = model.Break5StartMinute,
                Break5EndMinute = model.Break5EndMinute,
                Break5IsPaid = model.Break5IsPaid,
            };

            ShowBreakPage(selectedModel);
        }

        private void ScheduleListView_lblDetailTapped(ScheduleModel model)
        {
            ShowBreakPage(model);
        }

        /// <summary>
        /// Pushes the break details as a Mopups popup that a tap on the background does not close;
        /// its OK button pops the top popup only when the popup stack has one.
        /// </summary>
        private async void ShowBreakPage(ScheduleModel model)
        {
            var breakDetailPage = new BreakDetailPage(model);
            breakDetailPage.CloseWhenBackgroundIsClicked = false;
            breakDetailPage.BtnOKClicked += async () =>
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Any())
                {
                    await Mopups.Services.MopupService.Instance.PopAsync();
                }
            };

            await Mopups.Services.MopupService.Instance.PushAsync(breakDetailPage);
        }

        /// <summary>
        /// With no schedules loaded the tap does nothing. Otherwise the first entry's
        /// DisableViewOtherSchedules decides between a notice and the roster. The roster opens for
        /// the first entry whose company, unit and employee IDs are all non-zero, with the current
        /// day.
        /// </summary>
        async void BtnRoster_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (scheduleModelList != null && scheduleModelList.Count > 0)
                {
                    if (scheduleModelList[0].DisableViewOtherSchedules)
                    {
                        await DisplayAlert("Notice", "View others' schedules has been disabled by your manager.", "OK");
                    }
                    else
                    {
                        // If every entry has a zero among these three IDs, info is null and no
                        // page opens.
                        var info = scheduleModelList.FirstOrDefault(i => i.CompanyID != 0 && i.UnitID != 0 && i.EmployeeID != 0);

                        if (info != null)
                        {
                            await Navigation.PushAsync(new RosterPage(info, currentDate));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported through Crashes.TrackError, tagged with identifiers from
                // the first cached schedule entry and the device, only when that cached list has
                // entries; otherwise nothing is recorded.
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    var itemToLogCompanyId = App.scheduleListGlobal[0].CompanyID.ToString();
                    var itemToLogUnitId = App.scheduleListGlobal[0].UnitID.ToString();
                    var itemToLogEmployeeId = App.scheduleListGlobal[0].EmployeeID.ToString();
                    var itemToLogCellPhone = App.scheduleListGlobal[0].CellPhone.ToString();
                    var deviceModel = App.DeviceModel;
                    var deviceId = App.DeviceID;

                    if (ex != null)
                        Crashes.TrackError(ex, new Dictionary<string, string> {
                {  "Function", "BtnRoster_Clicked" },
                { "Where", "requestinglistpage.cs" },
                { "Issue", "Exception when BtnRoster_Clicked" },
                { "CompanyID", itemToLogCompanyId },
                { "UnitID", itemToLogUnitId },
                { "EmployeeID", itemToLogEmployeeId },
                { "CellPhone", itemToLogCellPhone },
                { "DeviceModel", deviceModel },
                { "DeviceID", deviceId }
            });
                }
            }
        }

        /// <summary>
        /// Like the roster button, this is gated by the first schedule entry's flag, here
        /// DisableRequestToWork, and passes currentDate to the opened page; errors are reported in
        /// the same way.
        /// </summary>
        async void BtnRequestToWork_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (scheduleModelList != null && scheduleModelList.Count > 0)
                {
                    if (scheduleModelList[0].DisableRequestToWork)
                    {
                        await DisplayAlert("Notice", "Requests To Work have been disabled by your manager.", "OK");
                    }
                    else
                    {
                        if (scheduleModelList.Count > 0)
                        {
                            await Navigation.PushAsync(new RequestToWorkPage(currentDate));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    var itemToLogCompanyId = App.scheduleListGlobal[0].CompanyID.ToString();
                    var itemToLogUnitId = App.scheduleListGlobal[0].UnitID.ToString();
                    var itemToLogEmployeeId = App.scheduleListGlobal[0].EmployeeID.ToString();
                    var itemToLogCellPhone = App.scheduleListGlobal[0].CellPhone.ToString();
                    var deviceModel = App.DeviceModel;
                    var deviceId = App.DeviceID;

                    if (ex != null)
                        Crashes.TrackError(ex, new Dictionary<string, string> {
                {  "Function", "BtnRequestToWork_Clicked" },
                { "Where", "requestinglistpage.cs" },
                { "Issue", "Exception when BtnRequestToWork_Clicked" },
                { "CompanyID", itemToLogCompanyId },
                { "UnitID", itemToLogUnitId },
                { "EmployeeID", itemToLogEmployeeId },
                { "CellPhone", itemToLogCellPhone },
                { "DeviceModel", deviceModel },
                { "DeviceID", deviceId }
            });
                }
            }
        }

        /// <summary>
        /// The chained assignment gives the picker and currentDate the same value, so the two
        /// cannot drift apart; date changes in this page go through here.
        /// </summary>
        public void SetDate(DateTime inputDate)
        {
            currentDate = dpDate.Date = inputDate;
        }

        /// <summary>
        /// Also called directly by date changes and by closing child pages to force a reload. The
        /// indicator is turned on at the top, but only the call that runs GetData turns it off.
        /// </summary>
        protected override async void OnAppearing()
        {
            ai.IsVisible = true;

            #region Call APIs to get data

            if (!isCallingAPI)
            {
                await GetData();
                ai.IsVisible = false;
            }
            #endregion
        }

        /// <summary>
        /// The window runs from the first day of the current business week through 13 days later,
        /// which makes two full weeks: if the week starts on day 1, the window ends on day 14. The
        /// week start comes from App.firstDateOfWeek unless that still holds DateTime.MinValue, in
        /// which case the service is asked.
        /// </summary>
        private async Task GetData()
        {
            isCallingAPI = true;

            DateTime firstDateOfCurrentWeek;
            if (App.firstDateOfWeek != DateTime.MinValue)
            {
                firstDateOfCurrentWeek = App.firstDateOfWeek;
            }
            else
            {
                firstDateOfCurrentWeek = await getFirstDateofWeek();
            }
            DateTime lastDateOfNextWeek = firstDateOfCurrentWeek.AddDays(13);

            // A non-empty cached schedule list is reused whatever day is selected; only an empty
            // or missing cache leads to a fetch, which also fills the cache.
            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
            {
                scheduleModelList = App.scheduleListGlobal;
            }
            else
            {
                await getEmployeeSchedule(firstDateOfCurrentWeek, lastDateOfNextWeek);
            }

            // Schedules are laid out before the posted shifts are checked, so scheduleModelList is
            // never null by the time the posted-shift step runs.
            await populateScheduleData();

            // A non-null cached list, even an empty one, is reused unless App.IsShiftChanged is
            // set, for example after a request was cancelled; the flag is cleared once the fetch
            // attempt has run.
            if (App.availableShiftListGlobal != null && App.availableShiftListGlobal.Count >= 0 && !App.IsShiftChanged)
            {
                availableShiftModelList = App.availableShiftListGlobal;
            }
            else
            {
                await getAvailableShift(firstDateOfCurrentWeek, lastDateOfNextWeek);
                App.IsShiftChanged = false;
            }

            populateAvailableData(firstDateOfCurrentWeek, lastDateOfNextWeek);

            isCallingAPI = false;
        }

        /// <summary>
        /// Sends today's date as MM-dd-yyyy in the invariant culture, so the format does not depend
        /// on device settings. On failure it shows an alert and returns default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        async Task<DateTime> getFirstDateofWeek()
        {
            DateTime result = new DateTime();
            var serviceResult = await ServiceController.GetFirstDateOfBusinessWeek<DateTime>(this, DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
            if (serviceResult.IsOK)
            {
                result = serviceResult.Result;
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Error getting the first day of week. Please try again later", "OK");
            }

            return result;
        }

        /// <summary>
        /// On success it updates both the page's list and App.scheduleListGlobal; on failure both
        /// stay as they were and no alert is shown.
        /// </summary>
        async Task getEmployeeSchedule(DateTime firstDateOfCurrentWeek, DateTime lastDateOfNextWeek)
        {
            var serviceResult = await ServiceController.GetEmployeeSchedule<List<ScheduleModel>>(this,
                                                  firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
            if (serviceResult.IsOK)
            {
                scheduleModelList = serviceResult.Result;
                App.scheduleListGlobal = scheduleModelList;
            }
        }

        /// <summary>
        /// The day's rows come out three ways. With no entries for the day, one blank ScheduleModel
        /// stands in for a row. With entries but none working, one non-working entry starting and
        /// ending at midnight of currentDate is shown. Otherwise every working entry is added. When
        /// the whole schedule list is empty, the list is only cleared and the toolbar is left as it
        /// was.
        /// </summary>
        async Task populateScheduleData()
        {
            schedulesGrouped.Clear();

            // Replacing null with an empty list lets the button handlers and later loads rely on
            // Count without a null check.
            if (scheduleModelList == null)
                scheduleModelList = new List<ScheduleModel>();

            if (scheduleModelList != null && scheduleModelList.Count > 0)
            {
                List<ScheduleModel> filteredScheduleList = scheduleModelList.FindAll(s => s.BusinessDate.Date == currentDate.Date);
                // Base row height is 100 on tablets and 80 elsewhere.
                int maxHeightMyShift = (Device.Idiom == TargetIdiom.Tablet) ? 100 : 80;

                if (filteredScheduleList.Count == 0)
                {

                    schedulesGrouped.Add(new ScheduleModel());

                }
                else
                {
                    if (filteredScheduleList.Any(s => s.IsWorking) == true)
                    {
                        foreach (var shift in filteredScheduleList.Where(s => s.IsWorking).ToList())
                        {
                            schedulesGrouped.Add(shift);
                        }

                        //check break detail
                        if (filteredScheduleList.FirstOrDefault(i => !string.IsNullOrEmpty(i.Comments) || !string.IsNullOrEmpty(i.BreakDetail)) != null)
                        {
                            maxHeightMyShift = (Device.Idiom == TargetIdiom.Tablet) ? 230 : 180;
                        };
                    }
                    else
                    {
                        schedulesGrouped.Add(new ScheduleModel()
                        {
                            BusinessDate = currentDate.Date,
                            StartTime = currentDate.Date,
                            EndTime = currentDate.Date,
                            IsWorking = false
                        });
                    }
                }

                // For example, on a phone with two working shifts where one has comments: 180 × 2
                // = 360.
                scheduleListView.HeightRequest = maxHeightMyShift * schedulesGrouped.Count;

                #region Chat

                // Because the toolbar is cleared first, the Contains checks below find nothing,
                // and the items are created anew on each load.
                ToolbarItems.Clear();
                bool allowChat = false;
                // Chat shows when any entry in the two-week list allows it, not only entries on
                // the selected day.
                if (scheduleModelList.FirstOrDefault(i => i.AllowChat) != null)
                {
                    allowChat = true;
                }

                if (allowChat)
                {
                    if (!ToolbarItems.Contains(tbiChat))
                    {
                        tbiChat = new ToolbarItem("Chat", "chat.png", async () =>
                        {
                            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                            {
                                // Anonymous types compare by value, so Distinct leaves one entry
                                // per unit ID, name and chat flag combination.
                                var listUnit = App.scheduleListGlobal.Select(i => new { unitId = i.UnitID, unitName = i.UnitName, allowChat = i.AllowChat }).Distinct();
                                if (listUnit.Count() > 1) //if employee is working for multiple shift
                                {
                                    // The unit picker appears only when units differ in their chat
                                    // setting. For example, unit A with chat on and unit B with
                                    // chat off brings up the sheet, and picking B shows the
                                    // disabled notice; when every unit allows chat, chat opens
                                    // directly.
                                    if (listUnit.Select(i => i.allowChat).Distinct().Count() > 1)
                                    {
                                        var selectedUnitName = await DisplayActionSheet("Select a unit to open chat", "Cancel", null, listUnit.Select(i => i.unitName).Distinct().ToArray());

                                        if (selectedUnitName != "Cancel")
                                        {
                                            var selectedUnit = listUnit.FirstOrDefault(i => i.unitName == selectedUnitName);
                                            if (selectedUnit != null)
                                            {
                                                if (selectedUnit.allowChat)
                                                {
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

                        }, ToolbarItemOrder.Primary, 0);

                        ToolbarItems.Add(tbiChat);
                    }

                    if (!ToolbarItems.Contains(tbiHelp))
                    {
                        tbiHelp = new ToolbarItem("Info", "help.png", () =>
                        {
                            Navigation.PushAsync(new TutorialPage("HomePage"));
                        }, ToolbarItemOrder.Primary, 0);

                        ToolbarItems.Add(tbiHelp);
                    }

                    // The unread count is looked up by the first cached entry's phone number and
                    // employee name; a positive count switches to the icon with the message
                    // marker.
                    if (App.scheduleListGlobal != null)
                    {
                        if (await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName) > 0) //has unread message
                        {
                            tbiChat.IconImageSource = "chathasmessage.png";
                        }
                        else
                        {
                            tbiChat.IconImageSource = "chat.png";
                        }
                    }
                }
                else
                {
                    // Without chat, only the help item is put on the toolbar.
                    if (!ToolbarItems.Contains(tbiHelp))
                    {
                        tbiHelp = new ToolbarItem("Info", "help.png", () =>
                        {
                            Navigation.PushAsync(new TutorialPage("HomePage"));
                        }, ToolbarItemOrder.Primary, 0);

                        ToolbarItems.Add(tbiHelp);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Passes the whole cached schedule list to the chat page. When it closes, the icon goes
        /// back to plain only if the unread count is now zero; it is never set to the marked icon
        /// there.
        /// </summary>
        async Task openChatPage()
        {
            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
            {
                WebChatPage chatPage = new WebChatPage(App.scheduleListGlobal);

                chatPage.Disappearing += async (se, ev) =>
                {
                    if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                    {
                        if (await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName) == 0)
                        {
                            tbiChat.IconImageSource = "chat.png";
                        }
                    }
                };

                await Navigation.PushAsync(chatPage);
            }
        }

        /// <summary>
        /// Uses the same MM-dd-yyyy invariant format for the window as the schedule fetch; on
        /// success it also replaces App.availableShiftListGlobal, and on failure both lists stay as
        /// they were.
        /// </summary>
        async Task getAvailableShift(DateTime firstDateOfCurrentWeek, DateTime lastDateOfNextWeek)
        {
            var serviceResult = await ServiceController.GetAvailableShift<List<AvailableShiftModel>>(this,
                                                  firstDateOfCurrentWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfNextWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
            if (serviceResult.IsOK)
            {
                availableShiftModelList = serviceResult.Result;
                App.availableShiftListGlobal = availableShiftModelList;
            }
        }

        /// <summary>
        /// The entries are the same objects held in App.availableShiftListGlobal, so the fields set
        /// here are written onto the cached entries too.
        /// </summary>
        void populateAvailableData(DateTime firstDateOfCurrentWeek, DateTime lastDateOfNextWeek)
        {
            availableShiftGrouped.Clear();
            if (availableShiftModelList != null && availableShiftModelList.Count > 0)
            {
                List<AvailableShiftModel> filteredAvailableShiftModelList = availableShiftModelList.FindAll(s => s.BusinessDate.Date == currentDate.Date);

                if (filteredAvailableShiftModelList.Count > 0)
                {
                    foreach (var shift in filteredAvailableShiftModelList)
                    {
                        // A DateRequested still at DateTime.MinValue means no request was made, so
                        // the status is Available; any other value gives Pending.
                        if (shift.DateRequested == DateTime.MinValue)
                            shift.ShiftStatus = "Available";
                        else
                            shift.ShiftStatus = "Pending";

                        // Uses the current culture's short time pattern, for example "9:00 AM to
                        // 5:00 PM" under en-US.
                        shift.DisplayTime = string.Format("{0} to {1}", shift.StartTime.ToString("t"), shift.EndTime.ToString("t"));
                        // Stamps each shift with the two-week window it was loaded for, so the
                        // page opened from it receives the range along with the shift.
                        shift.FromDate = firstDateOfCurrentWeek;
                        shift.ToDate = lastDateOfNextWeek;

                        availableShiftGrouped.Add(shift);
                    }

                    lblNotAvailable.IsVisible = false;
                }
                else
                {
                    lblNotAvailable.IsVisible = true;
                }
            }
            else
            {
                lblNotAvailable.IsVisible = true;
            }
        }

        /// <summary>
        /// Apart from the disabled case, the server decides the flow. HasPosted opens the
        /// requesting page for the user's own posted shift. HasRequested offers to cancel the
        /// request. Any other answer opens the normal request page. A failed check does nothing.
        /// </summary>
        async void availableShiftListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as AvailableShiftModel;
            if (item.DisableShiftTrade)
            {
                await DisplayAlert("Notice", "Trading Shifts has been disabled by your manager.", "OK");
            }
            else
            {
                var serviceResult = await ServiceController.PostCheckAvailableShift<string>(this, item);
                if (serviceResult.IsOK)
                {
                    // Double quotes are stripped so a reply sent as a quoted string, such as
                    // "\"HasPosted\"", compares equal to the plain word.
                    string checkResult = serviceResult.Result.Replace("\"", "");

                    if (checkResult == "HasPosted")
                    {
                        await ShowRequestingPage(item, true);
                    }
                    else if (checkResult == "HasRequested")
                    {
                        if (await DisplayAlert("Cancel Request", "You have already requested this shift. Do you want to cancel your request?", "Yes", "No"))
                        {
                            var serviceResult2 = await ServiceController.PostCancelShiftRequest<string>(this, item);
                            if (serviceResult2.IsOK)
                            {
                                // Setting the flag makes the next GetData refetch posted shifts
                                // instead of reusing the cached list, so the cancelled request
                                // shows up.
                                App.IsShiftChanged = true;
                                await DisplayAlert("Notice", "Your request for this shift has been canceled", "OK");
                                OnAppearing();
                            }
                        }
                    }
                    else
                    {
                        await ShowRequestingPage(item, false);
                    }
                }
            }
        }

        /// <summary>
        /// The list is disabled while the page is pushed so repeated taps cannot open it twice. The
        /// parent RootPage's title reads "Back" while the requesting page is open and is set back,
        /// with a reload, when that page disappears.
        /// </summary>
        private async Task ShowRequestingPage(AvailableShiftModel item, bool isRequestingOwnShift)
        {
            availableShiftListView.IsEnabled = false;

            RootPage rootPage = (RootPage)this.Parent;
            rootPage.Title = "Back";

            RequestingPage page = new RequestingPage(item, isRequestingOwnShift);
            page.Disappearing += (s, ev) =>
            {
                rootPage.Title = "ZENMEREXOnline Scheduling";
                OnAppearing();
            };

            await Navigation.PushAsync(page);

            availableShiftListView.IsEnabled = true;
        }

        /// <summary>
        /// diff is the culture's first day minus the date's weekday; a positive result has 7 taken
        /// off so the answer is never a later day. For example, with Monday first and a Sunday
        /// date, diff is 1 - 0 = 1, then -6, giving the previous Monday. With Sunday first and a
        /// Wednesday date, diff is -3. The time of day is kept.
        /// </summary>
        public static DateTime getFirstDateOfWeek(DateTime date)
        {
            int diff = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - date.DayOfWeek;
            if (diff > 0)
                diff -= 7;
            return date.AddDays(diff);
        }

        /// <summary>
        /// The checks run in order: trading disabled, then a real working shift (not Request Off
        /// and not OFF), which may be posted only from today onward and only once. Request Off and
        /// OFF entries get their own notices, and any other non-working row does nothing.
        /// </summary>
        async void ScheduleListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ScheduleModel;
            if (item.DisableShiftTrade)
            {
                await DisplayAlert("Notice", "Trading Shifts has been disabled by your manager.", "OK");
            }
            else if (item.IsWorking && item.JobName != "Request Off" && item.DisplayTime != "OFF")
            {
                // Comparing date parts lets the user post a shift later today even if it has
                // already started.
                if (item.BusinessDate.Date >= DateTime.Today.Date)
                {
                    if (item.ShiftStatus == "Posted")
                    {
                        await DisplayAlert("Notice", "You have already posted this shift", "OK");
                    }
                    else
                    {
                        if (await DisplayAlert("Post Shift?", "Are you sure you want to post this shift to be picked up by other employees?", "Yes", "No"))
                        {
                            postShift(item);
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Notice", "You can't post shifts in the past", "OK");
                }
            }
            else if (item.JobName == "Request Off")
            {
                await DisplayAlert("Notice", "You cannot post your shift(s) on the day you request off", "OK");
            }
            else if (item.DisplayTime == "OFF")
            {
                await DisplayAlert("Notice", "You don't have any shift on the day you are off", "OK");
            }
        }

        /// <summary>
        /// Disables the schedule list while PostingPage is pushed so it cannot open twice, and
        /// reloads when that page disappears so a new posting status shows.
        /// </summary>
        private async Task postShift(ScheduleModel item)
        {
            scheduleListView.IsEnabled = false;

            var page = new PostingPage(item);
            page.Disappearing += (s, ev) =>
            {
                OnAppearing();
            };

            await Navigation.PushAsync(page);

            scheduleListView.IsEnabled = true;
        }
    }
}
