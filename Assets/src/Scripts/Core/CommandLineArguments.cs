using System;

/// <summary>
/// Options given to the application on its command line ("-name" or "-name=value", as ProjectsViewer reads them).
/// </summary>
public class CommandLineArguments
{
    static CommandLineArguments handler;

    public static CommandLineArguments Handler
    {
        // The instance is created on first access from the process's own arguments, and every
        // later read reuses it.
        get { return handler ?? (handler = new CommandLineArguments(Environment.GetCommandLineArgs())); }
    }

    /// <summary>-standardShaders: use the standard shaders instead of the application's own.</summary>
    public bool StandardShadersArgument { get; private set; }

    /// <summary>-internetCheckHost=ADDRESS: the host whose answer to a ping tells that the internet is reachable.</summary>
    public string InternetCheckHost { get; private set; } = "8.8.8.8";

    public CommandLineArguments(string[] args)
    {
        foreach (string arg in args)
        {
            // This splits on every '='. "-internetCheckHost=a=b" keeps only "a", and a bare
            // "-internetCheckHost" leaves the default host.
            string[] pair = arg.Split('=');
            if (pair[0].Equals("-standardShaders", StringComparison.OrdinalIgnoreCase))
                StandardShadersArgument = true;
            else if (pair[0].Equals("-internetCheckHost", StringComparison.OrdinalIgnoreCase) && pair.Length > 1)
                InternetCheckHost = pair[1];
        }
    }
}
