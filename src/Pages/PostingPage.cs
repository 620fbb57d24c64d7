/*
 * Shows one scheduled shift, takes a comment from the user, and posts the shift to the server. The
 * constructor builds the page once from the ScheduleModel it is given. The break labels stay
 * hidden unless their data is present. The Submit handler first copies the editor text into that
 * same model and posts it. If the post is accepted, it fetches a list of employees who could be
 * notified and stamps each one with the posted shift's details. It then asks the user whether to
 * send those notifications. After an accepted post, every branch pops the page when the navigation
 * stack has entries.
 */
using CommunityToolkit.Maui.Markup;
using System.Globalization;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages
{
    public class PostingPage : ContentPage
    {
        /// <summary>
        /// Holds the models returned by the notified-employee lookup. It starts as an empty list in
        /// the constructor and is replaced only when that lookup returns at least one entry.
        /// </summary>
        List<ScheduleModel> listNotify;

        /// <summary>
        /// The shift passed to the constructor. The submit handler writes Comments into it before
        /// posting, and it is the source for every field copied into the notification models.
        /// </summary>
        ScheduleModel model;

        /// <summary>
        /// Kept as a field so the submit handler can read its text. It starts as an empty string,
        /// so a comment the user never edits is posted as "".
        /// </summary>
        Editor editorComment = new Editor { Text = "", VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.bluegray_100.ToFormsColor() };

        public PostingPage(ScheduleModel inputModel)
        {
            model = inputModel;

            Title = "Posting Shift";
            listNotify = new List<ScheduleModel>();

            var lbEmployeeInfo = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Employee: " + inputModel.EmployeeName };
            var lbEmployeeDate = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Date: " + inputModel.BusinessDate.ToString("D") };
            var lbEmployeeTime = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Time: " + inputModel.DisplayTime };
            // The summary break line depends only on NumberOfBreaks being non-zero and ignores
            // ShowMoreDetails.
            var lbBreaks = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = inputModel.BreakDetail, IsVisible = inputModel.NumberOfBreaks == 0 ? false : true };
            // The five per-break lines start empty and hidden, and only the ShowMoreDetails block
            // below can fill and show them.
            var lbBreak1 = new Label { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), IsVisible = false };
            var lbBreak2 = new Label { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), IsVisible = false };
            var lbBreak3 = new Label { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), IsVisible = false };
            var lbBreak4 = new Label { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), IsVisible = false };
            var lbBreak5 = new Label { Text = "", TextColor = Color.FromRgb(0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), IsVisible = false };

            var lbEmployeeUnit = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Unit: " + inputModel.UnitName };
            var lbEmployeeJob = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Job: " + inputModel.JobName };

            Button btnSubmit = new Button
            {
                Text = "Submit",
                TextColor = Color.FromRgb(255, 255, 255),
                BackgroundColor = CustomColor.blue_400.ToFormsColor()
            };
            btnSubmit.Clicked += BtnSubmit_Clicked; ;

            // Each slot is shown only when its length is greater than zero, so a slot with length
            // 0 stays hidden. For example, Break1Length 15 and paid gives "15 min (start - end),
            // paid", where start and end are formatted with "t". The leading spaces indent each
            // line under the summary.
            if (inputModel.ShowMoreDetails)
            {
                if (model.Break1Length > 0)
                {
                    lbBreak1.Text = "       " + model.Break1Length + " min (" + model.Break1StartMinute.ToString("t") + " - " + model.Break1EndMinute.ToString("t") + ")" + (model.Break1IsPaid ? ", paid" : "");
                    lbBreak1.IsVisible = true;
                }
                if (model.Break2Length > 0)
                {
                    lbBreak2.Text = "       " + model.Break2Length + " min (" + model.Break2StartMinute.ToString("t") + " - " + model.Break2EndMinute.ToString("t") + ")" + (model.Break2IsPaid ? ", paid" : "");
                    lbBreak2.IsVisible = true;
                }
                if (model.Break3Length > 0)
                {
                    lbBreak3.Text = "       " + model.Break3Length + " min (" + model.Break3StartMinute.ToString("t") + " - " + model.Break3EndMinute.ToString("t") + ")" + (model.Break3IsPaid ? ", paid" : "");
                    lbBreak3.IsVisible = true;
                }
                if (model.Break4Length > 0)
                {
                    lbBreak4.Text = "       " + model.Break4Length + " min (" + model.Break4StartMinute.ToString("t") + " - " + model.Break4EndMinute.ToString("t") + ")" + (model.Break4IsPaid ? ", paid" : "");
                    lbBreak4.IsVisible = true;
                }
                if (model.Break5Length > 0)
                {
                    lbBreak5.Text = "       " + model.Break5Length + " min (" + model.Break5StartMinute.ToString("t") + " - " + model.Break5EndMinute.ToString("t") + ")" + (model.Break5IsPaid ? ", paid" : "");
                    lbBreak5.IsVisible = true;
                }
            }

            // The child order fixes the display order: the summary line first, then breaks 1 to 5.
            var stackBreaks = new StackLayout
            {
                Children = { lbBreaks, lbBreak1, lbBreak2, lbBreak3, lbBreak4, lbBreak5 },
                Orientation = StackOrientation.Vertical
            };
            // When all six children are hidden, the whole block is hidden so it takes no space or
            // spacing in the shift-information stack. Breaks can still appear here if
            // NumberOfBreaks is 0 but ShowMoreDetails is set and some break length is positive.
            if (!lbBreaks.IsVisible && !lbBreak1.IsVisible && !lbBreak2.IsVisible && !lbBreak3.IsVisible && !lbBreak4.IsVisible && !lbBreak5.IsVisible)
            {
                stackBreaks.IsVisible = false;
            }

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            stackLayout.Padding = App.PagePadding;
            stackLayout.Spacing = 10;
            stackLayout.Children.Add(new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Shift Information", FontAttributes = FontAttributes.Bold });
            // This inner stack is set to FillAndExpand, and the editor inside it is also set to
            // FillAndExpand.
            stackLayout.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { lbEmployeeInfo, lbEmployeeDate, lbEmployeeTime, stackBreaks, lbEmployeeUnit, lbEmployeeJob, new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromRgb(0, 0, 0), Text = "Comment: "}, editorComment }
            });
            stackLayout.Children.Add(btnSubmit);

            // Wrapping the content in a ScrollView lets the whole form scroll when it is taller
            // than the screen.
            Content = new ScrollView { Content = stackLayout };
        }

        /// <summary>
        /// This is an async void event handler, so the button stays usable while the awaits below
        /// run.
        /// </summary>
        private async void BtnSubmit_Clicked(object? sender, EventArgs e)
        {
            // The flag is set before the post, so it is already true even when the post fails.
            App.IsShiftChanged = true;
            // The editor text is copied into the model here, before posting, so the comment goes
            // out both with the shift and, through the copy loop, with each notification model.
            model.Comments = editorComment.Text;
            var serviceResult1 = await ServiceController.PostEmployeeShift<bool>(this, model);
            // Both the service call (IsOK) and the server's boolean result must be true. Otherwise
            // the handler ends with no message and the page stays open.
            if (serviceResult1.IsOK && serviceResult1.Result)
            {
                bool refeshPage = true;
                await DisplayAlert("Shift posting successfully", "Your shift has been posted.", "OK");
                if (refeshPage)
                {
                    // The date and both times are sent as invariant-culture strings, so the device
                    // locale cannot change them. The times use a two-digit 12-hour clock: 15:05
                    // becomes "03:05 PM" and 09:00 stays "09:00 AM".
                    var result = await ServiceController.GetNotifiedEmployee<List<ScheduleModel>>(this, model.CompanyID, model.UnitID, model.EmployeeID, model.JobID, model.BusinessDate.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), model.StartTime.ToString("MM-dd-yyyy hh:mm tt", CultureInfo.InvariantCulture), model.EndTime.ToString("MM-dd-yyyy hh:mm tt", CultureInfo.InvariantCulture));
                    // A failed lookup, a null list, or an empty list all skip the question and go
                    // straight to popping the page.
                    if (result.IsOK && result.Result != null && result.Result.Count > 0)
                    {
                        listNotify = result.Result;
                        // Every returned model is overwritten with the posted shift's date, times,
                        // comment, job name, unit name, and all five break slots. Fields not
                        // assigned here, such as EmployeeID, keep the values the server returned.
                        foreach (var notifyModel in listNotify)
                        {
                            notifyModel.BusinessDate = model.BusinessDate;
                            notifyModel.Comments = model.Comments;
                            notifyModel.JobName = model.JobName;
                            notifyModel.StartTime = model.StartTime;
                            notifyModel.EndTime = model.EndTime;
                            notifyModel.UnitName = model.UnitName;
                            notifyModel.Break1Length = model.Break1Length;
                            notifyModel.Break1StartMinute = model.Break1StartMinute;
                            notifyModel.Break1EndMinute = model.Break1EndMinute;
                            notifyModel.Break1IsPaid = model.Break1IsPaid;
                            notifyModel.Break2Length = model.Break2Length;
                            notifyModel.Break2StartMinute = model.Break2StartMinute;
                            notifyModel.Break2EndMinute = model.Break2EndMinute;
                            notifyModel.Break2IsPaid = model.Break2IsPaid;
                            notifyModel.Break3Length = model.Break3Length;
                            notifyModel.Break3StartMinute = model.Break3StartMinute;
                            notifyModel.Break3EndMinute = model.Break3EndMinute;
                            notifyModel.Break3IsPaid = model.Break3IsPaid;
                            notifyModel.Break4Length = model.Break4Length;
                            notifyModel.Break4StartMinute = model.Break4StartMinute;
                            notifyModel.Break4EndMinute = model.Break4EndMinute;
                            notifyModel.Break4IsPaid = model.Break4IsPaid;
                            notifyModel.Break5Length = model.Break5Length;
                            notifyModel.Break5StartMinute = model.Break5StartMinute;
                            notifyModel.Break5EndMinute = model.Break5EndMinute;
                            notifyModel.Break5IsPaid = model.Break5IsPaid;
                        }

                        // DisplayAlert returns true for "Yes". Choosing "No" pops the page without
                        // sending anything.
                        if (!await DisplayAlert("Notice", "Would you like to notify available " + model.JobName + " employees about the posted shift?", "Yes", "No"))
                        {
                            if (Navigation.NavigationStack.Count > 0) await Navigation.PopAsync();
                        }
                        else
                        {
                            // The whole stamped list is posted in a single call.
                            var serviceResult2 = await ServiceController.PostNotifiedEmployee<bool>(this, listNotify);
                            // Whether the notification post succeeds or fails, the page is popped
                            // the same way, and no message is shown either way.
                            if (serviceResult2.IsOK && serviceResult2.Result)
                            {
                                if (Navigation.NavigationStack.Count > 0) await Navigation.PopAsync();
                            }
                            else
                            {
                                if (Navigation.NavigationStack.Count > 0) await Navigation.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        // This branch is reached when the lookup found no one to notify; the shift
                        // itself is already posted at this point.
                        if (Navigation.NavigationStack.Count > 0) await Navigation.PopAsync();
                    }
                }
            }
        }
    }
}
