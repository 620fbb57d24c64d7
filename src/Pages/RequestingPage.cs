/*
 * Shows one shift's details with a single action button that either requests the shift or unposts
 * the user's own shift, then returns to the previous page on success. The constructor builds the
 * whole layout once from the model and the isRequestingOwnShift flag. That flag sets the button's
 * text, and the click handler later reads the text back to pick which service call to make.
 * OnAppearing fills in who has requested the shift. A spinner drawn over the form with a
 * RelativeLayout is visible only while a submit is in progress.
 */
using CommunityToolkit.Maui.Markup;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

using Mopups.Services;
using Mopups.Pages;


using RelativeLayout = Microsoft.Maui.Controls.Compatibility.RelativeLayout;
using Constraint = Microsoft.Maui.Controls.Compatibility.Constraint;

namespace SymeRia.Pages;

public class RequestingPage : ContentPage
{
    /// <summary>
    /// Shared by the constructor, OnAppearing and the click handler; the click handler changes
    /// fields on it before sending it.
    /// </summary>
    AvailableShiftModel model;
    Button btnSubmit;
    Label lblRequest;
    /// <summary>
    /// Created running but hidden, so showing and hiding it is done only through IsVisible in the
    /// click handler.
    /// </summary>
    CustomActivityIndicator ai;

    /// <summary>
    /// Builds the labels, the break rows and the button, then nests them in a StackLayout inside a
    /// RelativeLayout inside a ScrollView.
    /// </summary>
    public RequestingPage(AvailableShiftModel inputModel, bool isRequestingOwnShift)
	{
        lblRequest = new Label()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Requested by: "
        };

        ai = new CustomActivityIndicator
        {
            IsVisible = false,
            IsRunning = true,
            Color = CustomColor.blue_400.ToFormsColor()
        };


        model = inputModel;
        Title = "Requesting Shift";
        Label lbldate, lbltime, lbljob, lblunit, lblbreaks;
        // Visible only when NumberOfBreaks is nonzero, so a shift with no breaks shows no summary
        // line.
        lblbreaks = new Label() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text = inputModel.BreakDetail, TextColor = Color.FromRgb(0, 0, 0), IsVisible = inputModel.NumberOfBreaks != 0 };
        lbldate = new Label()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Date: " + inputModel.BusinessDate.ToString("D")
        };
        lbltime = new Label()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Time: " + inputModel.DisplayTime
        };
        #region More details for breaks

        // The five break rows start empty and hidden; each one is filled and shown below only when
        // ShowMoreDetails is set and that break's length is above zero.
        Label brk1 = new Label
        {
            Text = "",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Color.FromRgb(0, 0, 0),
            IsVisible = false,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        };
            
        Label brk2 = new Label
        {
            Text = "",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Color.FromRgb(0, 0, 0),
            IsVisible = false,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        };
        Label brk3 = new Label
        {
            Text = "",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Color.FromRgb(0, 0, 0),
            IsVisible = false,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        };
        Label brk4 = new Label
        {
            Text = "",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Color.FromRgb(0, 0, 0),
            IsVisible = false,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        };
        Label brk5 = new Label
        {
            Text = "",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Color.FromRgb(0, 0, 0),
            IsVisible = false,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        };

        #endregion

        lbljob = new Label()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Job: " + inputModel.JobName
        };
        lblunit = new Label()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Unit: " + inputModel.UnitName
        };

        btnSubmit = new Button
        {
            Text = isRequestingOwnShift ? "Unpost this shift" : "Request this shift",
            TextColor = Color.FromRgb(255, 255, 255),
            BackgroundColor = isRequestingOwnShift ? CustomColor.red_300.ToFormsColor() : CustomColor.blue_400.ToFormsColor()
        };
        btnSubmit.Clicked += BtnSubmit_Clicked;

        //add more details if any
        if (inputModel.ShowMoreDetails)
        {
            if (model.Break1Length > 0)
            {
                // With Break1Length 30 and Break1IsPaid true, the row reads "30 min (start - end),
                // paid", with both times formatted using "t". Any IsPaid value other than true
                // adds no suffix, and the leading spaces indent the row under the summary line.
                brk1.Text = "       " + model.Break1Length.ToString() + " min (" + model.Break1StartMinute.ToString("t") + " - " + model.Break1EndMinute.ToString("t") + ")" + (model.Break1IsPaid == true ? ", paid" : "");
                brk1.IsVisible = true;
            }
            if (model.Break2Length > 0)
            {
                brk2.Text = "       " + model.Break2Length.ToString() + " min (" + model.Break2StartMinute.ToString("t") + " - " + model.Break2EndMinute.ToString("t") + ")" + (model.Break2IsPaid == true ? ", paid" : "");
                brk2.IsVisible = true;
            }
            if (model.Break3Length > 0)
            {
                brk3.Text = "       " + model.Break3Length.ToString() + " min (" + model.Break3StartMinute.ToString("t") + " - " + model.Break3EndMinute.ToString("t") + ")" + (model.Break3IsPaid == true ? ", paid" : "");
                brk3.IsVisible = true;
            }
            if (model.Break4Length > 0)
            {
                brk4.Text = "       " + model.Break4Length.ToString() + " min (" + model.Break4StartMinute.ToString("t") + " - " + model.Break4EndMinute.ToString("t") + ")" + (model.Break4IsPaid == true ? ", paid" : "");
                brk4.IsVisible = true;
            }
            if (model.Break5Length > 0)
            {
                brk5.Text = "       " + model.Break5Length.ToString() + " min (" + model.Break5StartMinute.ToString("t") + " - " + model.Break5EndMinute.ToString("t") + ")" + (model.Break5IsPaid == true ? ", paid" : "");
                brk5.IsVisible = true;
            }
        }

        StackLayout stackBreaks = new StackLayout() { Orientation = StackOrientation.Vertical, Children = { lblbreaks, brk1, brk2, brk3, brk4, brk5 } };
        // When none of the six break labels is visible, the whole block is hidden so it takes no
        // space in the shift info stack.
        if (!lblbreaks.IsVisible && !brk1.IsVisible && !brk2.IsVisible && !brk3.IsVisible && !brk4.IsVisible && !brk5.IsVisible)
        {
            stackBreaks.IsVisible = false;
        }

        StackLayout mainLayout = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(30), Spacing = 20, Children = {
                    new Label() {FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = "Shift Information",FontAttributes=FontAttributes.Bold } } };
        // Sets the display order: date, time, breaks, unit, job, then the requester line that
        // OnAppearing updates.
        StackLayout stackShiftInfo = new StackLayout() { Orientation = StackOrientation.Vertical, Children = { lbldate, lbltime, stackBreaks, lblunit, lbljob, lblRequest } };
        mainLayout.Children.Add(stackShiftInfo);
        mainLayout.Children.Add(btnSubmit);

        // Lets the spinner sit on top of the form instead of being stacked below it.
        var rl = new RelativeLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        Func<RelativeLayout, double> getRWidth = parent => parent.Width;
        Func<RelativeLayout, double> getRHeight = parent => parent.Height;

        // The spinner's requested width is used as the offset for both its x and y positions.
        Func<RelativeLayout, double> getAIWidth = parent => ai.Measure(parent.Width, parent.Height).Request.Width;


        // The form fills the layout from the origin by taking the parent's width and height.
        rl.Children.Add(mainLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(getRWidth), Constraint.RelativeToParent(getRHeight));
        // X centres the spinner on App.DeviceWidth and y puts it a quarter of the way down
        // App.DeviceHeight; for example, a width of 400 and a spinner 40 wide gives x = 200 - 20 =
        // 180. The null width and height let it keep its own size.
        rl.Children.Add(ai, Constraint.RelativeToParent(parent => App.DeviceWidth / 2 - getAIWidth(parent) / 2), Constraint.RelativeToParent(parent => App.DeviceHeight / 4 - getAIWidth(parent) / 2), null, null);
        Content = new ScrollView { Content = rl };
    }


    /// <summary>
    /// Runs on every appearance, so the requester list is fetched again each time. If the call is
    /// not OK the label keeps "Requested by: " with nothing after it.
    /// </summary>
    protected override async void OnAppearing()
    {
        ServiceResult<string> sr = await ServiceController.PostGetRequestedEmployeeList<string>(this, model);
        if (sr.IsOK)
        {
            // Removes every double quote from the returned string, so a value that came back
            // wrapped in quotes is shown without them.
            lblRequest.Text = "Requested by: " + sr.Result.Replace("\"", "");
        }
    }


    async void BtnSubmit_Clicked(object? sender, EventArgs e)
    {
        // Disabled for the whole call so repeated taps cannot send the same request twice while
        // the awaits are pending.
        btnSubmit.IsEnabled = false;

        ai.IsVisible = true;

        // Set before the service call and never reset here, so it stays true even when the request
        // or unpost fails.
        App.IsShiftChanged = true;

        bool result = false;

        // The branch depends on the exact button text set in the constructor; changing either
        // string in one place and not the other sends every tap to the unpost branch.
        if(btnSubmit.Text == "Request this shift")
        {
            // Stamped with local time just before sending, so the value reflects when Submit was
            // tapped.
            model.DateRequested = DateTime.Now;
            ServiceResult<bool> sr = await ServiceController.PostRequestingShift<bool>(this, model);
            if (sr.IsOK)
            {
                // Result stays false unless the call succeeds, so a failed call and a false result
                // from the service both lead to the same error alert.
                result = sr.Result;
            }
            if (result)
            {
                await DisplayAlert("Shift request submitted", "Pending manager approval.", "OK");

                ai.IsVisible = false;

                // The page is popped only after the alert is dismissed and only if the stack is
                // not empty.
                if(Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
                ai.IsVisible = false;
            }
        }
        else
        {
            // The status is set on the shared model before the call and keeps that value even if
            // unposting fails.
            model.ShiftStatus = "Available";

            ServiceResult<bool> sr = await ServiceController.UnpostShift<bool>(this, model);
            if (sr.IsOK)
            {
                result = sr.Result;
            }
            if (result)
            {
                await DisplayAlert("Shift unposted successfully", "Your shift has been unposted.", "OK");

                ai.IsVisible = false;

                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }

            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
                ai.IsVisible = false;
            }
        }
        // Reached on every path, including after a successful pop, so the button is enabled again
        // whether or not the page is still shown.
        btnSubmit.IsEnabled = true;
    }
}
