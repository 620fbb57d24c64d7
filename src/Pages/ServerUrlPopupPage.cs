    /*
     * Builds a modal popup that asks for a server host name: a half-transparent black backdrop
     * around a white panel holding a prompt, a text entry, a red message label and OK/Cancel
     * buttons. No click handlers are attached here, so the code that shows the popup must wire up
     * the public buttons and then read IsBtnOKClicked and ServerUrl. checkServerUrl writes a
     * validation message into the label based on the entry's current text.
     */
    using Mopups.Pages;
    using SymeRia.Helpers;
    using System;

    namespace SymeRia.Pages
    {
        public class ServerUrlPopupPage : PopupPage
        {
            StackLayout popupServer;
            /// <summary>
            /// Public so the caller can attach Clicked handlers, since this class attaches none.
            /// </summary>
            public Button btnOK, btnCancel;
            Entry entryServerUrl;
            Label lblCheckServerUrl;
            /// <summary>
            /// A plain flag that this class never sets itself.
            /// </summary>
            public bool IsBtnOKClicked { get; set; }

            #region Constructor
            public ServerUrlPopupPage()
            {
                btnOK = new Button
                {
                    Text = "OK",
                    WidthRequest = 100,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                    TextColor = Color.FromRgb(255, 255, 255),
                };
                btnCancel = new Button
                {
                    Text = "Cancel",
                    WidthRequest = 100,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.FromRgb(0, 0, 0),
                    BackgroundColor = CustomColor.gray_400.ToFormsColor()
                };
                entryServerUrl = new Entry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.FromRgb(0, 0, 0),
                    BackgroundColor = CustomColor.bluegray.ToFormsColor()
                };
                
                // Starts as a single space, and checkServerUrl sets it to an empty string when the
                // input passes.
                lblCheckServerUrl = new Label
                {
                    Text = " ",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.FromRgb(255, 0, 0)
                };

                // One row 50 units high with two equal star columns puts OK and Cancel side by
                // side at equal width, 5 units apart.
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    ColumnSpacing = 5,
                    RowDefinitions =
                     {
                         new RowDefinition { Height = new GridLength(50) },
                     },
                    ColumnDefinitions =
                     {
                         new ColumnDefinition { Width = GridLength.Star },
                         new ColumnDefinition { Width = GridLength.Star },
                     },
                };
                grid.Add(btnOK, 0, 0);
                grid.Add(btnCancel, 1, 0);
                // The outer stack is the backdrop, black at 50% alpha, with the inner white panel
                // centred inside it.
                popupServer = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(0, 0, 0).MultiplyAlpha(0.5f),
                    Children =
                    {
                        // outside stack
                        new StackLayout
                        {
                            // Panel width is a fraction of App.DeviceWidth: 0.7 on iOS tablets,
                            // 0.9 on other iOS devices and 0.75 elsewhere, so a width of 400 on
                            // Android gives 300. Padding follows the same split (40, 10, 20), and
                            // spacing is 40 only on iOS tablets, 5 otherwise.
                            IsClippedToBounds = true,
                            WidthRequest = (App.DeviceWidth * ((Device.RuntimePlatform == Device.iOS) ? ((Device.Idiom == TargetIdiom.Tablet) ? 0.7 : 0.9) : 0.75)),
                            Padding = (Device.RuntimePlatform == Device.iOS ? ((Device.Idiom == TargetIdiom.Tablet) ? 40 : 10) : 20),
                            Spacing = (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet) ? 40 : 5,
                            BackgroundColor = Color.FromRgb(255, 255, 255),
                            HorizontalOptions =  LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                                {
                                    new Label
                                    {
                                        Text = "Please enter the host name: ",
                                        TextColor = Color.FromRgb(0, 0, 0),
                                        VerticalTextAlignment = TextAlignment.Center,
                                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                    },
                                    entryServerUrl,
                                    lblCheckServerUrl,
                                    grid
                                }
                        }
                    }
                };

                Content = popupServer;
            }
            #endregion

            private void checkServerUrl()
            {
                if (!string.IsNullOrEmpty(entryServerUrl.Text))
                {
                    string serverUrl = entryServerUrl.Text.Trim();
                    if (serverUrl == string.Empty) lblCheckServerUrl.Text = "Please enter the host name";
                    else if (!Uri.IsWellFormedUriString(serverUrl, UriKind.Absolute)) lblCheckServerUrl.Text = "Please enter a VALID host name";
                    else lblCheckServerUrl.Text = "";
                }
                else lblCheckServerUrl.Text = "Please enter the host name";
            }

            public string ServerUrl
            {
                get
                {
                    // Returns the entry text exactly as typed, without the trimming checkServerUrl
                    // applies, so it may be null or carry surrounding spaces.
                    return entryServerUrl.Text;
                }
            }
        }
    }
