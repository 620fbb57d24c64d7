/*
 * Builds a page where an employee asks coworkers to take on work at a chosen location, date and
 * optional time range, and sends the request to a service. The constructor builds every control
 * and wires its event handlers. OnAppearing then fills the location picker from a unit list,
 * cached app-wide after the first fetch, and puts the page into all-day mode. Which of the two
 * mode buttons is coloured blue is the state the send handler reads when it validates input and
 * decides whether to attach a time range. postMessage then posts the request, guarded by a flag
 * against overlapping calls.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using SymeRia.Helpers;
using System;
using SymeRia.Models;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using SymeRia.Services;
using System.Threading.Tasks;
using SymeRia.Controls;

namespace SymeRia.Pages;

public class RequestToWorkPage : ContentPage
{
    /// <summary>
    /// Set by postMessage for the length of one service call, so that a second confirmed send is
    /// ignored while a post is still in flight.
    /// </summary>
    bool isCallingAPI;
    /// <summary>
    /// Kept in the same order as the picker's items, so pickerUnit.SelectedIndex indexes straight
    /// into this list when the message is built.
    /// </summary>
    List<ScheduleUnitModel> unitList;

    Picker pickerUnit;
    Editor editorMessage;
    CenteredDatePicker pickerDate;
    TimePicker pickerFromTime, pickerToTime;
    Button btnAllDay, btnSpecificTime, btnSendMessage;
    Grid gridTime;
    StackLayout layoutUnit;

    public RequestToWorkPage(DateTime inputDate)
    {
        pickerUnit = new()
        {
            Title = "Pick a location",
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        editorMessage = new Editor()
        {
            Text = "",
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.gray_200.ToFormsColor()
        };
        pickerDate = new CenteredDatePicker
        {
            BackgroundColor = Color.FromRgb(255, 255, 255),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Date = DateTime.Now,
            Format = "ddd, MM-dd-yyyy",
            MinimumDate = DateTime.Now
        };
        pickerFromTime = new TimePicker
        {
            BackgroundColor = Color.FromRgb(255, 255, 255),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Time = new TimeSpan(8, 0, 0),
            HeightRequest = 50
        };
        pickerToTime = new TimePicker
        {
            BackgroundColor = Color.FromRgb(255, 255, 255),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Time = new TimeSpan(8, 0, 0),
            HeightRequest = 50
        };
        btnAllDay = new Button
        {
            TextColor = Colors.Black,
            Text = "All Day",
            HeightRequest = 45,
            BackgroundColor = Colors.LightGray,
            Margin = new Thickness(0, 0, 10, 0),
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        btnSpecificTime = new Button
        {
            TextColor = Colors.Black,
            Text = "Specific Time",
            HeightRequest = 36,
            BackgroundColor = Colors.LightGray,
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        btnSendMessage = new Button
        {
            Text = "Send Message",
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            TextColor = Color.FromRgb(255, 255, 255)
        };
        // Two equal star columns hold the From and To pickers side by side. The grid is shown only
        // in specific-time mode, and the send handler reads that visibility when it validates the
        // times.
        gridTime = new Grid
        {
            RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
            ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
        };
        layoutUnit = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Children =
            {
                new Label()
                {
                    Text = "Select a location:",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.FromRgb(0, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center
                },
                pickerUnit,
            }
        };

        Title = "Request To Work";
        // The caller's date replaces the DateTime.Now default set in the initializer above.
        pickerDate.Date = inputDate;

        btnAllDay.Clicked += BtnAllDay_Clicked;
        btnSpecificTime.Clicked += BtnSpecificTime_Clicked;

        var gridButtons = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            }
        };
        gridButtons.Add(btnAllDay, 0, 0);
        gridButtons.Add(btnSpecificTime, 1, 0);

        // The label column gets one share of the width and the mode buttons get two, a 1:2 split.
        var gridSelectTime = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
            }
        };
        gridSelectTime.Add(new Label()
        {
            Text = "Select time:",
            TextColor = Color.FromRgb(0, 0, 0),
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        }, 0, 0);
        gridSelectTime.Add(gridButtons, 1, 0);

        // Each change to the start time copies it into the end time. The user must therefore set
        // the end time after the start time, or the send check (From >= To) fails. For example,
        // choosing 09:00 as the start also sets the end to 09:00, and sending fails until the end
        // is raised to, say, 17:00.
        pickerFromTime.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                pickerToTime.Time = pickerFromTime.Time;
            }
        };
        gridTime.Add(new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label()
                {
                    Text = "From Time:",
                    TextColor = Color.FromRgb(0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                },
                pickerFromTime,
            },
        }, 0, 0);
        gridTime.Add(new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label()
                {
                    Text = "To Time:",
                    TextColor = Color.FromRgb(0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                },
                pickerToTime,
            },
        }, 1, 0);

        editorMessage.TextChanged += EditorMessage_TextChanged;
        btnSendMessage.Clicked += BtnSendMessage_Clicked;

        var mainCol = new StackLayout()
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 10,
            Padding = App.PagePadding,
            Children =
            {
                new Label() { Text = "This message will send your request to work to other employees using the FenviLia Scheduling app", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = CustomColor.gray_400.ToFormsColor() },
                new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, Color = CustomColor.gray_200.ToFormsColor() },
                layoutUnit,
                gridSelectTime,
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    Children =
                    {
                        new Label()
                        {
                            Text = "Date:",
                            TextColor = Color.FromRgb(0, 0, 0),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        },
                        pickerDate,
                    },
                },
                gridTime,
                new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 5,
                    Children =
                    {
                        new Label()
                        {
                            Text = "Message: (200 characters max)",
                            TextColor = Color.FromRgb(0, 0, 0),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                        },
                        editorMessage,
                    },
                },
                btnSendMessage
            }
        };

        this.Content = new ScrollView { Content = mainCol };
    }

    /// <summary>
    /// Runs on every appearance, so the picker is cleared before it is refilled and the mode is
    /// reset to all day each time.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // get teams for this employee
        pickerUnit.Items.Clear();
        // The unit list is fetched only when the app-wide cache is empty. A successful fetch fills
        // the cache, so later visits reuse it without a service call.
        if (App.unitListGlobal == null)
        {
            var result = await ServiceController.GetUnitList<List<ScheduleUnitModel>>(this);
            if (result.IsOK)
            {
                unitList = result.Result;
                 App.unitListGlobal = unitList;
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Can't get unit list. Please try again later", "OK");
                // Leaves the picker empty and skips the all-day reset. With no selected unit, the
                // send handler then builds no message.
                return;
            }
        }
        else { unitList = App.unitListGlobal; }
        foreach (var unit in unitList)
        {
            pickerUnit.Items.Add(unit.UnitName);
        }
        pickerUnit.SelectedIndex = 0;
        // The location row is shown only when there is a real choice. With one unit, it stays
        // hidden and index 0 is used silently.
        layoutUnit.IsVisible = pickerUnit.Items.Count > 1;

        // Called directly with null arguments only to apply the all-day visuals and hide the time
        // grid. The handler does not read its arguments.
        BtnAllDay_Clicked(null, null);

        // Focus is set half a second later and posted to the main thread, after the page has
        // finished appearing.
        await Task.Delay(500);

        Device.BeginInvokeOnMainThread(() =>
        {
            try
            {
                editorMessage.Focus();
            }
            catch (Exception ex)
            {
                // The error is reported only when a schedule entry exists, because the report's
                // identifying fields are read from the first entry.
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
					{
						{ "Function", "OnAppearing" },
						{ "Where", "RequestToWorkPage" },
						{ "Issue", "editorMessage.Focus" },
						{ "CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
						{ "UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
						{ "EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
						{ "CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
						{ "DeviceModel", App.DeviceModel },
						{ "DeviceID", App.DeviceID },
					});
                    // Replaces the app-wide attachment callback, so later crash reports carry this
                    // exception's stack trace as a text file.
                    Crashes.GetErrorAttachments = (report) =>
                    {
                        return new[]
                        {
                             ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "log.txt"),
                        };
                    };
                }
            }
        });
    }

    /// <summary>
    /// Switches to specific-time mode. The blue background set here is what the send handler
    /// compares against to decide whether to include the time range.
    /// </summary>
    void BtnSpecificTime_Clicked(object sender, EventArgs e)
    {
        gridTime.IsVisible = true;
        btnSpecificTime.BackgroundColor = CustomColor.blue_400.ToFormsColor();
        // Clearing the value returns the All Day button to its default styled background instead
        // of setting an explicit colour.
        btnAllDay.ClearValue(VisualElement.BackgroundColorProperty);
    }

    /// <summary>
    /// Switches to all-day mode by hiding the time grid. The Specific Time button is set to plain
    /// light gray, which no longer matches blue, so no time range is sent.
    /// </summary>
    void BtnAllDay_Clicked(object sender, EventArgs e)
    {
        gridTime.IsVisible = false;
        btnAllDay.BackgroundColor = CustomColor.blue_400.ToFormsColor();
        btnSpecificTime.BackgroundColor = Colors.LightGray;
    }

    /// <summary>
    /// Caps the message length. Any edit that brings the text to 200 characters or more is undone
    /// by restoring the previous text, which raises this event again with the shorter value.
    /// </summary>
    void EditorMessage_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue.Length >= 200)
        {
            editorMessage.Text = e.OldTextValue;
        }
    }

    /// <summary>
    /// Runs the checks in order and shows only the first failure: the time range (specific-time
    /// mode only), then an empty message. Only input that passes both checks and has a selected
    /// unit reaches the confirmation dialog.
    /// </summary>
    async void BtnSendMessage_Clicked(object sender, EventArgs e)
    {
        bool conditionFail = false;
        if (gridTime.IsVisible && pickerFromTime.Time >= pickerToTime.Time)
        {
            conditionFail = true;
            await DisplayAlert("Notice", "To Time must be greater than From Time", "OK");
        }
        else if (String.IsNullOrEmpty(editorMessage.Text))
        {
            conditionFail = true;
            await DisplayAlert("Notice", "Please enter a reason for this request to work", "OK");
        }

        if (!conditionFail && pickerUnit.SelectedIndex >= 0)
        {
            var model = new MessageModel
            {
                CompanyID = unitList[pickerUnit.SelectedIndex].CompanyID,
                UnitID = unitList[pickerUnit.SelectedIndex].UnitID,
                MsgSubject = "request to work",
                MsgBody = editorMessage.Text.Trim(),
                ShortDate = pickerDate.Date,
            };
            // The mode is read from the button colour, not from a separate flag. This works
            // because the two click handlers always set the grid visibility and this colour
            // together.
            if (btnSpecificTime.BackgroundColor == CustomColor.blue_400.ToFormsColor())
            {
                // TimeSpan.ToString gives hours, minutes and seconds, so 9 AM to 5 PM becomes "
                // from 09:00:00 to 17:00:00". The leading space lets the text be appended after
                // other text.
                model.From = $" from {pickerFromTime.Time.ToString()} to {pickerToTime.Time.ToString()}";
            }
            var accept = await DisplayAlert("Confirm Message", $"You are about to send this request to work to other employees.\nAre you sure you want to continue?", "Yes", "No");

            if (accept)
            {
                // A second tap confirmed while an earlier post is still running is dropped, not
                // queued.
                if (!isCallingAPI)
                {
                    await postMessage(model);
                }
            }
        }
    }

    /// <summary>
    /// Posts the request and reports one of three outcomes. A failed call is reported as an error.
    /// A successful call returning false means no employees could receive the request. A successful
    /// call returning true clears the message and leaves the page.
    /// </summary>
    async Task postMessage(MessageModel model)
    {
        isCallingAPI = true;

        var result = await ServiceController.PostRequestToWork<bool>(this, model);

        if (result.IsOK)
        {
            if (result.Result == true)
            {
                await DisplayAlert("Message Sent", "Your message has been sent successfully!", "OK");
                ClearEntry();

                // Leaves this page only when there is a navigation stack to return through.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync(); //pop current page
                }
            }
            else
            {
                await DisplayAlert("Notice", "There is no employees working at this time or the schedule hasn't been posted yet. Please select a different date/time", "OK");
            }
        }
        else
        {
            await DisplayAlert("Notice", $"Error while trying to send your message. Please try again.", "Dismiss");
        }
        // Cleared after every completed call, success or not, so the user can send again.
        isCallingAPI = false;
    }

    /// <summary>
    /// Resets only the message. The unit, date and times keep their values.
    /// </summary>
    void ClearEntry()
    {
        editorMessage.Text = "";
    }
}
