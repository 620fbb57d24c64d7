using System.Collections.ObjectModel;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;
public class MessageListPage : ContentPage
{
    bool isCallingAPI = false;
    ObservableCollection<Grouping<string, MessageModel>> groupedMessage = new ObservableCollection<Grouping<string, MessageModel>>();
    ListView messageListView;
    CustomActivityIndicator loadingIndicator = new CustomActivityIndicator()
    {
        IsVisible = false,
        IsRunning = true,
        Color = CustomColor.blue_400.ToFormsColor()
    };
    Label lblNoMessage = new Label()
    {
        TextColor = Colors.Black,
        Text = "No messages",
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        HorizontalOptions = LayoutOptions.Center,
        IsVisible = false
    };

    public MessageListPage()
    {
        Title = "Messages";
        IconImageSource = "message.png";

        messageListView = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            ItemsSource = groupedMessage,
            SelectedItem = null,
            HasUnevenRows = true,
            IsGroupingEnabled = true,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        messageListView.ItemTemplate = new DataTemplate(() =>
        {
            var senderLabel = new Label { TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
            senderLabel.SetBinding(Label.TextProperty, new Binding("SenderName"));
            var subjectLabel = new Label { TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), LineBreakMode = LineBreakMode.TailTruncation };
            subjectLabel.SetBinding(Label.TextProperty, new Binding("MsgSubject"));
            subjectLabel.BindingContextChanged += (s, e) =>
            {
                var message = subjectLabel.BindingContext as MessageModel;
                subjectLabel.FontAttributes = (message != null && message.New == "Y") ? FontAttributes.Bold : FontAttributes.None;
            };

            return new ViewCell
            {
                View = new StackLayout
                {
                    Padding = new Thickness(10, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { senderLabel, subjectLabel }
                }
            };
        });
        messageListView.GroupHeaderTemplate = new DataTemplate(() =>
        {
            var nameLabel = new Label { TextColor = CustomColor.blue_800.ToFormsColor(), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Key"));

            return new ViewCell { View = new ContentView { Content = nameLabel, Padding = new Thickness(0, 8, 0, 2), HorizontalOptions = LayoutOptions.FillAndExpand } };
        });
        messageListView.ItemTapped += MessageListView_ItemTapped;

        Content = new StackLayout()
        {
            Padding = App.PagePadding,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children = { loadingIndicator, lblNoMessage, messageListView }
        };
    }

    private async void MessageListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var message = e.Item as MessageModel;
        messageListView.SelectedItem = null;
        if (message == null)
        {
            return;
        }

        if (message.New == "Y")
        {
            var dResult = await ServiceController.MarkMessageAsRead<string>(this, message);
            if (dResult.IsOK)
            {
                message.New = "N";
            }
        }

        await Navigation.PushAsync(new MessagePage(message));
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        if (isCallingAPI)
        {
            return;
        }
        isCallingAPI = true;
        loadingIndicator.IsVisible = true;

        var dResult = await ServiceController.GetMessage<List<MessageDayModel>>(this);
        if (dResult.IsOK)
        {
            var messageList = new List<MessageModel>();
            if (dResult.Result != null)
            {
                foreach (var day in dResult.Result)
                {
                    if (day.messages != null)
                    {
                        messageList.AddRange(day.messages);
                    }
                }
            }

            groupedMessage.Clear();
            var sortedMessageItems = messageList.OrderByDescending(i => i.SentDate).ThenByDescending(i => i.SentTime).GroupBy(i => i.SentDate.Date);
            foreach (var group in sortedMessageItems)
            {
                groupedMessage.Add(new Grouping<string, MessageModel>(group.Key.ToString("D"), group.ToList()));
            }
            lblNoMessage.IsVisible = groupedMessage.Count == 0;
        }

        loadingIndicator.IsVisible = IsBusy = false;
        isCallingAPI = false;
    }
}
