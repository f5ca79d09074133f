/*
 * Wraps a Spectre.Console console for command output, with overloads for plain text, styled text
 * and renderables, and verbose variants that print only when their flag is set. Confirm writes its
 * prompt to the wrapped console but reads the reply from the process's standard input.
 */
using Spectre.Console;
using Spectre.Console.Rendering;

public class Display
{
    private IAnsiConsole _console;

    public Display(IAnsiConsole console = null)
    {
        // When no console is passed, the global AnsiConsole.Console is used, so another
        // IAnsiConsole can be injected to capture output.
        _console = console ?? AnsiConsole.Console;
    }

    public bool Confirm(string message)
    {
        _console.WriteLine(message);
        // The reply comes from Console.ReadLine, not from the injected console, so an injected
        // console never supplies input.
        var choice = Console.ReadLine();

        if (choice != "y" && choice != "Y")
        {
            return false;
        }

        return true;
    }

    public void WriteLine(bool verbose, string text)
    {
        // Prints only when verbose is false, which is the opposite of the VerboseWriteLine
        // overloads below.
        if (!verbose)
        {
            _console.WriteLine(text);
        }
    }

    public void WriteLine()
    {
        _console.WriteLine();
    }

    public void WriteLine(string text)
    {
        _console.WriteLine(text);
    }

    public void WriteLine(string text, Style style)
    {
        _console.Write(text, style);
    }

    public void WriteLine(IRenderable renderable)
    {
        _console.Write(renderable);
    }

    public void VerboseWriteLine(bool verbose)
    {
        if (verbose)
        {
            _console.WriteLine();
        }
    }

    public void VerboseWriteLine(bool verbose, string text)
    {
        if (verbose)
        {
            _console.WriteLine(text);
        }
    }

    public void VerboseWriteLine(bool verbose, string text, Style style)
    {
        if (verbose)
        {
            _console.Write(text, style);
        }
    }

    public void VerboseWriteLine(bool verbose, IRenderable renderable)
    {
        if (verbose)
        {
            _console.Write(renderable);
        }
    }
}
