using CommunityToolkit.Maui.Markup;
using Mopups.Hosting;

namespace SymeRia
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureMopups()
                .UseMauiCommunityToolkitMarkup();

            return builder.Build();
        }
    }
}
