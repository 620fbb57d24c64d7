/*
 * Displays request-off entries as a grouped list, with one row of black text per item and a Cancel
 * button beside it. The constructor builds two templates. The item template binds labels to
 * DisplayTime, RequestedAt, Reason and Status. The group header template shows each group's Key in
 * bold. Pressing Cancel climbs from the button to its ViewCell and raises BtnCancelClicked with
 * that cell's item, so the hosting page decides what cancelling does.
 */
using SymeRia.Helpers;
using SymeRia.Models;

namespace SymeRia.Controls
{
    public class RequestOffListView : ListView
    {
        /// <summary>
        /// The caching strategy is a ListView constructor argument, so it can only be passed
        /// through to the base here, before the templates are set.
        /// </summary>
        public RequestOffListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            // The factory runs once for each cell the list creates. Each run builds new labels and
            // a new button and subscribes the handler to that button.
            ItemTemplate = new DataTemplate(() =>
            {
                var displayTimeLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                // Binding paths are resolved against the row's item, so these names must match
                // properties on the objects in ItemsSource.
                displayTimeLabel.SetBinding(Label.TextProperty, new Binding("DisplayTime"));
                var requestedAtLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                requestedAtLabel.SetBinding(Label.TextProperty, new Binding("RequestedAt"));
                Label reasonLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                reasonLabel.SetBinding(Label.TextProperty, new Binding("Reason"));
                Label statusLabel = new Label { TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));

                var mainStack = new StackLayout()
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        displayTimeLabel,
                        requestedAtLabel,
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Label
                                    {
                                        // The fixed caption and the bound reasonLabel sit side by
                                        // side in a horizontal stack, so the comment text follows
                                        // its caption on one line.
                                        Text = "Comment:",
                                        TextColor = Color.FromRgb(0, 0, 0),
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Start,
                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                        LineBreakMode = LineBreakMode.TailTruncation
                                    },
                                    reasonLabel
                                }
                            },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Label
                                    {
                                        Text = "Status:",
                                        TextColor = Color.FromRgb(0, 0, 0),
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Start,
                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                        LineBreakMode = LineBreakMode.TailTruncation
                                    }
                                    , statusLabel
                                }
                                }
                                }
                };

                Button btnCancel = new Button()
                {
                    Text = "Cancel",
                    BackgroundColor = Helpers.CustomColor.blue_400.ToFormsColor(),
                    TextColor = Color.FromRgb(255, 255, 255),
                    HeightRequest = (App.DeviceHeight / 10) * 0.6,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                };
                // Every cell's button shares this one handler, which tells rows apart only by the
                // cell it climbs to.
                btnCancel.Clicked += BtnCancel_Clicked;

                // The one star row fills the cell height. The 7:3 star columns split the width, so
                // a 300-wide row gives 210 to the text and 90 to the button.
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
                // This Add overload takes the column before the row, so the text goes in column 0
                // and the button in column 1.
                grid.Add(mainStack, 0, 0);
                grid.Add(btnCancel, 1, 0);

                // The button's parent is the grid and the grid's parent is this cell.
                // BtnCancel_Clicked depends on exactly this nesting.
                return new ViewCell { View = grid };

            });
            // With grouping on, ItemsSource must be a collection of groups. Each group is itself
            // enumerable and exposes the Key bound below.
            IsGroupingEnabled = true;
            GroupHeaderTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label { TextColor = CustomColor.blue_800.ToFormsColor(), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Key"));

                var headerView = new ContentView { Content = nameLabel, Padding = new Thickness(0, 8, 0, 2), HorizontalOptions = LayoutOptions.FillAndExpand };

                var headerLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Spacing = 0,
                    Children = { headerView }
                };

                return new ViewCell { View = headerLayout };
            });
        }

        /// <summary>
        /// Subscribers receive the item of the row whose Cancel button was pressed.
        /// </summary>
        public event BtnCancelClickedHandler BtnCancelClicked;

        public delegate void BtnCancelClickedHandler(RequestOffModel model);

        void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // The as casts assume button, then Grid, then ViewCell. If the button is placed inside
            // another layout, item becomes null and the next line throws.
            ViewCell item = ((sender as Button).Parent as Grid).Parent as ViewCell;
            // If the cell's item is not a RequestOffModel, subscribers get null. The ?. skips
            // raising when nothing is subscribed.
            BtnCancelClicked?.Invoke(item.BindingContext as RequestOffModel);
        }
    }
}
