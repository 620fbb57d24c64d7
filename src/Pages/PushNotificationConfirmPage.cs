/*
 * A modal popup that pages through a list of messages one at a time behind a dimmed backdrop. The
 * constructor creates the controls, and LoadUI lays them out once for the first message. Each "Got
 * It" tap clears the stored push-notification redirect settings and then either rewrites the
 * existing controls for the next message or, on the last one, marks the whole list read and raises
 * BtnConfirmClicked. currentIndex is the shared cursor between LoadUI and the click handler.
 * Pressing back does not dismiss the popup.
 */
using Mopups.Pages;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;

public class PushNotificationConfirmPage : PopupPage
{
    public delegate void BtnConfirmClickedHandler();

    /// <summary>
    /// Raised only after the whole list has been marked read successfully; it is not raised on
    /// failure, and what happens next is left to subscribers.
    /// </summary>
    public event BtnConfirmClickedHandler BtnConfirmClicked;

    /// <summary>
    /// Starts at 0 and ranges from 0 to Count - 1. LoadUI reads index 0, so the list must hold at
    /// least one message.
    /// </summary>
    private int currentIndex;
    private List<MessageModel> listMessage;
    private Button btnConfirm;
    private CustomEditor subject;
    private Label body;
    private Label lblAuthor;
    private Label lblTitle;

    public PushNotificationConfirmPage(List<MessageModel> inputList)
    {
        btnConfirm = new Button
        {
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            Text = "Got It",
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        // Disabled so the subject is shown but cannot be edited.
        subject = new CustomEditor
        {
            TextColor = Color.FromRgb(0, 0, 0),
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsEnabled = false
        };

        // TextType.Html renders the message body as HTML markup instead of literal text.
        body = new Label
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = CustomColor.gray_200.ToFormsColor(),
            TextType = TextType.Html
        };

        lblAuthor = new Label
        {
            TextColor = Color.FromRgb(0, 0, 0),
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };

        lblTitle = new Label
        {
            Text = "New message",
            TextColor = Color.FromRgb(0, 0, 0),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
        };

        // Half-transparent black dims the page behind the popup.
        BackgroundColor = Color.FromRgb(0, 0, 0).MultiplyAlpha(0.5f);
        listMessage = inputList;

        btnConfirm.Clicked += BtnConfirm_Clicked;        
        // Runs after listMessage is assigned, because it reads the list to fill the texts.
        LoadUI();
    }
    private void LoadUI()
    {
        // Shows a one-based position; for example, index 0 in a list of 3 gives "New message (1 of
        // 3)".
        this.lblTitle.Text = "New message (" + (this.currentIndex + 1).ToString() + " of " + this.listMessage.Count.ToString() + ")";

        this.subject.Text = this.listMessage[this.currentIndex].MsgSubject;
        this.body.Text = this.listMessage[this.currentIndex].MsgBody;
        this.lblAuthor.Text = "From: " + this.listMessage[this.currentIndex].SenderName + "\n" +
                              this.listMessage[this.currentIndex].SentDate.ToString("ddd, MMMM dd, yyyy") + " at " +
                              this.listMessage[this.currentIndex].SentTime.ToString("hh:mm tt");

        StackLayout contentPanel = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new ScrollView
                {
                    // Width is a fraction of App.DeviceWidth: 0.7 on iOS tablets, 0.9 on iOS
                    // phones and 0.75 elsewhere. A 400-wide Android screen gives 300. Padding is
                    // 40, 10 or 20 in the same order, and spacing is 40 only on iOS tablets.
                    Content = new StackLayout
                    {
                        IsClippedToBounds = true,
                        WidthRequest = App.DeviceWidth *
                                        (DeviceInfo.Current.Platform == DevicePlatform.iOS
                                            ? Device.Idiom == TargetIdiom.Tablet
                                                ? .7
                                                : .9
                                            : .75),
                        Padding = DeviceInfo.Current.Platform == DevicePlatform.iOS
                                            ? Device.Idiom == TargetIdiom.Tablet
                                                ? 40
                                                : 10
                                            : 20,
                        Spacing = DeviceInfo.Current.Platform == DevicePlatform.iOS && Device.Idiom == TargetIdiom.Tablet
                                            ? 40
                                            : 10,
                        BackgroundColor = Color.FromRgb(255, 255, 255),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            this.lblTitle,
                            new BoxView { HeightRequest = 1, Color = Color.FromRgb(128, 128, 128), HorizontalOptions = LayoutOptions.FillAndExpand },
                            this.subject,
                            this.body,
                            this.lblAuthor,
                            this.btnConfirm
                        }
                    }
                }
            }
        };

        this.Content = contentPanel;
    }
    private async void BtnConfirm_Clicked(object sender, EventArgs e)
    {        
        // Cleared on every tap, including taps that only advance to the next message.
        Settings.RedirectPage = string.Empty;
        Settings.RedirectParams = string.Empty;
        Settings.PushNotifTitle = string.Empty;
        Settings.PushNotifBody = string.Empty;

        // With 3 messages, taps move the index 0 → 1 → 2. On the third tap 2 is not less than 2,
        // so the list is marked read.
        if (this.currentIndex < this.listMessage.Count - 1)
        {
            this.currentIndex++;
            // Repeats LoadUI's text setup but only updates the existing controls instead of
            // rebuilding the layout.
            this.lblTitle.Text = "New message (" + (this.currentIndex + 1).ToString() + " of " + this.listMessage.Count.ToString() + ")";

            this.subject.Text = this.listMessage[this.currentIndex].MsgSubject;
            this.body.Text = this.listMessage[this.currentIndex].MsgBody;
            this.lblAuthor.Text = "From: " + this.listMessage[this.currentIndex].SenderName + "\n" +
                              this.listMessage[this.currentIndex].SentDate.ToString("ddd, MMMM dd, yyyy") + " at " +
                              this.listMessage[this.currentIndex].SentTime.ToString("hh:mm tt");
        }
        else
        {
            // Sends the whole list in one call, and only IsOK is checked. On failure the index
            // stays on the last message, so another tap retries.
            ServiceResult<string> result = await ServiceController.MarkMassMessageAsRead<string>(this, this.listMessage);
            if (result.IsOK)
            {
                this.BtnConfirmClicked?.Invoke();
            }
            else
            {
                await DisplayAlert("Oops! Something went wrong", "Please try again later", "OK");
            }
        }
    }
       
    /// <summary>
    /// Returning true marks the back press as handled, so the popup is not closed by it.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }
}
