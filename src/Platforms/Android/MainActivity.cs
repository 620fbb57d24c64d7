/*
 * Declares the Android launcher activity that hosts the MAUI app; all its behaviour comes from the
 * base class and the attribute settings.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui;
using System.Diagnostics;

namespace SymeRia;

/// <summary>
/// Listed configuration changes reach the running activity instead of recreating it, and
/// SingleInstance keeps one instance alone in its task.
/// </summary>
[Activity(
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density,
    LaunchMode = LaunchMode.SingleInstance,
    Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
}
