using System.Collections.ObjectModel;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;
public class MessageListPage : ContentPage
{
    ObservableCollection<Grouping<string, MessageModel>> groupedMessage = new ObservableCollection<Grouping<string, MessageModel>>();
    ListView messageListView;
    CustomActivityIndicator loadingIndicator = new CustomActivityIndicator()
    {
        IsVisible = false,
        IsRunning = true,
        Color = CustomColor.blue_400.ToFormsColor()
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
            Children = { loadingIndicator, messageListView }
        };
    }

    private async void MessageListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var message = (MessageModel)e.Item;
        if (message.New == "Y")
        {
            await ServiceController.MarkMessageAsRead<string>(this, message);
        }

        await Navigation.PushAsync(new MessagePage(message));
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        loadingIndicator.IsVisible = true;

        // The server sends the messages grouped by day, newest first.
        var dResult = await ServiceController.GetMessage<List<MessageDayModel>>(this);
        if (dResult.IsOK)
        {
            groupedMessage.Clear();
            foreach (var day in dResult.Result)
            {
                groupedMessage.Add(new Grouping<string, MessageModel>(day.messages[0].SentDate.ToString("D"), day.messages));
            }
        }

        loadingIndicator.IsVisible = false;
    }
}
