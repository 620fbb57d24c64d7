using SymeRia.Models;

namespace SymeRia.Controls;

public class PostRequestListView : Microsoft.Maui.Controls.ListView
{
    public Microsoft.Maui.Controls.DataTemplate? cellDataTemplate;
    public delegate void LblMyShiftBreakDetailTappedHandler(ScheduleModel model);
    public event LblMyShiftBreakDetailTappedHandler? lblMyShiftBreakDetailTapped;

    public delegate void LblAvailableShiftBreakDetailTappedHandler(AvailableShiftModel model);
    public event LblAvailableShiftBreakDetailTappedHandler? lblAvailableShiftBreakDetailTapped;

    public PostRequestListView()
    {
        cellDataTemplate = new Microsoft.Maui.Controls.DataTemplate(() =>
        {
            Microsoft.Maui.Controls.BoxView colorBoxView = new()
            {
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                WidthRequest = 10,
            };
            colorBoxView.SetBinding(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "DetailColor");

            Microsoft.Maui.Controls.Label lblTime = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.EndAndExpand,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
            };
            lblTime.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "DisplayTime");

            Microsoft.Maui.Controls.Label lblName = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
            };
            lblName.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "UnitName", stringFormat: "{0}");

            Microsoft.Maui.Controls.Label lblComment = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
            };
            lblComment.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "Comments");
            lblComment.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, "Visible");

            Microsoft.Maui.Controls.Label lblJobName = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation
            };
            lblJobName.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "JobName");


            Microsoft.Maui.Controls.Label lblStatus = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation
            };
            lblStatus.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "ShiftStatus");

            Microsoft.Maui.Controls.Label lblBreakDetail = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
            };
            lblBreakDetail.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "BreakDetail");

            Microsoft.Maui.Controls.Label lblShowMoreBtn = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, typeof(Microsoft.Maui.Controls.Label)),
                Text = " (details)",
                TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 255),
                LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
            };
            lblShowMoreBtn.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, "ShowMoreDetails");
            Microsoft.Maui.Controls.TapGestureRecognizer tgr = new();
            tgr.Tapped += Tap_Tapped;
            lblShowMoreBtn.GestureRecognizers.Add(tgr);
            Microsoft.Maui.Controls.Grid myGrid = new()
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand
            };
            myGrid.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition { Height = new Microsoft.Maui.GridLength(App.DeviceHeight / 10, Microsoft.Maui.GridUnitType.Absolute) });
            myGrid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = new Microsoft.Maui.GridLength(2, Microsoft.Maui.GridUnitType.Star) });
            myGrid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = new Microsoft.Maui.GridLength(1, Microsoft.Maui.GridUnitType.Star) });
            myGrid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition { Width = new Microsoft.Maui.GridLength(1, Microsoft.Maui.GridUnitType.Star) });
            myGrid.Add(new Microsoft.Maui.Controls.StackLayout()
            {
                Children = { lblTime, lblName }
            }, 0, 0);
            myGrid.Add(lblJobName, 1, 0);
            myGrid.Add(lblStatus, 2, 0);
            Microsoft.Maui.Controls.StackLayout breakLayout = new()
            {
                Padding = new Microsoft.Maui.Thickness(5, 0, 0, 0),
                Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                Spacing = 0,
                Children =
                {
                   lblBreakDetail,
                   lblShowMoreBtn
                }
            };
            breakLayout.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, "BreakVisible");
            return new Microsoft.Maui.Controls.ViewCell
            {
                View = new Microsoft.Maui.Controls.StackLayout()
                {
                    HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
                    Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
                    Children =
                {
                    colorBoxView,
                    new Microsoft.Maui.Controls.StackLayout()
                    {
                        Padding = new Microsoft.Maui.Thickness(10,0,0,0),
                        HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
                        Orientation = Microsoft.Maui.Controls.StackOrientation.Vertical,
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
        Microsoft.Maui.Controls.ViewCell cell = (((((sender as Microsoft.Maui.Controls.Label)!.Parent as Microsoft.Maui.Controls.StackLayout)!.Parent as Microsoft.Maui.Controls.StackLayout)!.Parent as Microsoft.Maui.Controls.StackLayout)!.Parent as Microsoft.Maui.Controls.ViewCell)!;
        if (cell.BindingContext.GetType() == typeof(ScheduleModel))
            lblMyShiftBreakDetailTapped?.Invoke((cell.BindingContext as ScheduleModel)!);
        else
            lblAvailableShiftBreakDetailTapped?.Invoke((cell.BindingContext as AvailableShiftModel)!);
    }
}
