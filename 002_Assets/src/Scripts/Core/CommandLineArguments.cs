using System;

/// <summary>
/// Options given to the application on its command line ("-name" or "-name=value", as ProjectsViewer reads them).
/// </summary>
public class CommandLineArguments
{
    static CommandLineArguments handler;

    public static CommandLineArguments Handler
    {
        get { return handler ?? (handler = new CommandLineArguments(Environment.GetCommandLineArgs())); }
    }

    /// <summary>-standardShaders: use the standard shaders instead of the application's own.</summary>
    public bool StandardShadersArgument { get; private set; }

    public CommandLineArguments(string[] args)
    {
        foreach (string arg in args)
            if (arg.Split('=')[0].Equals("-standardShaders", StringComparison.OrdinalIgnoreCase))
                StandardShadersArgument = true;
    }
}
