/*
 * Builds a list of schedule rows. Each row is bound to a ScheduleModel and shows the employee,
 * time and job, a break line with an optional " (details)" link, and a Request button at the
 * right. The caching strategy given to the constructor goes straight to the base ListView. The
 * DataTemplate factory makes every cell with its own controls. The button and the link raise
 * events carrying the row's model, so the list keeps no state and leaves each action to its
 * handlers. Bindings name model properties by string, so renaming one of those properties gives no
 * compile error.
 */
using SymeRia.Helpers;
using SymeRia.Models;

namespace SymeRia.Controls
{
    public class RosterListView : ListView
    {
        public RosterListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                nameLabel.SetBinding(Label.TextProperty, new Binding("EmployeeName"));
                var timeLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                timeLabel.SetBinding(Label.TextProperty, new Binding("DisplayTime"));
                var jobLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                jobLabel.SetBinding(Label.TextProperty, new Binding("JobName"));
                // WordWrap here, unlike the truncating labels above, lets a long break description
                // run over several lines.
                var breakDetailLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.WordWrap };
                breakDetailLabel.SetBinding(Label.TextProperty, new Binding("BreakDetail"));

                var detailLabel = new Label
                {
                    Text = " (details)",
                    TextColor = Color.FromRgb(0, 0, 255),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // Bound only to ShowMoreDetails, but it sits inside breakLayout, so it is also
                // hidden whenever BreakVisible is false.
                detailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreDetails"));
                var tapDetail = new TapGestureRecognizer();
                tapDetail.Tapped += LblDetail_Tapped;
                detailLabel.GestureRecognizers.Add(tapDetail);

                var breakLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children = { breakDetailLabel, detailLabel }
                };
                // BreakVisible is true when NumberOfBreaks is not 0, so a row with no breaks hides
                // both the break text and the link.
                breakLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BreakVisible"));

                var mainStack = new StackLayout()
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { nameLabel, timeLabel, jobLabel, breakLayout }
                };

                // The height is a tenth of App.DeviceHeight times 0.6; for 800 that is 80 × 0.6 =
                // 48.
                Button btnRequest = new Button()
                {
                    Text = "Request",
                    BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                    TextColor = Color.FromRgb(255, 255, 255),
                    HeightRequest = (App.DeviceHeight / 10) * 0.6,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                };
                btnRequest.Clicked += BtnRequest_Clicked;

                // Star widths of 7 and 3 give the text 70% and the button 30% of the row.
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
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                    }
                };
                grid.Add(mainStack, 0, 0);
                grid.Add(btnRequest, 1, 0);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Raised when a row's Request button is clicked, with that row's model.
        /// </summary>
        public event BtnRequestClickedHandler BtnRequestClicked;

        public delegate void BtnRequestClickedHandler(ScheduleModel model);

        /// <summary>
        /// Raised when a row's " (details)" link is tapped, with that row's model.
        /// </summary>
        public event LblDetailTappedHandler lblDetailTapped;

        public delegate void LblDetailTappedHandler(ScheduleModel model);

        void BtnRequest_Clicked(object sender, EventArgs e)
        {
            // Handlers receive null if the button's BindingContext is not a ScheduleModel.
            BtnRequestClicked?.Invoke((sender as Button).BindingContext as ScheduleModel);
        }

        void LblDetail_Tapped(object sender, EventArgs e)
        {
            // Handlers receive null if the label's BindingContext is not a ScheduleModel.
            lblDetailTapped?.Invoke((sender as Label).BindingContext as ScheduleModel);
        }
    }
}
