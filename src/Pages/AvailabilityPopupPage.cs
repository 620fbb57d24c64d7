/*
 * Shows a modal popup for setting one weekday's availability for an employee, and reports the
 * user's choice back to its owner through three events. The constructor builds the whole UI from
 * the input model and fills the time pickers, either from the stored times or with a one-hour
 * slot. Changing the picker option shows or hides the time row and recolours the picker. Confirm
 * checks the chosen range against the first hour of the business day, then raises
 * BtnConfirmClicked with a new model. Cancel and Delete only raise their events, and the page
 * never pops itself.
 */
using SymeRia.Helpers;
using SymeRia.Models;
using Microsoft.Maui.Devices;
using Mopups.Pages;
using Microsoft.Maui.Graphics.Converters;

namespace SymeRia.Pages
{
    /// <summary>
    /// The popup keeps its state in its fields: the input model, the business-day start hour and
    /// the child views that the handlers read back.
    /// </summary>
    public class AvailabilityPopupPage : PopupPage
    {
        /// <summary>
        /// Raised only after the range check passes, with a new model built from the pickers rather
        /// than the input model.
        /// </summary>
        public delegate void BtnConfirmClickedHandler(EmployeeAvailabilityModel model);
        public event BtnConfirmClickedHandler BtnConfirmClicked;

        public delegate void BtnDeleteClickedHandler();
        public event BtnDeleteClickedHandler BtnDeleteClicked;

        public delegate void BtnCancelClickedHandler();
        public event BtnCancelClickedHandler BtnCancelClicked;

        /// <summary>
        /// Hour at which the business day starts. The constructor always overwrites the default,
        /// and this value serves as the earliest allowed start and as the filler time for "all day"
        /// choices.
        /// </summary>
        private short firstHourOfBusinessDay = 4;

        /// <summary>
        /// Kept so that CompanyID, UnitID and EmployeeID can be copied into the model sent on
        /// confirm.
        /// </summary>
        EmployeeAvailabilityModel model;
        /// <summary>
        /// Used to expand the model's DOW text into a full day name for the title.
        /// </summary>
        List<string> listWeekDays = new List<string> { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        /// <summary>
        /// Holds the start picker, a dash and the end picker, and is hidden while an "all day"
        /// option is selected.
        /// </summary>
        StackLayout layoutTime = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
            Orientation = StackOrientation.Horizontal
        };

        Button
            btnConfirm = new()
            {
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                Text = "OK",
                HorizontalOptions = LayoutOptions.FillAndExpand
            },
            btnCancel = new()
            {
                BackgroundColor = Colors.LightGray,
                Text = "Cancel",
                HorizontalOptions = LayoutOptions.FillAndExpand
            },
            btnDelete = new()
            {
                BackgroundColor = CustomColor.red_500.ToFormsColor(),
                Text = "Delete",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

        Label lblTitle = new Label()
        {
            Text = "Set Availability",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };

        Label lblDay = new()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            LineBreakMode = LineBreakMode.TailTruncation
        };

        Picker picker = new()
        {
            Title = "Select an option",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            TextColor = Colors.Black,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker))
        };

        TimePicker
           tpStartTime = new TimePicker
           {
               Format = "h:mm tt",
               HorizontalOptions = LayoutOptions.Center,
               FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker))
           },

           tpEndTime = new TimePicker
           {
               Format = "h:mm tt",
               HorizontalOptions = LayoutOptions.Center,
               FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker))
           };

        /// <summary>
        /// isPickerEnabled separates an existing entry (true: stored times are shown) from a new
        /// one (false: picker locked and a default slot offered).
        /// </summary>
        public AvailabilityPopupPage(EmployeeAvailabilityModel inputModel, short firstHour, bool isPickerEnabled, bool isBtnDeleteVisible, int numberOfRecords)
        {
            this.model = inputModel;
            this.lblDay.Text = inputModel.DOW;

            this.BackgroundColor = Colors.Black.WithAlpha(0.5f);

            // Matches case-insensitively by prefix, so "mon" gives "Monday". With no match,
            // weekDay is null and adds nothing to the title. DOW must not be null, because ToLower
            // is called on it.
            string weekDay = listWeekDays.FirstOrDefault(i => i.ToLower().StartsWith(inputModel.DOW.ToLower()));
            this.lblTitle.Text = isPickerEnabled ? "Set " + weekDay + " Availability" : "Add " + weekDay + (inputModel.Available == "Y" ? " Availability" : " Unavailability");

            this.firstHourOfBusinessDay = firstHour;
            // The order matters: SelectedIndex from the model picks by position. The handlers test
            // the Description texts for "all day" and "Available", and that test is
            // case-sensitive, so "Unavailable..." does not count as available.
            this.picker.ItemsSource = new List<AvailabilityFillModel>()
            {
                new AvailabilityFillModel { Description = "Available between...", SortOrder = "0" },
                new AvailabilityFillModel { Description = "Available all day", SortOrder = "1" },
                new AvailabilityFillModel { Description = "Unavailable between...", SortOrder = "2" },
                new AvailabilityFillModel { Description = "Unavailable all day", SortOrder = "3" },
            };
            this.picker.ItemDisplayBinding = new Binding("Description");
            this.picker.BackgroundColor = this.model.SelectedColor;

            // Subscribed before SelectedIndex is set, so the initial selection already hides the
            // time row for all-day options. No event fires if the index stays at -1.
            picker.SelectedIndexChanged += Picker_SelectedIndexChanged;

            // The handler runs here and may set both times to the business-day start. The branches
            // below then overwrite those times.
            this.picker.SelectedIndex = this.model.SelectedIndex;

            if (isPickerEnabled)
            {
                // The option can be changed only when the day has at most one record.
                this.picker.IsEnabled = (numberOfRecords <= 1 ? true : false);

                //this block applies if this is an existing availability item
                this.tpStartTime.Time = model.StartTime;
                this.tpEndTime.Time = model.EndTime;
            }
            else
            {
                //this block applies if this is a new availability item
                this.picker.IsEnabled = isPickerEnabled;

                //Support "all day" by having time range start at 1am and end at 2am, which will not go past end of business day
                if (this.model.EndTime == new TimeSpan(23, 59, 0))
                {
                    // Start 1:00 and end 2:00 stand in for the all-day case, as the comment above
                    // says.
                    this.tpStartTime.Time = new TimeSpan(1, 0, 0);
                    this.tpEndTime.Time = new TimeSpan(2, 0, 0);
                }
                else //start an hour after EndTime (e.g. if EndTime had already been set); end a single hour after that
                {
                    // Hours == 0 catches a sum that reaches midnight. For example, EndTime 17:00
                    // gives 18:00–19:00, and EndTime 23:00 gives start 0:00 and end 1:00, since
                    // 25:00 modulo a day is 1:00. EndTime 22:30 gives start 23:30 and end 0:00,
                    // not 0:30, because the Hours check fires first.
                    this.tpStartTime.Time = ((this.model.EndTime.Add(new TimeSpan(1, 0, 0)).Hours == 0 ? new TimeSpan(0, 0, 0) : this.model.EndTime.Add(new TimeSpan(1, 0, 0))));
                    this.tpEndTime.Time = ((this.model.EndTime.Add(new TimeSpan(2, 0, 0)).Hours == 0 ? new TimeSpan(0, 0, 0) : TimeSpan.FromTicks(this.model.EndTime.Add(new TimeSpan(2, 0, 0)).Ticks % TimeSpan.TicksPerDay)));
                }
            }

            // Wraps the picker so that the band behind it takes the model's colour.
            var cvPicker = new ContentView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = this.picker,
                BackgroundColor = this.model.SelectedColor
            };

            btnDelete.IsVisible = isBtnDeleteVisible;

            btnConfirm.Clicked += BtnConfirm_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
            btnDelete.Clicked += BtnDelete_Clicked;

            this.layoutTime.Children.Add(this.tpStartTime);
            this.layoutTime.Children.Add(new Label { Text = " - ", TextColor = Colors.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand });
            this.layoutTime.Children.Add(this.tpEndTime);

            // A single column: the picker goes in row 0 and the time row in row 1.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto, },
                    new RowDefinition { Height = GridLength.Auto, },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star, },
                },
            };

            grid.Add(cvPicker, 0, 0);
            grid.Add(layoutTime, 0, 1);

            StackLayout bottomButtons = new StackLayout()
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { btnConfirm, btnCancel, btnDelete }
            };


            Content = new StackLayout
            {
                BackgroundColor = Colors.Black.WithAlpha(0.5f),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new ScrollView()
                    {
                        // The width is a fraction of App.DeviceWidth: 0.7 on iOS tablets, 0.9 on
                        // iOS phones and 0.75 elsewhere.
                        Content = new StackLayout
                        {
                            IsClippedToBounds = true,
                            WidthRequest = App.DeviceWidth * (DeviceInfo.Platform == DevicePlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9) : 0.75),
                            Padding = DeviceInfo.Platform == DevicePlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                            Spacing = (DeviceInfo.Platform == DevicePlatform.iOS && Device.Idiom == TargetIdiom.Tablet) ? 40 : 5,
                            BackgroundColor = Colors.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                this.lblTitle,


                                new BoxView
                                {
                                    HeightRequest = 1,
                                    Color = Colors.Gray,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                },

                                grid,

                                bottomButtons
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Ignores a null selection, which happens when nothing is selected.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            AvailabilityFillModel itemSelected = picker.SelectedItem as AvailabilityFillModel;

            if (itemSelected != null)
            {
                if (itemSelected.Description.Contains("all day"))
                {
                    this.layoutTime.IsVisible = false;

                    // Setting both pickers to the same time makes the confirm handler take its
                    // equal-times branch. With a start hour of 4, the saved range becomes 4:00 to
                    // 3:59, a full business day.
                    this.tpStartTime.Time = new TimeSpan(this.firstHourOfBusinessDay, 0, 0);
                    this.tpEndTime.Time = new TimeSpan(this.firstHourOfBusinessDay, 0, 0);
                }
                else
                {
                    this.layoutTime.IsVisible = true;
                }

                // "Available" matches only the two options that begin with it.
                this.picker.BackgroundColor = itemSelected.Description.Contains("Available") ? Colors.LightGreen : CustomColor.red_300.ToFormsColor();
            }
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            BtnDeleteClicked?.Invoke();
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            BtnCancelClicked?.Invoke();
        }

        /// <summary>
        /// Validates the picker range against the business-day start, adjusts equal times, and then
        /// either warns the user or raises BtnConfirmClicked.
        /// </summary>
        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // The business day ends one minute before this time, so no range may cross it.
            TimeSpan minStartTime = new TimeSpan(this.firstHourOfBusinessDay, 0, 0);
            TimeSpan selectedStartTime = this.tpStartTime.Time;
            TimeSpan selectedEndTime = this.tpEndTime.Time;

            bool rangeWasValid = true;

            // With d = end − start in hours, this branch covers 0 < d < 23 and d ≤ −1, where d ≤
            // −1 is a range that wraps past midnight by at least an hour. Take start 22:00 and end
            // 2:00, with the day starting at 4: d is −20 and all three checks pass. Ranges with −1
            // < d < 0 or d ≥ 23 skip every check and are accepted unchanged.
            if (((selectedEndTime - selectedStartTime).TotalHours > 0 && (selectedEndTime - selectedStartTime).TotalHours < 23)
                || (!((selectedEndTime - selectedStartTime).TotalHours > -1 && (selectedEndTime - selectedStartTime).TotalHours <= 0) && (selectedEndTime - selectedStartTime).TotalHours < 23))
            {
                //1) time range falls inside the minimum start time
                if (selectedStartTime < minStartTime && minStartTime < selectedEndTime)
                {
                    // For example, 3:00–6:00 with the day starting at 4 crosses the boundary.
                    rangeWasValid = false;
                }

                //2) start of minimum start time falls between start/end
                if (minStartTime < selectedEndTime && selectedEndTime < selectedStartTime)
                {
                    // For example, 22:00–5:00 wraps past midnight and ends after 4:00.
                    rangeWasValid = false;
                }

                //3) date range wraps around the min start time
                if (selectedEndTime < selectedStartTime && selectedStartTime < minStartTime)
                {
                    // For example, 2:00–1:00 wraps all the way round, past 4:00.
                    rangeWasValid = false;
                }
            }
            else if ((selectedEndTime - selectedStartTime).TotalHours == 0)
            {
                //equal start and end times: an end of 0:00 means "all day" (which is equal to 23:59),
                //otherwise the end is moved back by one minute
                if (selectedEndTime == new TimeSpan(0, 0, 0))
                {
                    selectedEndTime = new TimeSpan(23, 59, 0);
                }
                else
                {
                    // For example, 4:00–4:00 becomes 4:00–3:59. If the start hour is 0, the end
                    // 0:00 is turned into 23:59 instead.
                    selectedEndTime = selectedEndTime.Subtract(new TimeSpan(0, 1, 0));
                }
            }

            if (!rangeWasValid)
            {
                // Shows the last minute of the business day, such as 3:59 AM for a start hour of
                // 4. No event is raised, so the popup stays open for another try.
                await DisplayAlert("Notice", "The time range you selected extends past the end of the business day (" + DateTime.Today.Add(new TimeSpan(this.firstHourOfBusinessDay - 1, 59, 0)).ToString("h:mm tt") + "). Please select a shorter time range.", "OK");
            }
            else
            {
                // Stays empty when no option is selected.
                string didSelectAvailable = "";

                AvailabilityFillModel itemSelected = picker.SelectedItem as AvailabilityFillModel;
                if (itemSelected != null)
                {
                    didSelectAvailable = (itemSelected.Description.Contains("Available") ? "Y" : "N");
                }

                // Times come from the adjusted picker values, and the IDs come from the original
                // model.
                EmployeeAvailabilityModel newModel = new EmployeeAvailabilityModel()
                {
                    DOW = lblDay.Text,
                    Available = didSelectAvailable,
                    FirstHourOfBusinessDay = this.firstHourOfBusinessDay,
                    StartHour = selectedStartTime.Hours,
                    StartMinute = selectedStartTime.Minutes,
                    EndHour = selectedEndTime.Hours,
                    EndMinute = selectedEndTime.Minutes,
                    CompanyID = model.CompanyID,
                    UnitID = model.UnitID,
                    EmployeeID = model.EmployeeID,
                    SelectedIndex = picker.SelectedIndex
                };

                BtnConfirmClicked?.Invoke(newModel);
            }
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the popup can close only through
        /// its owner's event handlers.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
