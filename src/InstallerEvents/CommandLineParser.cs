using System;
using System.Collections.Generic;

namespace InstallerEvents
{
    /// <summary>
    /// The first argument names the command (an OptionType name in any case, optionally led by
    /// '/' or '-'); every further "name=value" argument becomes a parameter.
    /// </summary>
    class CommandLineParser
    {
        private readonly string[] _args;

        public CommandLineParser(string[] args)
        {
            _args = args ?? new string[0];
        }

        public CmdOption Parse()
        {
            var type = CmdOption.OptionType.Invalid;
            var parameters = new Dictionary<string, string>();
            if (_args.Length > 0)
            {
                var word = _args[0].TrimStart('/', '-');
                foreach (CmdOption.OptionType t in Enum.GetValues(typeof(CmdOption.OptionType)))
                {
                    if (string.Equals(t.ToString(), word, StringComparison.OrdinalIgnoreCase))
                    {
                        type = t;
                    }
                }

                for (int i = 1; i < _args.Length; i++)
                {
                    int eq = _args[i].IndexOf('=');
                    if (eq > 0)
                    {
                        parameters[_args[i].Substring(0, eq)] = _args[i].Substring(eq + 1);
                    }
                }
            }

            return new CmdOption(type, parameters);
        }
    }
}
