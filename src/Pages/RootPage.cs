/*
 * Builds the app's main tabbed page, with five fixed tabs and a bar colour that follows the saved
 * theme. On start it reads a pending redirect from Settings. The redirect is a type name and
 * optional JSON parameters. It selects the tab whose page type matches that name. It also looks
 * for a constructor of that type whose parameter count matches the JSON keys. It converts each
 * JSON value to that parameter's type, and sets App.IsRedirected when such a constructor is found.
 */
using System;

using System.Collections.Generic;
using Microsoft.Maui.Controls;
using System.Linq;
using SymeRia.Helpers;
using SymeRia.Models;
using Newtonsoft.Json;
using System.Reflection;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using SymeRia.Services;
using Microsoft.Maui.Graphics;

namespace SymeRia.Pages
{
    public class RootPage : Microsoft.Maui.Controls.TabbedPage
    {
        public RootPage()
        {
            Title = "ZENMEREXOnline Scheduling " + App.VersionName;
            SelectedTabColor = Color.FromRgb(137, 218, 89);
            UnselectedTabColor = Color.FromRgb(255, 255, 255);
            // On Android the tab bar is moved to the bottom of the screen.
            On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            // Colours the bar before the tabs are added; the argument is not read, as the colour
            // comes from the saved theme preference.
            ChangeTabBarBackgroundColor(null);

            Children.Add(new HomePage());
            Children.Add(new RequestingListPage());
            Children.Add(new RequestOffListPage());
            Children.Add(new MessageListPage());
            Children.Add(new SettingsPage());


            // Defaults to the first tab (HomePage) when there is no redirect or no tab matches it.
            var curPage = Children[0];

            if (!string.IsNullOrEmpty(Settings.RedirectPage))
            {
                var redirectPage = Settings.RedirectPage;
                var redirectParams = Settings.RedirectParams;

                // The stored redirect is cleared here only when it carries no parameters; with
                // parameters both settings stay as they are.
                if (string.IsNullOrEmpty(redirectParams))
                {
                    Settings.RedirectPage = string.Empty;
                    Settings.RedirectParams = string.Empty;
                }

                // Type.GetType with a namespace-qualified name finds types in this assembly; an
                // unknown name gives null and the redirect is skipped.
                var pageType = Type.GetType(redirectPage);

                if (pageType != null)
                {
                    foreach (Page page in Children)
                    {
                        if (page.GetType() == pageType)
                        {
                            curPage = page;
                            break;
                        }
                    }

                    var constructors = pageType.GetConstructors();

                    if (constructors != null && constructors.Length > 0 && Utility.IsValidJson(redirectParams))
                    {
                        var dictParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(redirectParams);
                        if (dictParams != null)
                        {
                            // The constructor is chosen by parameter count alone; the names are
                            // matched against the JSON keys afterwards, one by one.
                            var suitableConstructor = constructors.FirstOrDefault(c => c.GetParameters().Length == dictParams.Count);
                            if (suitableConstructor != null)
                            {
                                var parameters = new List<object>();
                                var parametersInfo = suitableConstructor.GetParameters();
                                if (parametersInfo != null && parametersInfo.Length > 0)
                                {
                                    foreach (var parameterInfo in parametersInfo)
                                    {
                                        if (dictParams.ContainsKey(parameterInfo.Name))
                                        {
                                            try
                                            {
                                                var paramValue = dictParams[parameterInfo.Name];
                                                object castValue;
                                                // JSON scalars arrive as primitives, e.g. 5 as a
                                                // long, which ChangeType turns into an int
                                                // parameter. Nested objects or arrays have
                                                // TypeCode.Object and are re-serialised and
                                                // deserialised into the parameter type.
                                                if (Convert.GetTypeCode(paramValue) != TypeCode.Object)
                                                {
                                                    castValue = Convert.ChangeType(paramValue, parameterInfo.ParameterType);
                                                }
                                                else
                                                {
                                                    castValue = JsonConvert.DeserializeObject(paramValue.ToString(), parameterInfo.ParameterType);
                                                }

                                                parameters.Add(castValue);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Console.WriteLine(ex.Message);
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Set once a count-matching constructor exists, even if some
                                // parameter conversions failed.
                                App.IsRedirected = true;
                            }
                        }
                    }
                }
            }
            SelectedItem = curPage;
        }

        public void ChangeTabBarBackgroundColor(Color color)
        {
            // The dark bar colour is used only when the "SwitchTheme" preference exists and is
            // true; otherwise the red style's primary colour is used.
            if (Preferences.Default.ContainsKey("SwitchTheme") && Preferences.Default.Get("SwitchTheme", false))
            {
                BarBackgroundColor = CustomStyle.Dark.ColorPrimary.ToFormsColor();
            }
            else
            {
                BarBackgroundColor = CustomStyle.Red.ColorPrimary.ToFormsColor();
            }
        }
    }
}
