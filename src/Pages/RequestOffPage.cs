/*
 * Builds a code-only .NET MAUI page where the user picks a location, a date range, an all-day or
 * specific-time window and a reason, then checks the request and posts it. The constructor builds
 * the layout and wires the handlers. OnAppearing loads the schedule, the blocked dates, the
 * earliest allowed date and the maximum days ahead, one after another, and enables submitting only
 * when every load succeeds. BtnSubmit_Clicked reads those loaded values, turns the date range into
 * single days, stops at the first failed check and sends a RequestOffModel. The time mode is not
 * stored in a field: it is read back from btnAllDay's background colour, which BtnAllDay_Clicked
 * and the Specific Time handler set.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System.Linq.Expressions;
using RelativeLayout = Microsoft.Maui.Controls.Compatibility.RelativeLayout;
using Constraint = Microsoft.Maui.Controls.Compatibility.Constraint;

namespace SymeRia.Pages;

public class RequestOffPage : ContentPage
{
    /// <summary>
    /// Filled in OnAppearing and again whenever the unit changes; during submit, any day later than
    /// now plus this many days is rejected. It stays 0 until a load succeeds.
    /// </summary>
    private short maxRequestOffDays;
    /// <summary>
    /// Parsed from the service in OnAppearing, falling back to DateTime.Now if parsing fails; until
    /// then it holds DateTime.MinValue, so no day is rejected for being too early.
    /// </summary>
    private DateTime earliestAllowedRequestOffDate;
    /// <summary>
    /// Always spinning but hidden; BtnSubmit_Clicked shows it only while a submission is checked
    /// and posted.
    /// </summary>
    CustomActivityIndicator loadingIndicator = new CustomActivityIndicator
    {
        IsVisible = false,
        Color = CustomColor.blue_400.ToFormsColor(),
        IsRunning = true
    };
    /// <summary>
    /// Passed in by the constructor; its indexes line up with pickerUnit's items, so
    /// unitList[pickerUnit.SelectedIndex] is the selected location.
    /// </summary>
    List<ScheduleUnitModel> unitList;
    /// <summary>
    /// Loaded in OnAppearing and read by isDuringShift and both isOverlappingTimeOff overloads.
    /// </summary>
    List<ScheduleModel> fullScheduleList;
    /// <summary>
    /// Loaded in OnAppearing and replaced by an empty list when the service returns null.
    /// </summary>
    List<BlockRequestOffModel> blockRequestOffList;
    Picker pickerUnit = new Picker()
    {
        Title = "Pick a location",
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        BackgroundColor = Color.FromRgb(255, 255, 255),
    };
    DatePicker pickerFromDate = new DatePicker()
    {
        BackgroundColor = Color.FromRgb(255, 255, 255),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Date = DateTime.Now,
        Format = "MM-dd-yyyy",
        MinimumDate = DateTime.Now,
        HeightRequest = 50,
    };
    /// <summary>
    /// Limited to a year ahead; its Date is overwritten whenever From Date is picked.
    /// </summary>
    DatePicker pickerToDate = new DatePicker()
    {
        BackgroundColor = Color.FromRgb(255, 255, 255),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Date = DateTime.Now,
        Format = "MM-dd-yyyy",
        MinimumDate = DateTime.Now,
        MaximumDate = DateTime.Now.AddDays(365),
        HeightRequest = 50,
    };
    /// <summary>
    /// Both time pickers start at 8:00, so untouched pickers give equal times, and equal times pass
    /// the submit check because only From &gt; To fails.
    /// </summary>
    TimePicker pickerFromTime = new TimePicker()
    {
        BackgroundColor = Color.FromRgb(255, 255, 255),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Time = new TimeSpan(8, 0, 0),
        HeightRequest = 50,
    };
    TimePicker pickerToTime = new TimePicker()
    {
        BackgroundColor = Color.FromRgb(255, 255, 255),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Time = new TimeSpan(8, 0, 0),
        HeightRequest = 50
    };
    CustomEditor editorReason = new CustomEditor
    {
        VerticalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = CustomColor.bluegray.ToFormsColor()
    };
    Button btnSubmit = new Button()
    {
        Text = "Submit",
        HorizontalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = CustomColor.blue_400.ToFormsColor(),
        TextColor = Color.FromRgb(255, 255, 255)
    };
    /// <summary>
    /// Its background colour is the mode flag: blue_400 means "All Day" in BtnSubmit_Clicked, and
    /// any other colour means "Specific Time".
    /// </summary>
    Button btnAllDay = new Button
    {
        Text = "All Day",
        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
        HorizontalOptions = LayoutOptions.End
    };
    Button btnSpecificTime = new Button
    {
        Text = "Specific Time",
        BackgroundColor = Colors.LightGray,
        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
        HorizontalOptions = LayoutOptions.EndAndExpand
    };
    /// <summary>
    /// Holds the From Time and To Time pickers; it is shown only in Specific Time mode and hidden
    /// again by BtnAllDay_Clicked.
    /// </summary>
    Grid gridTime = new Grid
    {
        IsVisible = false,
        RowDefinitions =
        {
            new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
        },
        ColumnDefinitions =
        {
            new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
            new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
        }
    };
    public RequestOffPage(List<ScheduleUnitModel> inputUnitList)
    {
        Title = "New Request Off";
        unitList = inputUnitList;
        // Items are added in list order so that a picker index can be used directly as an index
        // into unitList.
        for (int i = 0; i < unitList.Count; i++)
        {
            pickerUnit.Items.Add(unitList[i].UnitName);
        }
        // Set before the SelectedIndexChanged handler is attached, so this first selection does
        // not trigger a fetch; OnAppearing fetches the maximum days for it.
        pickerUnit.SelectedIndex = 0;
        // Each unit has its own maximum, so changing the location fetches it again. A failure
        // disables submit and the unit picker; success here does not call EnableUI(true).
        pickerUnit.SelectedIndexChanged += async (s, e) =>
        {
            var maxRequestOffDaysResult = await ServiceController.GetMaximumRequestOffDays<short>(this, unitList[pickerUnit.SelectedIndex].UnitID);
            if (maxRequestOffDaysResult.IsOK)
            {
                maxRequestOffDays = maxRequestOffDaysResult.Result;
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Can't get the maximum request off days. Please try again later", "OK");
                EnableUI(false);
            }
        };

        // Hidden when there is only one location, since index 0 is then the only possible choice.
        StackLayout unitLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Children =
            {
                new Label
                {
                    Text = "Select a location:",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.FromRgb(0,0,0),
                    VerticalTextAlignment = TextAlignment.Center
                },
                pickerUnit
            },
            IsVisible = pickerUnit.Items.Count > 1
        };

        StackLayout stackContent = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 10,
            Padding = App.PagePadding,
            Children =
            {
                unitLayout
            }
        };

        Grid timeSelectionModeLayout = new Grid
        {
            ColumnSpacing = 10,
            RowDefinitions =
            {
                new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
            },
            ColumnDefinitions =
            {
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
            }
        };

        btnAllDay.Clicked += BtnAllDay_Clicked;

        // Specific Time is allowed only for a single-day range. Switching shows the time grid and
        // clears All Day's colour, which makes BtnSubmit_Clicked read the mode as "Specific Time".
        btnSpecificTime.Clicked += async (s, e) =>
        {
            if (pickerFromDate.Date == pickerToDate.Date)
            {
                gridTime.IsVisible = true;
                btnSpecificTime.BackgroundColor = Colors.Gray;
                btnAllDay.ClearValue(BackgroundColorProperty);
            }
            else
            {
                await DisplayAlert("Notice", "This mode is only enabled when To Date is the same as From Date", "OK");
            }
        };

        timeSelectionModeLayout.Add(btnAllDay, 0, 0);
        timeSelectionModeLayout.Add(btnSpecificTime, 1, 0);

        Grid timeSelectionLayout = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
            },
            ColumnDefinitions =
            {
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
            }
        };
        timeSelectionLayout.Add(new Label
        {
            Text = "Select time:",
            FontSize = 18,
            TextColor = Color.FromRgb(0,0,0),
            VerticalTextAlignment = TextAlignment.Center
        }, 0, 0);
        timeSelectionLayout.Add(timeSelectionModeLayout, 1, 0);
        stackContent.Children.Add(timeSelectionLayout);

        Grid dateLayout = new Grid
        {
            RowDefinitions = {
                new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
            },
            ColumnDefinitions = {
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
            }
        };

        // Picking a From Date copies it into To Date, so the range starts as one day; because the
        // two dates then match, PickerToDate_DateSelected does not force All Day mode.
        pickerFromDate.DateSelected += (s, e) =>
        {
            pickerToDate.Date = pickerFromDate.Date;
        };
        pickerToDate.DateSelected += PickerToDate_DateSelected;

        StackLayout fromDateStack = new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label
                {
                    Text = "From Date:",
                    FontSize = 18,
                    TextColor = Colors.Black,
                },
                pickerFromDate
            },
        };
        StackLayout toDateStack = new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label
                {
                    Text = "To Date:",
                    FontSize = 18,
                    TextColor = Colors.Black,

                },
                pickerToDate
            }
        };
        dateLayout.Add(fromDateStack, 0, 0);
        dateLayout.Add(toDateStack, 1, 0);

        stackContent.Children.Add(dateLayout);

        // Every change to From Time is copied into To Time, so the user sets From first and then
        // moves To forward.
        pickerFromTime.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                pickerToTime.Time = pickerFromTime.Time;
            }
        };

        StackLayout fromTimeStack = new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label
                {
                    Text = "From Time:",
                    FontSize = 18,
                    TextColor = Colors.Black,
                },
                pickerFromTime
            }
        };
        StackLayout toTimeStack = new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label
                {
                    Text = "To Time:",
                    FontSize = 18,
                    TextColor = Colors.Black,
                },
                pickerToTime
            }
        };

        gridTime.Add(fromTimeStack, 0, 0);
        gridTime.Add(toTimeStack, 1, 0);
        stackContent.Children.Add(gridTime);

        StackLayout reasonLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Spacing = 5,
            Children = {
                new Label{
                    Text = "Reason:",
                    FontSize = 18,
                    TextColor = Colors.Black,
                },
                editorReason
            }
        };
        stackContent.Children.Add(reasonLayout);

        btnSubmit.Clicked += BtnSubmit_Clicked;
        stackContent.Children.Add(btnSubmit);

        #region Relative Layout
        // The content fills the whole parent, and the loading indicator is laid over it.
        RelativeLayout rootLayout = new RelativeLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        //// Content
        rootLayout.Children.Add(
            stackContent
            , Constraint.Constant(0), Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));

        //// loading Indicator
        Func<RelativeLayout, double> getAIWidth = (parent) => { return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width; };

        // The indicator's measured width is used for both offsets. For example, with a device
        // width of 400 and an indicator width of 40, x = 200 - 20 = 180; y is a third of the
        // device height minus the same 20.
        rootLayout.Children.Add(loadingIndicator,
            Constraint.RelativeToParent((parent) =>
            {
                return App.DeviceWidth / 2 - getAIWidth(parent) / 2;
            }),
            Constraint.RelativeToParent((parent) =>
            {
                return App.DeviceHeight / 3 - getAIWidth(parent) / 2;
            })
            , null, null);
        #endregion

        Content = rootLayout;
    }

    /// <summary>
    /// A To Date that differs from From Date makes the range longer than one day, which Specific
    /// Time does not allow, so the page switches back to All Day. The null arguments are harmless
    /// because BtnAllDay_Clicked does not read them.
    /// </summary>
    private void PickerToDate_DateSelected(object sender, DateChangedEventArgs e)
    {
        if (e.NewDate != pickerFromDate.Date)
        {
            BtnAllDay_Clicked(null, null);
        }
    }

    /// <summary>
    /// Hides the time grid and sets the blue flag colour that BtnSubmit_Clicked reads as "All Day";
    /// it is also called with null arguments from code.
    /// </summary>
    private void BtnAllDay_Clicked(object sender, EventArgs e)
    {
        gridTime.IsVisible = false;
        btnAllDay.BackgroundColor = CustomColor.blue_400.ToFormsColor();
    }

    /// <summary>
    /// Runs each time the page appears. It resets the mode to All Day, then loads four values in a
    /// chain where each step runs only if the one before it succeeded. Any failure shows an alert
    /// and disables submit and the unit picker; only full success enables them.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        BtnAllDay_Clicked(null, null);
        var scheduleListResult = await ServiceController.GetFullSchedule<List<ScheduleModel>>(this);
        if (scheduleListResult.IsOK)
        {
            fullScheduleList = scheduleListResult.Result;
            var blockRequestOffResult = await ServiceController.GetBlockRequestOffDate<List<BlockRequestOffModel>>(this);
            if (blockRequestOffResult.IsOK)
            {
                blockRequestOffList = blockRequestOffResult.Result;
                // A null result becomes an empty list, so the submit code takes the branch that
                // skips the blocked-date lookup.
                if (blockRequestOffList == null) blockRequestOffList = new List<BlockRequestOffModel>();
                var earliestRequestOffDateResult = await ServiceController.GetEarliestAllowedRequestOffDate<string>(this);
                if (earliestRequestOffDateResult.IsOK)
                {
                    try
                    {
                        // The value can come back wrapped in double-quote characters, as a JSON
                        // string does, so these are stripped before Convert.ToDateTime parses it
                        // with the current culture. A null result or a bad format lands in the
                        // catch, which uses now as the earliest date.
                        earliestAllowedRequestOffDate = Convert.ToDateTime(earliestRequestOffDateResult.Result.Replace("\"", ""));
                    }
                    catch
                    {
                        earliestAllowedRequestOffDate = DateTime.Now;
                    }

                    // Fetched for whichever unit is selected at this moment.
                    var maxRequestOffDaysResult = await ServiceController.GetMaximumRequestOffDays<short>(this, unitList[pickerUnit.SelectedIndex].UnitID);
                    
                    if (maxRequestOffDaysResult.IsOK)
                    {
                        maxRequestOffDays = maxRequestOffDaysResult.Result;
                        EnableUI(true);
                    }
                    
                    else
                    {
                        await DisplayAlert("Oops! Something went wrong", "Can't get the maximum request off days. Please try again later", "OK");
                        EnableUI(false);
                    }
                }
                else
                {
                    await DisplayAlert("Oops! Something went wrong", "Can't get the earliest allowed request off dates. Please try again later", "OK");
                    EnableUI(false);
                }
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Can't get a list of blocked request off dates. Please try again later", "OK");
                EnableUI(false);
            }
        }
        else
        {
            await DisplayAlert("Oops! Something went wrong", "Can't get full schedule list. Please try again later", "OK");
            EnableUI(false);
        }

        // Runs at the end of every path through the load chain, whether it succeeded or not.
        IsBusy = false;
    }

    /// <summary>
    /// Only submit and the unit picker are switched; the date, time and reason inputs stay editable
    /// either way.
    /// </summary>
    private void EnableUI(bool enable)
    {
        btnSubmit.IsEnabled = enable;
        pickerUnit.IsEnabled = enable;
    }

    /// <summary>
    /// A day counts as a shift when any schedule entry starts on that calendar day and its JobID is
    /// not -99. Entries with -99 are skipped here; they are the ones the overlap checks compare
    /// against.
    /// </summary>
    private bool isDuringShift(List<ScheduleModel> scheduleList, DateTime dt)
    {
        foreach (var s in scheduleList)
        {
            if (dt.Date == s.StartTime.Date && s.JobID != -99)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This overload reports an overlap only in All Day mode, and then whenever any -99 entry
    /// starts on the same calendar day, whatever its times.
    /// </summary>
    private bool isOverlappingTimeOff(DateTime dt, string timeMode)
    {
        foreach (var s in fullScheduleList)
        {
            if (dt.Date == s.StartTime.Date && s.JobID == -99 && timeMode == "All Day")
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares only the time of day within a -99 entry's day. Example with an existing 10:00–12:00
    /// entry: a request for 09:00–11:00 matches the first branch; 12:00–13:00 matches the second,
    /// because touching ends count; 13:00–14:00 matches none and gives false. In All Day mode any
    /// -99 entry that day counts as an overlap.
    /// </summary>
    private bool isOverlappingTimeOff(DateTime requestOffDate, DateTime requestOffStartTime, DateTime requestOffEndTime, string timeMode)
    {
        foreach (var s in fullScheduleList)
        {
            var startTime = s.StartTime;
            var endTime = s.EndTime;
            if (requestOffDate.Date == startTime.Date && s.JobID == -99)
            {
                if (timeMode == "All Day")
                {
                    return true;
                }

                if (requestOffStartTime.TimeOfDay < startTime.TimeOfDay && requestOffEndTime.TimeOfDay > startTime.TimeOfDay)
                {
                    return true;
                }
                else if (requestOffStartTime.TimeOfDay >= startTime.TimeOfDay && requestOffStartTime.TimeOfDay <= endTime.TimeOfDay)
                {
                    return true;
                }
                else if (requestOffEndTime.TimeOfDay >= startTime.TimeOfDay && requestOffEndTime.TimeOfDay <= endTime.TimeOfDay)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the indicator and disables submit for the whole check and post; both are restored at
    /// the end on every path that returns normally.
    /// </summary>
    private async void BtnSubmit_Clicked(object sender, EventArgs e)
    {
        loadingIndicator.IsVisible = true;
        btnSubmit.IsEnabled = false;

        bool conditionFail = false;
        #region Condition Checker
        List<DateTime> requestOffDateTimes = new List<DateTime>();
        // The mode comes from the All Day button's colour rather than a stored field, so anything
        // that changes that colour also changes the mode.
        var timeMode = btnAllDay.BackgroundColor == CustomColor.blue_400.ToFormsColor() ? "All Day" : "Specific Time";

        #region get date range
        // Turns the range into one entry per day, both ends included; for example, the 1st to the
        // 3rd gives three dates. If From Date is after To Date the loop adds nothing, and the list
        // stays empty.
        var curDate = pickerFromDate.Date;
        if (curDate == pickerToDate.Date)
        {
            requestOffDateTimes.Add(curDate);
        }
        else
        {
            while (curDate <= pickerToDate.Date)
            {
                requestOffDateTimes.Add(curDate);
                curDate = curDate.AddDays(1);
            }
        }
        #endregion
        // Checked first, so an 8-day range is reported as too long before any other problem is
        // reported.
        if (requestOffDateTimes.Count > 7)
        {
            conditionFail = true;
            await DisplayAlert("Notice", "A single request off can only contain up to 7 days", "OK");
        }

        else if (pickerFromDate.Date > pickerToDate.Date)
        {
            conditionFail = true;
            await DisplayAlert("Notice", "To Date must be greater than From Date", "OK");
        }
        else if (timeMode == "Specific Time" && pickerFromTime.Time > pickerToTime.Time)
        {
            conditionFail = true;
            await DisplayAlert("Notice", "To Time must be greater than From Time", "OK");
        }
        else if (string.IsNullOrEmpty(editorReason.Text))
        {
            conditionFail = true;
            await DisplayAlert("Notice", "Please enter a reason for request off", "OK");
        }
        else if (requestOffDateTimes.Count > 0)
        {
            #region check condition for each date
            // Checks run per day in a fixed order: blocked, too early, too far ahead, already
            // scheduled, overlapping. The first failure shows one alert and stops the loop.
            foreach (DateTime tmpDateTime in requestOffDateTimes)
            {
                // Both branches run the same checks; the blocked-date lookup is only attempted
                // when there are blocked dates to search.
                if (blockRequestOffList != null && blockRequestOffList.Count > 0)
                {
                    // A block matches only when its Date equals this day exactly and its UnitID is
                    // the selected unit's.
                    var tmpBrkf = blockRequestOffList.FirstOrDefault(d => d.Date == tmpDateTime && d.UnitID == unitList[pickerUnit.SelectedIndex].UnitID);
                    //If date is blocked
                    if (tmpBrkf != null)
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "The date " + tmpDateTime.ToShortDateString() + " has been blocked for request off.\n\nReason: " + tmpBrkf.Notes, "OK");
                        break;
                    }

                    //Earliest allowed
                    if (tmpDateTime < earliestAllowedRequestOffDate)
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Requests off prior to " + earliestAllowedRequestOffDate.ToShortDateString() + " are currently blocked. Contact your manager for more information.", "OK");
                        break;
                    }

                    //Latest allowed
                    if (tmpDateTime > DateTime.Now.AddDays(maxRequestOffDays))
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Requests off are currently unavailable up to " + maxRequestOffDays + " days in advance(" + DateTime.Now.AddDays(maxRequestOffDays).ToShortDateString() + "). See your manager for more information.", "OK");
                        break;
                    }

                    // Any shift on the day blocks the request, even in Specific Time mode.
                    if (isDuringShift(fullScheduleList, tmpDateTime))
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Can't request off for a day that you are ALREADY scheduled", "OK");
                        break;
                    }

                    if (timeMode == "All Day")
                    {
                        if (isOverlappingTimeOff(tmpDateTime, timeMode))
                        {
                            conditionFail = true;
                            await DisplayAlert("Notice", "Request off is overlapping another request off", "OK");
                            break;
                        }
                    }
                    else
                    {
                        // The full date-times are built, but the overlap check uses only their
                        // time of day; the day itself comes from tmpDateTime.
                        var tmpFromTime = pickerFromDate.Date + pickerFromTime.Time;
                        var tmpToTime = pickerToDate.Date + pickerToTime.Time;

                        if (isOverlappingTimeOff(tmpDateTime, tmpFromTime, tmpToTime, timeMode))
                        {
                            conditionFail = true;
                            await DisplayAlert("Notice", "Request off is overlapping another request off", "OK");
                            break;
                        }
                    }
                }
                else
                {
                    //Earliest allowed
                    if (tmpDateTime < earliestAllowedRequestOffDate)
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Requests off prior to " + earliestAllowedRequestOffDate.ToShortDateString() + " are currently blocked. Contact your manager for more information.", "OK");
                        break;
                    }

                    //Latest allowed
                    if (tmpDateTime > DateTime.Now.AddDays(maxRequestOffDays))
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Requests off are currently unavailable up to " + maxRequestOffDays + " days in advance(" + DateTime.Now.AddDays(maxRequestOffDays).ToShortDateString() + "). See your manager for more information.", "OK");
                        break;
                    }

                    if (isDuringShift(fullScheduleList, tmpDateTime))
                    {
                        conditionFail = true;
                        await DisplayAlert("Notice", "Can't request off for a day that you are ALREADY scheduled", "OK");
                        break;
                    }

                    if (timeMode == "All Day")
                    {
                        if (isOverlappingTimeOff(tmpDateTime, timeMode))
                        {
                            conditionFail = true;
                            await DisplayAlert("Notice", "Request off is overlapping another request off", "OK");
                            break;
                        }
                    }
                    else
                    {
                        var tmpFromTime = pickerFromDate.Date + pickerFromTime.Time;
                        var tmpToTime = pickerToDate.Date + pickerToTime.Time;
                        if (isOverlappingTimeOff(tmpDateTime, tmpFromTime, tmpToTime, timeMode))
                        {
                            conditionFail = true;
                            await DisplayAlert("Notice", "Request off is overlapping another request off", "OK");
                            break;
                        }

                    }
                }

            }
            #endregion
        }
        #endregion

        // Reached only when no check set conditionFail, so every field read below has already
        // passed validation.
        if (!conditionFail)
        {
            RequestOffModel reqOffInfo = new RequestOffModel();
            reqOffInfo.CompanyID = unitList[pickerUnit.SelectedIndex].CompanyID;
            reqOffInfo.UnitID = unitList[pickerUnit.SelectedIndex].UnitID;
            reqOffInfo.UnitName = unitList[pickerUnit.SelectedIndex].UnitName;
            reqOffInfo.TimeMode = timeMode;
            reqOffInfo.FromDate = pickerFromDate.Date;
            reqOffInfo.ToDate = pickerToDate.Date;

            // Times are sent only for Specific Time; an All Day request leaves FromTime and ToTime
            // at whatever RequestOffModel defaults to.
            if (reqOffInfo.TimeMode == "Specific Time")
            {
                reqOffInfo.FromTime = pickerFromTime.Time;
                reqOffInfo.ToTime = pickerToTime.Time;
            }

            // Every occurrence of the "---APPROVED" text is removed from the reason before it is
            // sent.
            reqOffInfo.Reason = editorReason.Text.Contains("---APPROVED") ? editorReason.Text.Replace("---APPROVED", "") : editorReason.Text;
            // IsOK reports whether the call worked; Result reports whether the server accepted the
            // request. A false Result is shown as requests being turned off for the store.
            var result = await ServiceController.PostRequestOff<bool>(this, reqOffInfo);
            if (result.IsOK)
            {
                if (result.Result)
                {
                    await DisplayAlert("Request Submitted", "Your request off has been submitted for manager approval.", "OK");
                    // Pops this page if the navigation stack is not empty, then resets the inputs.
                    // ClearValue restores each property's default value, not the values set in the
                    // field initialisers.
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                    //ResetControls
                    editorReason.ClearValue(Editor.TextProperty);
                    pickerFromDate.ClearValue(DatePicker.DateProperty);
                    pickerToDate.ClearValue(DatePicker.DateProperty);
                    pickerFromTime.ClearValue(TimePicker.TimeProperty);
                    pickerToTime.ClearValue(TimePicker.TimeProperty);
                }
                else
                {
                    await DisplayAlert("Notice", "Requests off have been disabled by your manager/administrator at this store. Please contact him/her to fix the issue.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Can't submit your request off. Please try again later", "OK");
            }
        }
        // Runs after success, rejection or a failed check alike, so the user can submit again.
        loadingIndicator.IsVisible = false;
        btnSubmit.IsEnabled = true;
    }
}
