/*
 * Keeps the caller service given to its constructor and passes it to the MainPage of every window
 * it creates.
 */
namespace ElbeDex.CallerId;

public class App : Application
{
    private readonly ICallerService _callerService;

    public App(ICallerService callerService)
    {
        _callerService = callerService;
    }

    protected override Window CreateWindow(IActivationState activationState) => new Window(new MainPage(_callerService));
}
