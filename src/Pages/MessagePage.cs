/*
 * Shows one message's subject, HTML body and sender line, and for a direct shift trade request
 * offers accept and reject buttons that send the choice back through ServiceController. The
 * constructor builds the whole layout once from the model. Each button handler writes its choice
 * into the shared model's Status, posts that model with PostPickShiftResult, and pops the page on
 * success. The button row is attached only when both subject and body match the trade-request
 * wording, so every other message is read-only.
 */
using SymeRia.Controls;
using SymeRia.Models;
using SymeRia.Services;
using SymeRia.Helpers;

namespace SymeRia.Pages;

public class MessagePage : ContentPage
{
    /// <summary>
    /// Shared by the constructor and both handlers; the handlers set Status on this same instance,
    /// so the caller's object sees "Accept" or "Reject" after a click.
    /// </summary>
    private MessageModel model;
    private readonly WebView editorBody;
    
    public MessagePage(MessageModel inputModel)
    {
        Title = "Message";

        // Fills the remaining space so the HTML body takes whatever height the subject and sender
        // labels leave.
        editorBody = new WebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

        model = inputModel;        

        Label lblSubject = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.FromRgb(0, 0, 0),
            Text = model.MsgSubject
        };

        // HTML ignores plain newlines, so each "\n" becomes "<br>"; for example "Hi\nBye" renders
        // on two lines. The viewport tag sets the initial scale to 1.0.
        editorBody.Source = new HtmlWebViewSource
        {
            Html = "<meta name=\"viewport\" content=\"initial-scale=1.0\" />" + model.MsgBody.Replace("\n", "<br>")
        };

        Button btnOK = new Button
        {
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            VerticalOptions = LayoutOptions.End,
            Text = "OK",
            TextColor = Color.FromRgb(255, 255, 255),
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };

        btnOK.Clicked += BtnOK_Clicked;

        Button btnReject = new Button
        {
            BackgroundColor = CustomColor.red_300.ToFormsColor(),
            VerticalOptions = LayoutOptions.End,
            Text = "No Thanks!",
            TextColor = Color.FromRgb(255, 255, 255),
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };

        btnReject.Clicked += BtnReject_Clicked;

        // One row and two equal star columns, so each button gets half the padded width: OK in
        // column 0, reject in column 1.
        Grid gridButtons = new Grid
        {
            Padding = App.PagePadding,
            RowDefinitions = { new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) } },
            ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) } }
        };

        gridButtons.Add(btnOK, 0, 0);
        gridButtons.Add(btnReject, 1, 0);

        StackLayout slContent = new StackLayout
        {
            Padding = new Thickness(20),
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions= LayoutOptions.FillAndExpand,
            Children =
            {
                lblSubject,
                new BoxView { Color = CustomColor.gray_500.ToFormsColor(), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1 },
                editorBody,
                new Label { TextColor = Color.FromRgb(0, 0, 0), VerticalTextAlignment= TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Text= "From: " + inputModel.SenderName + "\n" +
                    inputModel.SentDate
                    .ToString("ddd, MMMM dd, yyyy") + " at " +
                    inputModel.SentTime.ToString("hh:mm tt") },
            }
        };

        // The subject must match exactly and the body must contain the phrase; any other wording
        // in either field leaves the page without buttons.
        if (model.MsgSubject == "You have a request for direct shift trade" && model.MsgBody.Contains("has requested your shift"))
            slContent.Children.Add(gridButtons);
            
        ScrollView slParent = new ScrollView { Content = slContent };

        Content = slParent;
    }

    /// <summary>
    /// Success needs both a transport-level IsOK and a true Result. On failure the alert shows, the
    /// page stays open and Status stays "Reject", so the user can tap again.
    /// </summary>
    private async void BtnReject_Clicked(object sender, EventArgs e)
    {        
        model.Status = "Reject";
        ServiceResult<bool> result = await ServiceController.PostPickShiftResult<bool>(this, model);
        if (result.IsOK && result.Result)
        {
            await DisplayAlert("Notice", "Your reply has been sent", "OK");
            // Pops only when the stack has an entry, so PopAsync is not called on an empty stack.
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
        }
        else
        {
            await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
        }        
    }

    /// <summary>
    /// Mirrors the reject path with Status "Accept" and a different confirmation text.
    /// </summary>
    private async void BtnOK_Clicked(object sender, EventArgs e)
    {        
        model.Status = "Accept";
        ServiceResult<bool> result = await ServiceController.PostPickShiftResult<bool>(this, model);
        if (result.IsOK && result.Result)
        {
            await DisplayAlert("Notice", "Your request has been submitted", "OK");
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
        }
        else
        {
            await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
        }
    }
}
