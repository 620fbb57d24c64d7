/*
 * Builds a list whose rows each edit one EmployeeAvailabilityModel: the day, an
 * Available/Unavailable picker, the time range and a "+" to add a range. The DataTemplate factory
 * makes every cell, so each cell has its own controls and its own isSettingPicker flag. When a
 * cell gets a model, the picker is set from that model. When the user changes the picker, the
 * model's Available, SelectedIndex and colour are updated and PickerIndexChanged is raised.
 * Tapping "+" raises ItemAdded with the row's model, so the list itself keeps no data and leaves
 * both actions to its handlers.
 */
using SymeRia.Models;

namespace SymeRia.Controls
{
    public class AvailabilityListView : ListView
    {
        public AvailabilityListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // Set while BindingContextChanged writes SelectedIndex, so the
                // SelectedIndexChanged that this write fires neither changes the model nor raises
                // PickerIndexChanged; without it, binding or recycling a cell would look like a
                // user edit.
                bool isSettingPicker = false;

                var dayLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                dayLabel.SetBinding(Label.TextProperty, new Binding("DOW"));
                var timeLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                timeLabel.SetBinding(Label.TextProperty, new Binding("DisplayTime"));

                var availablePicker = new Picker
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.FromRgb(0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker))
                };
                // Both handlers rely on this order: index 0 means "Y" and index 1 means "N".
                availablePicker.Items.Add("Available");
                availablePicker.Items.Add("Unavailable");
                availablePicker.BindingContextChanged += (s, e) =>
                {
                    var model = availablePicker.BindingContext as EmployeeAvailabilityModel;
                    if (model != null)
                    {
                        isSettingPicker = true;
                        // Only "N" selects Unavailable; "Y", null or any other value shows
                        // Available.
                        availablePicker.SelectedIndex = model.Available == "N" ? 1 : 0;
                        availablePicker.BackgroundColor = model.SelectedColor;
                        isSettingPicker = false;
                    }
                };
                availablePicker.SelectedIndexChanged += (s, e) =>
                {
                    var model = availablePicker.BindingContext as EmployeeAvailabilityModel;
                    // SelectedIndex is -1 when nothing is selected, and that case is skipped.
                    if (!isSettingPicker && model != null && availablePicker.SelectedIndex >= 0)
                    {
                        // Worked through the step that follows: with model.SelectedIndex 3, 3 % 2
                        // = 1, so choosing Available gives 1 and Unavailable gives 3; starting
                        // from 0, they give 0 and 2.
                        model.Available = availablePicker.SelectedIndex == 0 ? "Y" : "N";
                        // Keep "between" / "all day" and switch the availability half of the popup's options.
                        model.SelectedIndex = (model.SelectedIndex % 2) + (model.Available == "Y" ? 0 : 2);
                        // SelectedColor is derived from Available, so it is read only after
                        // Available has been set, and handlers then see the updated model.
                        availablePicker.BackgroundColor = model.SelectedColor;
                        PickerIndexChanged?.Invoke(model);
                    }
                };

                var addLabel = new Label
                {
                    Text = "+",
                    TextColor = Color.FromRgb(0, 0, 255),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };
                var tapAdd = new TapGestureRecognizer();
                // The tap's sender is this label, whose BindingContext is the row's model.
                tapAdd.Tapped += LblAdd_Tapped;
                addLabel.GestureRecognizers.Add(tapAdd);

                // Star widths of 2 : 2.5 : 4.5 : 1 out of 10 give the day 20%, the picker 25%, the
                // time 45% and the "+" 10% of the row.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };
                grid.Add(dayLabel, 0, 0);
                grid.Add(availablePicker, 1, 0);
                grid.Add(timeLabel, 2, 0);
                grid.Add(addLabel, 3, 0);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Raised when a row's "+" is tapped, with that row's model.
        /// </summary>
        public event ItemAddHandler ItemAdded;

        public delegate void ItemAddHandler(EmployeeAvailabilityModel model);

        /// <summary>
        /// Raised only after a user's picker change has been written to the model.
        /// </summary>
        public event PickerIndexChangedHandler PickerIndexChanged;

        public delegate void PickerIndexChangedHandler(EmployeeAvailabilityModel model);

        void LblAdd_Tapped(object sender, EventArgs e)
        {
            // Handlers receive null if the label's BindingContext is not an
            // EmployeeAvailabilityModel.
            ItemAdded?.Invoke((sender as Label).BindingContext as EmployeeAvailabilityModel);
        }
    }
}
