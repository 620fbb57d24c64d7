using SymeRia.Models;

namespace SymeRia.Controls
{
    /// <summary>
    /// Schedule rows: a colour strip taken from DetailColor, time and unit, job, and an optional
    /// break line with a "(details)" link that raises lblDetailTapped.
    /// </summary>
    public class ScheduleListView : ListView
    {
        public ScheduleListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // A strip 10 units wide; Fill makes it stretch to the full height of the row.
                var colorBoxView = new BoxView { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Start, WidthRequest = 10 };
                colorBoxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DetailColor"));

                var timeLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.EndAndExpand, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                timeLabel.SetBinding(Label.TextProperty, new Binding("DisplayTime"));
                var unitLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.StartAndExpand, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                unitLabel.SetBinding(Label.TextProperty, new Binding("UnitName"));
                var jobLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                jobLabel.SetBinding(Label.TextProperty, new Binding("JobName"));
                var breakDetailLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.WordWrap };
                breakDetailLabel.SetBinding(Label.TextProperty, new Binding("BreakDetail"));

                var detailLabel = new Label
                {
                    Text = " (details)",
                    TextColor = Color.FromRgb(0, 0, 255),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                detailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreDetails"));
                var tapDetail = new TapGestureRecognizer();
                tapDetail.Tapped += LblDetail_Tapped;
                detailLabel.GestureRecognizers.Add(tapDetail);

                // The row height is fixed at a tenth of App.DeviceHeight (800 gives 80), whatever
                // the labels hold. The 2 : 1 columns give time and unit two thirds of the width
                // and the job one third.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };
                // The time is pushed toward the end and the unit toward the start, so they meet
                // near the middle of the fixed-height row.
                grid.Add(new StackLayout { Children = { timeLabel, unitLabel } }, 0, 0);
                grid.Add(jobLabel, 1, 0);

                var breakLayout = new StackLayout
                {
                    Padding = new Thickness(5, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children = { breakDetailLabel, detailLabel }
                };
                // When BreakVisible is false the whole break line hides, "(details)" included,
                // whatever ShowMoreDetails says.
                breakLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BreakVisible"));

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            colorBoxView,
                            new StackLayout
                            {
                                Padding = new Thickness(10, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Spacing = 0,
                                Children = { grid, breakLayout }
                            }
                        }
                    }
                };
            });
        }

        public event LblDetailTappedHandler lblDetailTapped;

        public delegate void LblDetailTappedHandler(ScheduleModel model);

        void LblDetail_Tapped(object sender, EventArgs e)
        {
            // The label inherits the row's context; the model is null if that is not a
            // ScheduleModel.
            lblDetailTapped?.Invoke((sender as Label).BindingContext as ScheduleModel);
        }
    }
}
