/*
 * Builds a page that shows one scheduled shift and lets the user send a request to pick it up,
 * with an optional message. The constructor lays out date, time, break, unit and job labels, a
 * message editor and a send button. These sit inside a RelativeLayout that also overlays a loading
 * indicator, and the whole thing is wrapped in a ScrollView. When the button is clicked, the
 * handler copies the editor text into the model's Comments, posts the model through
 * ServiceController and reports the outcome in an alert. While the post is pending, the button is
 * disabled and the indicator is shown.
 */
using Microsoft.Maui.Controls.Compatibility;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;
public class RequestToTradePage : ContentPage
{
    /// <summary>
    /// Set once in the constructor; the click handler writes Comments onto it just before posting
    /// it.
    /// </summary>
    ScheduleModel model;
    /// <summary>
    /// Starts hidden but already running, so the click handler only has to toggle IsVisible to show
    /// or hide it.
    /// </summary>
    CustomActivityIndicator loadingIndicator = new() { IsVisible = false, IsRunning = true, Color = CustomColor.blue_400.ToFormsColor() };
    Button btnSend = new() { Text = "Send Request", HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor(), TextColor = Color.FromRgb(255, 255, 255) };
    Editor editorMessage = new() { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.gray_200.ToFormsColor() };
    /// <summary>
    /// Uses the medium named size on phones and the large one on every other idiom.
    /// </summary>
    Label lblMessage = new() { Text = "Message: ", FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Large, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0) };
    /// <summary>
    /// Holds the "Shift Information" heading and the framed details; the bottom margin of 20
    /// separates them from the message editor below.
    /// </summary>
    StackLayout layoutMain = new() { IsVisible = true, VerticalOptions = LayoutOptions.Fill, Spacing = 10, Margin = new(0, 0, 0, 20) };
    
    public RequestToTradePage(ScheduleModel inputModel)
    {
        Title = "Request To Pick Shift";
        model = inputModel;

        Label lblDate = new()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = $"Date: {inputModel.BusinessDate.ToString("D")}"
        };

        Label lblTime = new()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = $"Time: {inputModel.DisplayTime}"
        };

        // Summary line for the breaks, shown only when NumberOfBreaks is nonzero; the five labels
        // below add per-break detail.
        Label lblBreak = new()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = inputModel.BreakDetail,
            IsVisible = inputModel.NumberOfBreaks != 0
        };

        // The five per-break labels start empty and hidden and are filled in only when
        // ShowMoreDetails is set and that break's length is positive.
        Label lblBreak1 = new() { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };
        Label lblBreak2 = new() { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };
        Label lblBreak3 = new() { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };
        Label lblBreak4 = new() { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };
        Label lblBreak5 = new() { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };

        Label lblUnit = new()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = $"Unit: {inputModel.UnitName}"
        };

        Label lblJob = new()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = $"Job: {inputModel.JobName}"
        };

        if (inputModel.ShowMoreDetails)
        {
            if (model.Break1Length > 0)
            {
                // The leading spaces indent the line under the summary, and :t formats in the
                // current culture's short time. For example, length 30 from 12:00 to 12:30, paid,
                // gives "30 min (12:00 PM - 12:30 PM), paid" in an en-US culture.
                lblBreak1.Text = $"       {model.Break1Length} min ({model.Break1StartMinute:t} - {model.Break1EndMinute:t}){(model.Break1IsPaid ? ", paid" : "")}";
                lblBreak1.IsVisible = true;
            }

            if (model.Break2Length > 0)
            {
                lblBreak2.Text = $"       {model.Break2Length} min ({model.Break2StartMinute:t} - {model.Break2EndMinute:t}){(model.Break2IsPaid ? ", paid" : "")}";
                lblBreak2.IsVisible = true;
            }

            if (model.Break3Length > 0)
            {
                lblBreak3.Text = $"       {model.Break3Length} min ({model.Break3StartMinute:t} - {model.Break3EndMinute:t}){(model.Break3IsPaid ? ", paid" : "")}";
                lblBreak3.IsVisible = true;
            }

            if (model.Break4Length > 0)
            {
                lblBreak4.Text = $"       {model.Break4Length} min ({model.Break4StartMinute:t} - {model.Break4EndMinute:t}){(model.Break4IsPaid ? ", paid" : "")}";
                lblBreak4.IsVisible = true;
            }

            if (model.Break5Length > 0)
            {
                lblBreak5.Text = $"       {model.Break5Length} min ({model.Break5StartMinute:t} - {model.Break5EndMinute:t}){(model.Break5IsPaid ? ", paid" : "")}";
                lblBreak5.IsVisible = true;
            }
        }

        StackLayout stackLblBreaks = new() 
        {
            Orientation = StackOrientation.Vertical, 
            Children = { lblBreak, lblBreak1, lblBreak2, lblBreak3, lblBreak4, lblBreak5 } 
        };

        // When the summary and every detail label are hidden, the whole breaks stack is hidden
        // too, so stackLblShiftInfo does not keep a spaced slot for an empty block.
        if (!lblBreak.IsVisible && !lblBreak1.IsVisible && !lblBreak2.IsVisible && !lblBreak3.IsVisible && !lblBreak4.IsVisible && !lblBreak5.IsVisible)
        {
            stackLblBreaks.IsVisible = false;
        }

        StackLayout stackLblShiftInfo = new()
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 10,
            Children = { lblDate, lblTime, stackLblBreaks, lblUnit, lblJob }
        };


        StackLayout editMsgLayout = new()
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children = { lblMessage, editorMessage }
        }; 
            
        layoutMain.Children.Add(new Label { Text = "Shift Information", FontSize = 18, TextColor=Color.FromRgb(0, 0, 0), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center });
        layoutMain.Children.Add(new Frame { BackgroundColor = Color.FromRgb(255, 255, 255), Content = stackLblShiftInfo, HasShadow = false, Padding = 10 });

        // A RelativeLayout is used so the loading indicator can be positioned on top of the form
        // rather than stacked after it.
        RelativeLayout rl = new()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        // The form is pinned at 0,0 with the parent's width and height; the inner stack expands
        // while the button row stays at the end.
        rl.Children.Add(new StackLayout
        {
            Spacing = 10,
            Padding = App.PagePadding,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children = {
                new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        layoutMain,
                        editMsgLayout
                    }
                },
                new StackLayout
                {
                    VerticalOptions=LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        btnSend,
                    }
                }
            },
        }, Constraint.Constant(0), Constraint.Constant(0),Constraint.RelativeToParent(parent => parent.Width),Constraint.RelativeToParent(parent => parent.Height));

        // Measures the indicator's requested width against the parent's size; the same width is
        // subtracted on both axes to centre it.
        Func<RelativeLayout, double> getAIWidth = (parent) => { return loadingIndicator.Measure(parent.Width, parent.Height).Request.Width; };
        rl.Children.Add(loadingIndicator,
            Constraint.RelativeToParent(parent =>
            {
                // Centres horizontally on the device width, e.g. DeviceWidth 400 and indicator
                // width 40 give x = 180.
                return App.DeviceWidth / 2 - getAIWidth(parent) / 2;
            }),
            Constraint.RelativeToParent(parent =>
            {
                // Places the indicator around one third of the way down the device height rather
                // than at the vertical centre.
                return App.DeviceHeight / 3 - getAIWidth(parent) / 2;
            }),
            null);

        // The ScrollView lets the page scroll when its content is taller than the screen.
        Content = new ScrollView { Content = rl };

        btnSend.Clicked += BtnSend_Clicked;
    }


    private async void BtnSend_Clicked(object sender, EventArgs e)
    {
        // Disabling the button keeps repeated taps from posting the same request again while the
        // first call is pending.
        btnSend.IsEnabled = false;
        loadingIndicator.IsVisible = true;

        // A null or empty editor text is stored as "", so the posted model never carries a null
        // Comments.
        model.Comments = string.IsNullOrEmpty(editorMessage.Text) ? "" : editorMessage.Text;

        ServiceResult<bool> result = await ServiceController.PostRequestToPickShift<bool>(this, model);
       
        // Success requires both a transport-level IsOK and a true Result; if either is false, the
        // error alert is shown.
        if (result.IsOK && result.Result)
        {
            // A shift whose EmployeeName is "Unassigned" is reported as going to "your manager";
            // otherwise the alert names the assigned employee.
            await DisplayAlert("Notice", "Your request has been submitted to " + (model.EmployeeName == "Unassigned" ? "your manager" : model.EmployeeName), "OK");
            // The page is popped only when the navigation stack has entries.
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
            // The editor is cleared after navigating back, so this page instance holds no leftover
            // text if it is shown again.
            editorMessage.ClearValue(Editor.TextProperty);
        }
        else 
        {
            await DisplayAlert("Notice", "There is an error when sending your request to pick this shift. Please try again later", "OK");
        }

        // Reached after either alert, restoring the button and hiding the indicator so the user
        // can retry.
        loadingIndicator.IsVisible = false;
        btnSend.IsEnabled = true;
    }

}
