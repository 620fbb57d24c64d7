/*
 * Shows the schedules worked at one location on one date and lets the user sort them, view break
 * details and request another person's shift. The constructor builds the layout and wires the
 * picker and list events. On first appearance, OnAppearing fills the location picker from
 * App.unitListGlobal or from the service. It then loads schedules through getEmployeeList, which
 * fetches by company, unit and date and hands the result to SortList. SortList orders
 * scheduleModelList by the chosen sort key and refills groupedSchedules, the collection the list
 * view displays. Picking another location clears the list and fetches again for the new UnitID.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SymeRia.Pages
{
    public class RosterPage : ContentPage
    {
        /// <summary>
        /// Set by getEmployeeList before its first await, so a caller that resumes afterwards can
        /// see that a fetch has already started.
        /// </summary>
        bool isCallingAPI;
        /// <summary>
        /// Lets OnAppearing run its loading work only once; later appearances do nothing.
        /// </summary>
        bool isFirstTimeLoading = true;

        /// <summary>
        /// Bound to the list view; its contents are always rebuilt from scheduleModelList rather
        /// than edited in place.
        /// </summary>
        ObservableCollection<ScheduleModel> groupedSchedules;
        /// <summary>
        /// Holds the same order as pickerUnit's items, so a picker index also indexes this list.
        /// </summary>
        List<ScheduleUnitModel> unitList;
        /// <summary>
        /// Holds the last fetched schedules; null until the first successful fetch, then never
        /// null.
        /// </summary>
        List<ScheduleModel> scheduleModelList;
        /// <summary>
        /// The schedule passed in; its CompanyID, EmployeeID, EmployeeName and DisableShiftTrade
        /// are treated as the current user's own values.
        /// </summary>
        ScheduleModel model;
        /// <summary>
        /// The location sent with each fetch; it is set from unitList whenever the location picker
        /// changes.
        /// </summary>
        short UnitID;
        DateTime currentDate;

        RosterListView rosterListView;
        Microsoft.Maui.Controls.Compatibility.RelativeLayout layoutRelativeContent;
        StackLayout layoutMain;
        Label lblNoEmployee;
        CustomActivityIndicator loadingIndicator;

        Picker pickerSort;
        Picker pickerUnit;
        StackLayout layoutUnit;

        public RosterPage(ScheduleModel inputModel, DateTime inputDate)
        {
            layoutRelativeContent = new Microsoft.Maui.Controls.Compatibility.RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            layoutMain = new StackLayout
            {
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            lblNoEmployee = new Label
            {
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 0),
                Text = "No employee",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false
            };

            loadingIndicator = new CustomActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                Color = CustomColor.blue_400.ToFormsColor()
            };

            pickerSort = new Picker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            pickerUnit = new Picker
            {
                Title = "Pick a location",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            layoutUnit = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            Title = "Other Employees' Schedules";

            model = inputModel;
            currentDate = inputDate;
            groupedSchedules = new ObservableCollection<ScheduleModel>();
            // Element recycling reuses cells as rows scroll, and HasUnevenRows lets each row size
            // to its content.
            rosterListView = new RosterListView(ListViewCachingStrategy.RecycleElement);
            rosterListView.ItemsSource = groupedSchedules;
            rosterListView.SelectedItem = null;
            rosterListView.HasUnevenRows = true;
            rosterListView.BtnRequestClicked += RosterListView_BtnRequestClicked;
            rosterListView.lblDetailTapped += RosterListView_lblDetailTapped;

            // Any platform other than Android and iOS keeps the list view's own separator setting.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    rosterListView.SeparatorVisibility = SeparatorVisibility.Default;
                    break;

                case Device.iOS:
                    rosterListView.SeparatorVisibility = SeparatorVisibility.None;
                    break;
            }

            /// Declare layout
            ///   
            /// LayoutMain
            ///   |__Date
            ///   |__LayoutUnit
            ///        |__Unit lbl
            ///        |__pickerUnit
            ///   |__LayoutSort
            ///        |__Sort lbl
            ///        |__pickerSort
            ///   |__RosterListView
            ///   |__lblNoEmployee
            ///

            layoutMain.Children.Add(new Label
            {
                Text = "Date: " + currentDate.ToString("D"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = CustomColor.blue_400.ToFormsColor(),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            });

            layoutUnit.Children.Add(new Label
            {
                Text = "Select a location:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center
            });
            layoutUnit.Children.Add(pickerUnit);
            layoutMain.Children.Add(layoutUnit);

            layoutMain.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                        {
                            new Label
                            {
                                Text = "Sort by:",
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 0),
                                VerticalTextAlignment = TextAlignment.Center
                            },
                            pickerSort
                        }
            });

            pickerUnit.SelectedIndexChanged += PickerUnit_SelectedIndexChanged;

            pickerSort.Items.Add("Start Time");
            pickerSort.Items.Add("Employee Name");
            pickerSort.Items.Add("Job Name");
            // Setting index 0 here, before the handler is attached, starts the page sorted by
            // start time without triggering a sort.
            pickerSort.SelectedIndex = 0;
            pickerSort.SelectedIndexChanged += PickerSort_SelectedIndexChanged;

            layoutMain.Children.Add(rosterListView);
            layoutMain.Children.Add(lblNoEmployee);

            // Makes the main layout fill the relative layout, so the loading indicator added next
            // overlays it.
            layoutRelativeContent.Children.Add(layoutMain,
                Microsoft.Maui.Controls.Compatibility.Constraint.Constant(0),
                Microsoft.Maui.Controls.Compatibility.Constraint.Constant(0),
                Microsoft.Maui.Controls.Compatibility.Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Microsoft.Maui.Controls.Compatibility.Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
            );

            // Measures the indicator's requested width, which both position constraints use as its
            // size.
            Func<Microsoft.Maui.Controls.Compatibility.RelativeLayout, double> getAIWidth = (parent) =>
            {
                return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
            };

            layoutRelativeContent.Children.Add(loadingIndicator,
                Microsoft.Maui.Controls.Compatibility.Constraint.RelativeToParent((parent) =>
                {
                    // Centers the indicator horizontally, so with a device width of 400 and an
                    // indicator width of 40, x = 200 - 20 = 180.
                    return App.DeviceWidth / 2 - getAIWidth(parent) / 2;
                }),
                Microsoft.Maui.Controls.Compatibility.Constraint.RelativeToParent((parent) =>
                {
                    // Places the indicator's center at one third of the device height, using its
                    // width as the offset.
                    return App.DeviceHeight / 3 - getAIWidth(parent) / 2;
                })
            );

            Content = layoutRelativeContent;
        }

        /// <summary>
        /// Shows a popup for the tapped row; the background tap is disabled, so only the OK button
        /// closes it.
        /// </summary>
        private async void RosterListView_lblDetailTapped(ScheduleModel model)
        {
            var popup = new BreakDetailPage(model);
            popup.CloseWhenBackgroundIsClicked = false;
            popup.BtnOKClicked += async () =>
            {
                // Pops only when a popup is on the stack, so PopAsync is never called on an empty
                // stack.
                if (MopupService.Instance.PopupStack.Any())
                {
                    await MopupService.Instance.PopAsync();
                }
            };

            await MopupService.Instance.PushAsync(popup);
        }

        private async void RosterListView_BtnRequestClicked(ScheduleModel selectedModel)
        {
            // A manager-level switch on the user's own schedule blocks every shift request before
            // any service call is made.
            if (model.DisableShiftTrade)
            {
                await DisplayAlert("Notice", "Trading Shifts has been disabled by your manager.", "OK");
                return;
            }

            // The shift counts as someone else's only when both the ID and the name differ from
            // the user's; a match on either one falls through to the refusal below.
            if (selectedModel.EmployeeID != model.EmployeeID && selectedModel.EmployeeName != model.EmployeeName)     // If it's not you requesting you own shift
            {
                // An unassigned shift with CompanyID 0 gets the user's company so the check call
                // below has one.
                if (selectedModel.CompanyID == 0 && selectedModel.EmployeeID == 0 && selectedModel.EmployeeName == "Unassigned")
                {
                    selectedModel.CompanyID = model.CompanyID;
                }

                // Check if the shift is already being request
                var res = await ServiceController.PostCheckRequestedShift<bool>(this, selectedModel);
                // If the check call fails, nothing more is shown and no page opens.
                if (res.IsOK)
                {
                    if (res.Result)     // if the shift is being requested, send a warning
                    {
                        await DisplayAlert("Notice", "You've already requested this shift", "OK");
                        return;
                    }
                    else    // if not, go to Request Page
                    {
                        // DisplayAlert returns true for "Yes", so isCancel is true only when the
                        // user picks "No".
                        bool isCancel = !await DisplayAlert("Confirm", "Request this shift?", "Yes", "No");
                        if (!isCancel)
                        {
                            selectedModel.CompanyID = model.CompanyID;
                            // Takes the location name shown in the picker, which holds the same
                            // order as unitList.
                            selectedModel.UnitName = pickerUnit.Items[pickerUnit.SelectedIndex];
                            RequestToTradePage page = new RequestToTradePage(selectedModel);

                            // When the request page closes, OnAppearing runs again; after the
                            // first load its guard is false, so it does nothing.
                            page.Disappearing += (s, ev) =>
                            {
                                OnAppearing();
                            };

                            await Navigation.PushAsync(page);
                        }
                    }
                }
            }

            else      // trying to request your own shift
            {
                await DisplayAlert("Notice", "Can't request this shift", "OK");
            }
        }

        // If user pick another unit, get the list
        private async void PickerUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips index -1, which the picker reports when it has no selection.
            if (pickerUnit.SelectedIndex >= 0)
            {
                // Uses the picker index to reach the matching unit, because unitList and the
                // picker items share one order.
                UnitID = (short)unitList[pickerUnit.SelectedIndex].UnitID;
                // Clears the old location's rows first, so an empty or failed fetch leaves no
                // stale rows on screen.
                groupedSchedules.Clear();
                await getEmployeeList();
            }
        }

        private void PickerSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            SortList();
        }

        /// <summary>
        /// Does nothing when there is no list or it is empty, so the displayed rows stay as they
        /// are.
        /// </summary>
        private void SortList()
        {
            if (scheduleModelList != null && scheduleModelList.Count > 0)
            {
                int selectedIndex = pickerSort.SelectedIndex;

                // Any index outside 0 to 2 leaves the current order and just refills the view;
                // OrderBy keeps equal keys in their existing order.
                switch (selectedIndex)
                {
                    // Start Time
                    case 0:
                        scheduleModelList = scheduleModelList.OrderBy(s => s.StartTime).ToList();
                        break;

                    // Employee Name
                    case 1:
                        scheduleModelList = scheduleModelList.OrderBy(s => s.EmployeeName).ToList();
                        break;

                    // Job Name
                    case 2:
                        scheduleModelList = scheduleModelList.OrderBy(s => s.JobName).ToList();
                        break;
                }

                // Refills item by item so the bound list view receives a change for each row.
                groupedSchedules.Clear();
                foreach (var sch in scheduleModelList)
                {
                    groupedSchedules.Add(sch);
                }
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Any failure below is caught and reported, and isFirstTimeLoading stays true, so
                // the next appearance tries again.
                if (isFirstTimeLoading)
                {
                    pickerUnit.Items.Clear();

                    // Units are fetched once per app run and cached in App.unitListGlobal for
                    // later pages.
                    if (App.unitListGlobal is null)
                    {
                        var res = await ServiceController.GetUnitList<List<ScheduleUnitModel>>(this);

                        if (res.IsOK)
                        {
                            unitList = res.Result;
                            App.unitListGlobal = unitList;
                        }
                        else
                        {
                            // On failure the page stays empty and the loading flags are not reset.
                            await DisplayAlert("Oops! Something went wrong", "Can't get unit list. Please try again later", "OK");
                            return;
                        }
                    }
                    else
                    {
                        unitList = App.unitListGlobal;
                    }

                    foreach (var u in unitList)
                    {
                        pickerUnit.Items.Add(u.UnitName);
                    }

                    // Changing the selection raises SelectedIndexChanged, whose handler sets
                    // UnitID and starts getEmployeeList; that sets isCallingAPI before its first
                    // await.
                    pickerUnit.SelectedIndex = 0;
                    // The location row is hidden when there is only one location to choose.
                    layoutUnit.IsVisible = pickerUnit.Items.Count > 1;

                    // Make sure the API is not called twice
                    if (isCallingAPI == false)
                    {
                        // Runs only if the selection change above did not already start a fetch.
                        await getEmployeeList();
                    }

                    loadingIndicator.IsVisible = IsBusy = false;
                    isFirstTimeLoading = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported only when cached schedules exist, because the report reads
                // identity fields from the first one.
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"Function", "OnAppearing" },
                        {"Where", "RosterPage.cs" },
                        {"Issue", ex.Message },
                        {"CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
                        {"UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
                        {"EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
                        {"CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
                        { "DeviceModel", App.DeviceModel },
                        { "DeviceID", App.DeviceID }
                    });

                    // Attach ex.StackTrace to the crash report
                    Crashes.GetErrorAttachments = (report) =>
                    {
                        return new[]
                        {
                            ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "log.txt")
                        };
                    };
                }
            }
        }

        // Get employee list base on selected company and unit ID
        private async System.Threading.Tasks.Task getEmployeeList()
        {
            isCallingAPI = true;

            // The date goes out as month-day-year with two-digit month and day, in the invariant
            // culture, whatever the device's culture is.
            var res = await ServiceController.GetEmployeeWorkingOnDate<List<ScheduleModel>>(this, model.CompanyID, UnitID, currentDate.ToString("MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture));
            if (res.IsOK)
            {
                scheduleModelList = res.Result;
                // A successful response with no body is treated as an empty list, so later Count
                // checks and SortList never see null.
                if (scheduleModelList is null)
                {
                    scheduleModelList = new List<ScheduleModel>();
                }

                // With results, SortList applies the current sort key; with none, the "No
                // employee" label shows and sorting is disabled.
                if (scheduleModelList.Count > 0)
                {
                    SortList();
                    lblNoEmployee.IsVisible = false;
                    pickerSort.IsEnabled = true;
                }
                else
                {
                    lblNoEmployee.IsVisible = true;
                    pickerSort.IsEnabled = false;
                }

            }
            else
            {
                // On failure, the method returns early and isCallingAPI stays true.
                IsBusy = false;
                return;
            }
            isCallingAPI = false;
        }
    }
}
