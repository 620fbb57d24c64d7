/*
 * Shows the user's requests off for one selected location, grouped by day, with buttons to make a
 * new request or open availability. The first time the page appears it loads the unit list (the
 * cached App-wide copy or the service) and fills the picker. On every appearance it fetches all
 * requests off plus the request-off setting for the selected unit. Choosing another unit
 * re-filters the already fetched list locally and refetches the setting. A two-week schedule is
 * fetched and cached when none exists, and it decides whether a chat item joins the info item in
 * the toolbar.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using RelativeLayout = Microsoft.Maui.Controls.Compatibility.RelativeLayout;
using Constraint = Microsoft.Maui.Controls.Compatibility.Constraint;

namespace SymeRia.Pages;
public class RequestOffListPage : ContentPage
{
    /// <summary>
    /// Id of the unit chosen in the picker, narrowed to short; it is 0 until the picker's first
    /// selection and is used both to filter the list and to query the setting.
    /// </summary>
    short UnitID;
    /// <summary>
    /// Starts true and is overwritten only by a successful setting call, so a failed call keeps the
    /// previous value.
    /// </summary>
    bool isRequestOffEnable = true;
    /// <summary>
    /// An empty list means units are not loaded yet; OnAppearing tests Count for this, so the
    /// picker is filled only once per page instance.
    /// </summary>
    List<ScheduleUnitModel> unitList = new List<ScheduleUnitModel>();
    /// <summary>
    /// Holds the requests off for every unit as returned by the service; the per-unit filtering
    /// happens in SortRequestOffList.
    /// </summary>
    List<RequestOffModel> requestOffModelList = new List<RequestOffModel>();
    /// <summary>
    /// Bound as the list view's ItemsSource and refilled in place, so the list view is notified of
    /// each clear and add.
    /// </summary>
    ObservableCollection<Grouping<string, RequestOffModel>> groupedRequestOff = new ObservableCollection<Grouping<string, RequestOffModel>>();
    RequestOffListView requestOffListView;
    RelativeLayout layoutRelativeContent;
    StackLayout layoutMain;
    /// <summary>
    /// Both are created in OnAppearing; tbiChat is assigned only when some schedule entry allows
    /// chat.
    /// </summary>
    ToolbarItem tbiChat, tbiHelp;
    /// <summary>
    /// Overlays the content; OnAppearing shows it at the start and hides it at the end.
    /// </summary>
    CustomActivityIndicator loadingIndicator = new CustomActivityIndicator()
    {
        IsVisible = false,
        IsRunning = true,
        Color = CustomColor.blue_400.ToFormsColor()
    };
    /// <summary>
    /// Centred at a third of the device height and shown when the selected unit has no requests
    /// off.
    /// </summary>
    Label lblNoRequestOff = new Label()
    {
        TextColor = Colors.Black,
        Text = "No requests off",
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        IsVisible = false
    };
    CustomButton btnNewRequestOff = new CustomButton()
    {
        Margin = new Thickness(3, 0),
        Text = "New Request Off",
        TextColor = Colors.White,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = CustomColor.blue_400.ToFormsColor()
    };
    CustomButton btnAvailability = new CustomButton()
    {
        Margin = new Thickness(3, 0),
        Text = "My Availability",
        TextColor = Colors.White,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = CustomColor.blue_400.ToFormsColor()
    };
    StackLayout layoutUnit = new StackLayout()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Horizontal,
    };
    Picker pickerUnit = new Picker()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand
    };

    /// <summary>
    /// The root RelativeLayout stacks four children: the main column (picker row and list), the
    /// loading indicator, the empty label and the button row pinned to the bottom. The main
    /// column's height leaves room for the button row, so the list ends where the buttons start.
    /// </summary>
    public RequestOffListPage()
    {
        Title = "Request Off";
        IconImageSource = "off.png";
        layoutMain = new StackLayout()
        {
            Padding = App.PagePadding,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 10,
        };
        layoutRelativeContent = new RelativeLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        // RecycleElement reuses cell instances while scrolling instead of creating one per row.
        requestOffListView = new RequestOffListView(ListViewCachingStrategy.RecycleElement)
        {
            ItemsSource = groupedRequestOff,
            SelectedItem = null,
            HasUnevenRows = true
        };
        // The list view passes the row's model, which the cancel handler shows and posts.
        requestOffListView.BtnCancelClicked += RequestOffListView_BtnCancelClicked;

        // Android keeps default separators and iOS hides them; other platforms keep the list
        // view's own setting.
        switch (Device.RuntimePlatform)
        {
            case Device.Android:
                {
                    requestOffListView.SeparatorVisibility = SeparatorVisibility.Default;
                    break;
                }
            case Device.iOS:
                {
                    requestOffListView.SeparatorVisibility = SeparatorVisibility.None;
                    break;
                }
        }
        layoutUnit.Children.Add(new Label()
        {
            Text = "Select a location:",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        });
        layoutUnit.Add(pickerUnit);

        StackLayout layoutBtn = new StackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children = { btnNewRequestOff, btnAvailability }
        };
        // Each button asks for 40% of the device width, e.g. 160 on a 400-wide device, leaving
        // room for the margins.
        btnNewRequestOff.WidthRequest = App.DeviceWidth * 0.4;
        btnAvailability.WidthRequest = App.DeviceWidth * 0.4;
        btnNewRequestOff.Clicked += BtnNewRequestOff_Clicked;
        btnAvailability.Clicked += BtnAvailability_ClickedAsync;
        pickerUnit.SelectedIndexChanged += PickerUnit_SelectedIndexChanged;
        layoutMain.Add(layoutUnit);
        layoutMain.Add(requestOffListView);

        layoutRelativeContent.Children.Add(
            layoutMain,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) =>
            {
                return parent.Width;
            }),
            Constraint.RelativeToParent((parent) =>
            {
                // Height is parent height minus the measured button row and bottom padding, e.g.
                // 800 − 50 − 10 = 740.
                return parent.Height - layoutBtn.Measure(parent.Width, parent.Height).Request.Height - App.PagePadding.Bottom;
            }));
        layoutRelativeContent.Children.Add(
            loadingIndicator,
            Constraint.RelativeToParent((parent) =>
            {
                // Centres on App.DeviceWidth rather than the parent width, e.g. (400 / 2) − (40 /
                // 2) = 180.
                return (App.DeviceWidth / 2) - (loadingIndicator.Measure(parent.Width, parent.Height).Request.Width / 2);
            }),
            Constraint.RelativeToParent((parent) =>
            {
                return (App.DeviceHeight / 3) - (loadingIndicator.Measure(parent.Width, parent.Height).Request.Height / 2);
            }));
        layoutRelativeContent.Children.Add(
            lblNoRequestOff,
            Constraint.RelativeToParent((parent) =>
            {
                return (App.DeviceWidth / 2) - (lblNoRequestOff.Measure(parent.Width, parent.Height).Request.Width / 2);
            }),
            Constraint.RelativeToParent((parent) =>
            {
                return (App.DeviceHeight / 3) - (lblNoRequestOff.Measure(parent.Width, parent.Height).Request.Height / 2);
            }));
        layoutRelativeContent.Children.Add(
            layoutBtn,
            Constraint.RelativeToParent((parent) =>
            {
                return (App.DeviceWidth / 2) - (layoutBtn.Measure(parent.Width, parent.Height).Request.Width / 2);
            }),
            Constraint.RelativeToParent((parent) =>
            {
                // Same expression as the main column's height, so the button row's top sits
                // exactly where that column ends.
                return parent.Height - layoutBtn.Measure(parent.Width, parent.Height).Request.Height - App.PagePadding.Bottom;
            }));
        Content = layoutRelativeContent;
    }


    #region Event Handler

    private async void BtnAvailability_ClickedAsync(object sender, EventArgs e)
    {
        // With no units loaded the click does nothing.
        if (unitList != null && unitList.Count > 0)
        {
            await Navigation.PushAsync(new AvailabilityPage(unitList));
        }
    }

    private async void BtnNewRequestOff_Clicked(object sender, EventArgs e)
    {
        // The else branch also covers a null or empty unit list, which then shows the same
        // disabled notice.
        if (isRequestOffEnable && unitList != null && unitList.Count > 0)
        {
            await Navigation.PushAsync(new RequestOffPage(unitList));
        }
        else
        {
            await DisplayAlert("Notice", "Request off has been disabled by your manager.", "OK");
        }
    }

    private async void RequestOffListView_BtnCancelClicked(RequestOffModel model)
    {
        // "D" formats with the current culture's long date pattern.
        var isAccept = await DisplayAlert("Confirm", "Are you sure you want to cancel your request off on " + (model.FromDate).ToString("D") + "?", "Yes", "No");
        if (isAccept)
        {
            // Only a successful call returning true shows the notice and reloads; any other result
            // ends silently here.
            var dResult = await ServiceController.PostCancelRequestOff<bool>(this, model);
            if (dResult.IsOK && dResult.Result)
            {
                await DisplayAlert("Notice", "Your request off has been canceled!", "OK");
                // Refetches every request and re-groups for the current unit, so the cancelled
                // item drops out.
                await getRequestOffList();
            }
        }
    }

    private async void PickerUnit_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Picker items were added in unitList order, so the picker index maps straight to a unit.
        // Setting SelectedIndex in OnAppearing also raises this handler, which sets UnitID before
        // the handler's first await.
        UnitID = (short)unitList[pickerUnit.SelectedIndex].UnitID;
        if (requestOffModelList.Count > 0)
        {
            SortRequestOffList();
        }
        // The setting is per unit, so it is refetched whenever the unit changes.
        await getRequestOffSetting();
    }

    void SortRequestOffList()
    {
        // Filters to the current unit and groups by FromDate's long date string, e.g. requests at
        // 9:00 and 14:00 on one day share a group. Groups keep the order in which their first item
        // appears in the service list.
        var sortedRequestOffItems = requestOffModelList.Where(r => r.UnitID == UnitID).GroupBy(r => r.FromDate.Date.ToString("D")).ToList();
        groupedRequestOff.Clear();
        foreach (var group in sortedRequestOffItems)
        {
            // Items inside each group are ordered by FromDate.
            groupedRequestOff.Add(new Grouping<string, RequestOffModel>(group.Key, group.OrderBy(i => i.FromDate).ToList()));
        }
        lblNoRequestOff.IsVisible = groupedRequestOff.Count == 0;
    }
    #endregion

    /// <summary>
    /// Runs on every appearance, including a return from RequestOffPage, so the list and setting
    /// are refreshed each time, while the unit list and picker are set up only on the first run.
    /// </summary>
    protected async override void OnAppearing()
    {
        loadingIndicator.IsVisible = true;
        if (unitList.Count == 0)
        {
            // App.unitListGlobal is shared across pages; whichever loads it first caches it for
            // the rest.
            if (App.unitListGlobal == null)
            {
                var dResult = await ServiceController.GetUnitList<List<ScheduleUnitModel>>(this);
                if (dResult.IsOK)
                {
                    unitList = dResult.Result;
                    App.unitListGlobal = unitList;
                }
                else
                {
                    await DisplayAlert("Oops! Something went wrong", "Can't get unit list. Please try again later", "OK");
                }
            }
            else
            {
                unitList = App.unitListGlobal;
            }
            foreach (var unit in unitList)
            {
                pickerUnit.Items.Add(unit.UnitName);
            }
            pickerUnit.SelectedIndex = 0;
        }
        // The location row is shown only when there is more than one unit to choose from.
        layoutUnit.IsVisible = (pickerUnit.Items.Count > 1);
        await getRequestOffList();
        await getRequestOffSetting();

        // Runs only when no schedule is cached; dates are sent as MM-dd-yyyy with the invariant
        // culture so the device culture cannot change the format.
        if (App.scheduleListGlobal == null)
        {
            //Get First Day Of Business Week            
            var dResult = await ServiceController.GetFirstDateOfBusinessWeek<DateTime>(this, DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
            if (dResult.IsOK)
            {
                DateTime firstDateOfWeek = dResult.Result;
                App.firstDateOfWeek = firstDateOfWeek;
                int differenceInDays = (int)DateTime.Now.DayOfWeek - (int)firstDateOfWeek.DayOfWeek;
                if (differenceInDays < 0)
                {
                    differenceInDays += 7;
                }
                // Adding 13 days gives a 14-day span, e.g. from a Monday to the Sunday of the
                // following week.
                var lastDateOfWeek = firstDateOfWeek.AddDays(13);
                //Get Employee Schedule
                var clResult = await ServiceController.GetEmployeeSchedule<List<ScheduleModel>>(this, firstDateOfWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), lastDateOfWeek.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
                if (clResult.IsOK)
                {
                    App.scheduleListGlobal = clResult.Result;
                }
            }
        }

        if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
        {
            // After Clear the Contains checks below are false, so both toolbar items are recreated
            // on every pass through this block.
            ToolbarItems.Clear();
            // Chat is offered when at least one schedule entry allows it.
            var showChat = App.scheduleListGlobal.FirstOrDefault(i => i.AllowChat) != null ? true : false;
            if (showChat)
            {
                if (!ToolbarItems.Contains(tbiChat))
                {
                    tbiChat = new ToolbarItem("Chat", "chat.png", async () =>
                    {
                        if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                        {
                            // Distinct on the anonymous type compares UnitID, UnitName and
                            // AllowChat by value, so one unit with mixed AllowChat values yields
                            // two entries.
                            var listUnit = App.scheduleListGlobal.Select(i => new { i.UnitID, i.UnitName, i.AllowChat }).Distinct();
                            if (listUnit.Count() > 1)
                            {
                                // Only when units differ in AllowChat is the user asked to choose;
                                // when they all share one value the chat page opens directly.
                                if (listUnit.Select(i => i.AllowChat).Distinct().Count() > 1)
                                {
                                    var selectedUnit = await DisplayActionSheet("Select a unit to open chat", "Cancel", null, listUnit.Select(i => i.UnitName).Distinct().ToArray());
                                    if (selectedUnit != "Cancel")
                                    {
                                        // Takes the first entry with the chosen name; no match
                                        // shows the error alert.
                                        var item = listUnit.FirstOrDefault(i => i.UnitName == selectedUnit);
                                        if (item != null)
                                        {
                                            if (item.AllowChat)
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
                    }, ToolbarItemOrder.Primary);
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
                // The unread count is read with the first schedule entry's phone and name, and the
                // icon marks whether messages are waiting.
                var totalUnreadMessage = await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName);
                if (totalUnreadMessage > 0)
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
        // Hides the indicator and clears IsBusy in one assignment.
        loadingIndicator.IsVisible = IsBusy = false;
    }

    /// <summary>
    /// Opens the chat page with the cached schedule. When that page disappears, the unread count is
    /// read again and the icon is reset to plain only when the count is zero; the waiting-message
    /// icon is set only in OnAppearing.
    /// </summary>
    private async Task openChatPage()
    {
        if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
        {
            var chatPage = new WebChatPage(App.scheduleListGlobal);
            chatPage.Disappearing += async (se, ev) =>
            {
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    var totalUnreadMessage = await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName);
                    if (totalUnreadMessage == 0)
                    {
                        tbiChat.IconImageSource = "chat.png";
                    }
                }
            };
            await Navigation.PushAsync(chatPage);
        }
    }

    /// <summary>
    /// Reads the setting for the current UnitID; on failure the flag keeps its last value and
    /// IsBusy is cleared.
    /// </summary>
    async Task getRequestOffSetting()
    {
        var dResult = await ServiceController.GetRequestOffSetting<bool>(this, UnitID);
        if (dResult.IsOK)
        {
            isRequestOffEnable = dResult.Result;
        }
        else
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Fetches requests off for every unit in one call. A null result becomes an empty list, a
    /// non-empty one goes through SortRequestOffList for the unit filter and label, and an empty
    /// one clears the groups and shows the label. On failure the previous list and display stay as
    /// they were.
    /// </summary>
    async Task getRequestOffList()
    {
        var dResult = await ServiceController.GetRequestOff<List<RequestOffModel>>(this);
        if (dResult.IsOK)
        {
            requestOffModelList = dResult.Result;
            if (requestOffModelList == null)
            {
                requestOffModelList = new List<RequestOffModel>();
            }

            if (requestOffModelList.Count > 0)
            {
                lblNoRequestOff.IsVisible = false;
                SortRequestOffList();
            }
            else
            {
                groupedRequestOff.Clear();
                lblNoRequestOff.IsVisible = true;
            }
        }
        else
        {
            IsBusy = false;
        }
    }
}
