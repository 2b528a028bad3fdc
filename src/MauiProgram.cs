/*
 * Builds the MAUI app with App as its root and two OpenSans font files registered under alias
 * names. It also binds ICallerService to the Android CallerService as one shared instance.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Platform;
using ElbeDex.CallerId.Platforms.Android;
using Microsoft.Extensions.DependencyInjection;
using ElbeDex.Abstractions;

namespace ElbeDex.CallerId;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

       builder.Services.AddSingleton<ICallerService, CallerService>();

        return builder.Build();
    }
}
