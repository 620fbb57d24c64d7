/*
 * Shows a modal feedback popup that collects an email address and a message, checks both, and
 * posts them as feedback. The constructor builds the whole layout in code and wires the handlers.
 * The two check methods write their result into a red label under each field. A single space in
 * that label means the field is valid, and any other text is an error. The send handler reruns
 * both checks and reads those labels to decide whether to post. Both Send and Cancel clear the
 * fields and close the top popup on the Mopups stack.
 */
using Mopups.Pages;
using Mopups.Services;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System;
using System.Linq;
using System.Net.Mail;

namespace SymeRia.Pages;

public class ReviewPopupPage : PopupPage
{
    /// <summary>
    /// Outer, semi-transparent layer that becomes the page Content and holds the white dialog box.
    /// </summary>
    StackLayout popupRate;

    /// <summary>
    /// Declared but never assigned here; closing is done through MopupService.Instance.
    /// </summary>
    Mopups.Interfaces.IPopupNavigation navPopup;
    Button btnSend, btnCancel;
    Entry entryEmail;
    /// <summary>
    /// Holds " " when the email is valid and error text otherwise; BtnSend_ClickedAsync reads it
    /// back as the validity flag.
    /// </summary>
    Label lblCheckEmail;
    Editor editorMessage;
    /// <summary>
    /// Same convention as lblCheckEmail, for the message: " " means valid.
    /// </summary>
    Label lblCheckMessage;
    public ReviewPopupPage()
    {
        btnSend = new Button() { Text = "Send", WidthRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor(), TextColor = Colors.White };
        btnCancel = new Button() { Text = "Cancel", WidthRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Colors.Black, BackgroundColor = CustomColor.gray_400.ToFormsColor() };
        entryEmail = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.bluegray.ToFormsColor() };
        // Starts as a single space rather than empty, so the label keeps one line of height and
        // the layout does not shift when an error appears.
        lblCheckEmail = new Label() { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Red };
        // The editor height follows the screen: for example, DeviceHeight 800 gives a 200-unit
        // tall box.
        editorMessage = new Editor() { TextColor = Colors.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.bluegray.ToFormsColor(), HeightRequest = App.DeviceHeight * 0.25 };
        lblCheckMessage = new Label() { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Red };
        BackgroundColor = Color.FromRgb(0, 0, 0).MultiplyAlpha(0.5f);

        // One 50-unit row with two equal star columns, so Send and Cancel each take half the
        // width, 5 units apart.
        var contentButton = new Grid()
        {
            VerticalOptions = LayoutOptions.StartAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
            },
            ColumnDefinitions ={
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
            ColumnSpacing = 5
        };

        contentButton.Add(btnSend, 0, 0);
        contentButton.Add(btnCancel, 1, 0);

        btnCancel.Clicked += BtnCancel_Clicked;
        btnSend.Clicked += BtnSend_ClickedAsync;
        entryEmail.Unfocused += EntryEmail_Unfocused;
        // Pressing return in the email field moves focus to the message editor, which also fires
        // the email Unfocused check.
        entryEmail.Completed += (s, e) => editorMessage.Focus();
        editorMessage.Unfocused += EditorMessage_Unfocused;

        popupRate = new StackLayout
        {
            BackgroundColor = Colors.Black.MultiplyAlpha(0.5f),

            Children = {
                new StackLayout
                {
                    // Width depends on platform: iOS tablets use 70% of the screen, iOS phones
                    // 90%, and every other platform 75%; a 1000-wide Android screen gives 750.
                    IsClippedToBounds=true,
                    WidthRequest = (DeviceInfo.Platform == DevicePlatform.iOS ? ( Device.Idiom == TargetIdiom.Tablet ? (App.DeviceWidth * 0.7): (App.DeviceWidth * 0.9)) : (App.DeviceWidth * 0.75)),

                    Padding = (DeviceInfo.Platform==DevicePlatform.iOS ? (Device.Idiom == TargetIdiom.Tablet? 40: 10) : 20),
                    Spacing = (DeviceInfo.Platform == DevicePlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? 40 : 10),
                    BackgroundColor = Colors.White,
                    HorizontalOptions= LayoutOptions.CenterAndExpand,
                    VerticalOptions= LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new ContentView()
                        {
                            Padding = new Thickness(0,10),
                            HorizontalOptions= LayoutOptions.CenterAndExpand,
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new Label
                                    {
                                        Text="Help us improve",
                                        TextColor= CustomColor.blue_400.ToFormsColor(),
                                        FontAttributes= FontAttributes.Bold,
                                        HorizontalOptions= LayoutOptions.CenterAndExpand,
                                        VerticalTextAlignment= TextAlignment.Center,
                                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                                    },
                                    new Label
                                    {
                                        Text="Please provide your email address and detailed feedback",
                                        TextColor= Colors.Black,
                                        FontAttributes= FontAttributes.Italic,
                                        HorizontalOptions= LayoutOptions.CenterAndExpand,
                                        VerticalTextAlignment= TextAlignment.Center,
                                        FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                                    },

                                }
                            }
                        },
                        new Label
                        {
                            Text="Email: ",
                            TextColor= Colors.Black,
                            VerticalTextAlignment= TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                        },
                        entryEmail,
                        lblCheckEmail,
                        new Label
                        {
                            Text="Message: ",
                            TextColor= Colors.Black,
                            VerticalTextAlignment= TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                        },
                        editorMessage,
                        lblCheckMessage,
                        contentButton
                    }
                }
            }
        };

        Content = popupRate;
    }

    private void EditorMessage_Unfocused(object sender, FocusEventArgs e)
    {
        checkMessage();
    }

    private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
    {
        checkEmail();
    }

    /// <summary>
    /// IsNullOrEmpty catches null and ""; the trim check then catches whitespace-only input such as
    /// "   ", so both give the same prompt.
    /// </summary>
    private void checkEmail()
    {
        if (!string.IsNullOrEmpty(entryEmail.Text))
        {
            string trimmedEmail = entryEmail.Text.Trim();

            if (trimmedEmail == "")
            {
                lblCheckEmail.Text = "Please enter your email";
            }
            else
            {
                try
                {
                    // Used only for its check: the MailAddress constructor throws on a malformed
                    // address such as "abc", and the catch turns that into the error text.
                    var m = new MailAddress(trimmedEmail);
                    lblCheckEmail.Text = " ";
                }
                catch
                {
                    lblCheckEmail.Text = "Please enter a VALID email address";
                }
            }
        }
        else
        {
            lblCheckEmail.Text = "Please enter your email";
        }
    }

    /// <summary>
    /// A message passes only if it has at least 3 characters after trimming; "  hi " trims to "hi"
    /// (length 2) and gets the "correctly" error.
    /// </summary>
    private void checkMessage()
    {
        if (!string.IsNullOrEmpty(editorMessage.Text))
        {
            string trimmedMessage = editorMessage.Text.Trim();

            if (trimmedMessage == "")
            {
                lblCheckMessage.Text = "Please enter your message";

            }
            else if (trimmedMessage.Length < 3)
            {
                lblCheckMessage.Text = "Please enter your message correctly";

            }
            else
            {
                lblCheckMessage.Text = " ";

            }
        }
        else
        {
            lblCheckMessage.Text = "Please enter your message";
        }
    }

    /// <summary>
    /// Reruns both checks instead of trusting earlier Unfocused results, because a field may never
    /// have lost focus, e.g. Send pressed straight after typing.
    /// </summary>
    private async void BtnSend_ClickedAsync(object sender, EventArgs e)
    {
        checkEmail();
        checkMessage();

        // Trim turns the " " valid marker into "", so this passes only when both labels hold no
        // error text.
        if (lblCheckEmail.Text.Trim() == "" && lblCheckMessage.Text.Trim() == "")
        {
            // Disabled while the request is awaited so repeated taps cannot post the same feedback
            // twice.
            btnSend.IsEnabled = false;
            var feedback = new FeedbackModel()
            {
                ClientID = Constant.ClientId,
                CompanyID = App.scheduleListGlobal[0].CompanyID,
                UnitID = App.scheduleListGlobal[0].UnitID,
                Name = App.scheduleListGlobal[0].EmployeeName,
                Email = entryEmail.Text,
                Message = editorMessage.Text
            };
            var rs = await ServiceController.PostFeedback<bool>(this, feedback);
            // IsOK and Result must both be true to count as success; otherwise the popup stays
            // open with the text kept, and the button is re-enabled below.
            if (rs.IsOK)
            {
                if (rs.Result)
                {
                    await DisplayAlert("Success", "Your feedback has been submitted successfully!", "OK");

                    // ClearValue resets the Text property to its default rather than setting an
                    // empty string.
                    entryEmail.ClearValue(Entry.TextProperty);
                    editorMessage.ClearValue(Editor.TextProperty);
                    // Checked first so PopAsync is not called when the popup stack is already
                    // empty.
                    if (MopupService.Instance.PopupStack.Any())
                    {
                        await MopupService.Instance.PopAsync(true);
                    }
                }
            }

            btnSend.IsEnabled = true;
        }
    }

    /// <summary>
    /// Resets both error labels to the " " valid marker and clears the fields, so a later open of
    /// this same instance starts blank.
    /// </summary>
    private async void BtnCancel_Clicked(object sender, EventArgs e)
    {
        lblCheckEmail.Text = lblCheckMessage.Text = " ";
        entryEmail.ClearValue(Entry.TextProperty);
        editorMessage.ClearValue(Editor.TextProperty);
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync(true);
        }
    }
}
