/*
 * Shows the terms of service from an HTML file embedded in the assembly, with an OK button pinned
 * under the web view. The constructor only builds empty controls and remembers which page opened
 * it. OnAppearing reads the resource, fills the web view and lays both views out in a
 * RelativeLayout. The OK handler uses the remembered page name to choose between
 * App.Ilm.ShowPhoneNumberPage and popping the navigation stack.
 */
using System;
using System.Net.Http;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Shapes;
using System.Net;
using System.Reflection;
using SymeRia.Helpers;
using SymeRia.Models;

namespace SymeRia.Pages
{
    public class TermPage : ContentPage
    {
        private Microsoft.Maui.Controls.WebView wvTerms;
        private RelativeLayout layoutRelativeContent;
        private Button btnOK;
        /// <summary>
        /// Name of the page that opened this one, compared with LoginPage when OK is tapped.
        /// </summary>
        string fromPage;
        /// <summary>
        /// Last HTML text read from the embedded resource.
        /// </summary>
        string htmlSource;

        public TermPage(string inputPage)
        {
            fromPage = "";
            htmlSource = "";

            layoutRelativeContent = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            btnOK = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "OK",
                TextColor = Color.FromRgb(0, 0, 0)
            };

            fromPage = inputPage;
            Title = "FenviLia Terms of Service";

            btnOK.Clicked += BtnOK_Clicked;

            wvTerms = new Microsoft.Maui.Controls.WebView();

            Content = layoutRelativeContent;
        }

        /// <summary>
        /// Reloads the resource and rebuilds the layout on every appearance; clearing the children
        /// first keeps the web view and button from being added twice. Any failure, such as a
        /// missing resource, is written to the console and the page keeps its earlier content.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    var assembly = typeof(TermPage).GetTypeInfo().Assembly;
                    string resourceName = "SymeRia.Platforms.Android.Resources.TOS.html";

                    using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream(resourceName)))
                    {
                        htmlSource = stream.ReadToEnd();
                    }
                    wvTerms.Source = new HtmlWebViewSource
                    {
                        Html = htmlSource,
                    };

                    layoutRelativeContent.Children.Clear();

                    // The button's size is measured against the parent's current size each time a
                    // constraint is evaluated, so the layout follows both the button's text and
                    // the parent.
                    Func<RelativeLayout, double> getBtnWidth = (parent) =>
                    {
                        return btnOK.Measure(parent.Width, parent.Height).Request.Width;
                    };

                    Func<RelativeLayout, double> getBtnHeight = (parent) =>
                    {
                        return btnOK.Measure(parent.Width, parent.Height).Request.Height;
                    };

                    // The web view fills from the top-left corner down to just above the button.
                    // For example, an 800-high parent, a 48-high button and 20 of bottom padding
                    // give a 732-high web view, with the button's top at 732.
                    layoutRelativeContent.Children.Add(wvTerms,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                    })
                    );

                    layoutRelativeContent.Children.Add(btnOK,
                    Constraint.RelativeToParent((parent) =>
                    {
                        // The button is centred on App.DeviceWidth rather than the parent's width;
                        // with a 400-wide device and an 88-wide button it starts at 156.
                        return ((App.DeviceWidth / 2) - (getBtnWidth(parent) / 2));
                    })
                    ,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                    })
                    );
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }
        }

        /// <summary>
        /// From the login flow, OK moves on to the phone number page; from anywhere else it pops
        /// only when the stack has entries.
        /// </summary>
        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (fromPage == "LoginPage")
            {
                App.Ilm.ShowPhoneNumberPage();
            }
            else
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
