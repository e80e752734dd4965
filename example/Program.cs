// The exit code is Run's result: 0, 1 on a failed command, 2 on bad usage.
return Example.Commands.Run(args, Console.Out);
