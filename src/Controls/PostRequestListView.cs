/*
 * Shows a list of shift entries, each row built in code from a template bound to the item's
 * DetailColor, DisplayTime, UnitName, Comments, JobName, ShiftStatus and BreakDetail, plus the
 * Visible, ShowMoreDetails and BreakVisible flags. The constructor creates the template once and
 * sets it as ItemTemplate. Tapping a row's blue " (details)" label climbs from the label to its
 * ViewCell and raises one of two events with that row's item. Which event fires depends on the
 * item's exact runtime type.
 */
using SymeRia.Models;

namespace SymeRia.Controls;

public class PostRequestListView : ListView
{
    /// <summary>
    /// Built in the constructor and then assigned to ItemTemplate.
    /// </summary>
    public DataTemplate? cellDataTemplate;
    public delegate void LblMyShiftBreakDetailTappedHandler(ScheduleModel model);
    /// <summary>
    /// Raised only when the tapped row's binding context is exactly a ScheduleModel; a subclass
    /// would take the other path.
    /// </summary>
    public event LblMyShiftBreakDetailTappedHandler? lblMyShiftBreakDetailTapped;

    public delegate void LblAvailableShiftBreakDetailTappedHandler(AvailableShiftModel model);
    /// <summary>
    /// Raised for every other binding context type; because of the `as` cast, a context that is not
    /// an AvailableShiftModel is passed as null.
    /// </summary>
    public event LblAvailableShiftBreakDetailTappedHandler? lblAvailableShiftBreakDetailTapped;

    public PostRequestListView()
    {
        // The factory runs for each cell the list creates, so every row gets its own controls and
        // its own tap recognizer.
        cellDataTemplate = new DataTemplate(() =>
        {
            BoxView colorBoxView = new()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 10,
            };
            // A 10-unit-wide strip that stretches to the row's height, coloured by DetailColor.
            colorBoxView.SetBinding(VisualElement.BackgroundColorProperty, "DetailColor");

            Label lblTime = new()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lblTime.SetBinding(Label.TextProperty, "DisplayTime");

            Label lblName = new()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lblName.SetBinding(Label.TextProperty, "UnitName", stringFormat: "{0}");

            Label lblComment = new()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            lblComment.SetBinding(Label.TextProperty, "Comments");
            // The comment line takes up space only while Visible is true.
            lblComment.SetBinding(VisualElement.IsVisibleProperty, "Visible");

            Label lblJobName = new()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblJobName.SetBinding(Label.TextProperty, "JobName");


            Label lblStatus = new()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblStatus.SetBinding(Label.TextProperty, "ShiftStatus");

            Label lblBreakDetail = new()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            lblBreakDetail.SetBinding(Label.TextProperty, "BreakDetail");

            Label lblShowMoreBtn = new()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = " (details)",
                TextColor = Color.FromRgb(0, 0, 255),
                LineBreakMode = LineBreakMode.WordWrap
            };
            // The link shows only when ShowMoreDetails is true, and only if BreakVisible also
            // leaves its parent breakLayout visible.
            lblShowMoreBtn.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreDetails");
            TapGestureRecognizer tgr = new();
            // Every row reports to this same list instance, so one handler serves all rows.
            tgr.Tapped += Tap_Tapped;
            lblShowMoreBtn.GestureRecognizers.Add(tgr);
            Grid myGrid = new()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The top row has a fixed height of one tenth of App.DeviceHeight, so a device height
            // of 800 gives 80 units whatever the text length.
            myGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.DeviceHeight / 10, GridUnitType.Absolute) });
            // The columns split 2:1:1, so on a 400-unit width the time and name get 200 and the
            // job and status get 100 each.
            myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            myGrid.Add(new StackLayout()
            {
                Children = { lblTime, lblName }
            }, 0, 0);
            myGrid.Add(lblJobName, 1, 0);
            myGrid.Add(lblStatus, 2, 0);
            StackLayout breakLayout = new()
            {
                Padding = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Children =
                {
                   lblBreakDetail,
                   lblShowMoreBtn
                }
            };
            // Hiding this layout also hides the details link inside it.
            breakLayout.SetBinding(VisualElement.IsVisibleProperty, "BreakVisible");
            return new ViewCell
            {
                View = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                {
                    colorBoxView,
                    new StackLayout()
                    {
                        Padding = new Thickness(10,0,0,0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        Children =
                        {
                            myGrid,
                            lblComment,
                            breakLayout,
                        }
                    }
                }
                }
            };
        });
        ItemTemplate = cellDataTemplate;
    }
    void Tap_Tapped(object? sender, EventArgs e)
    {
        // The four Parent steps follow the template's nesting: label, breakLayout, the inner
        // vertical StackLayout, the outer horizontal StackLayout, then the ViewCell. If that
        // nesting changes, an `as` cast yields null and the next Parent access or the binding
        // context read throws.
        ViewCell cell = (((((sender as Label)!.Parent as StackLayout)!.Parent as StackLayout)!.Parent as StackLayout)!.Parent as ViewCell)!;
        // This compares exact types with GetType(), not with `is`, so a derived schedule type goes
        // to the else branch.
        if (cell.BindingContext.GetType() == typeof(ScheduleModel))
            lblMyShiftBreakDetailTapped?.Invoke((cell.BindingContext as ScheduleModel)!);
        else
            lblAvailableShiftBreakDetailTapped?.Invoke((cell.BindingContext as AvailableShiftModel)!);
    }
}
