// Stand-in for Microsoft.Maui.Controls: tap gestures and commands.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class TappedEventArgs : EventArgs
{
}

public class TapGestureRecognizer : Element
{
    public ICommand Command { get; set; }

    public event EventHandler<TappedEventArgs> Tapped;

    public void SendTapped(View sender)
    {
        Command?.Execute(null);
        Tapped?.Invoke(sender, new TappedEventArgs());
    }
}

public class Command : ICommand
{
    readonly Action execute;

    public Command(Action execute)
    {
        this.execute = execute;
    }

    public event EventHandler CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object parameter)
    {
        // Always true here; MAUI's Command can take a canExecute function.
        return true;
    }

    public void Execute(object parameter)
    {
        execute();
    }
}
