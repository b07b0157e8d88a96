// Stand-in for NDesk.Options, which no registry here serves: its API under its own name, handed
// on to Mono.Options, its renamed successor.
using System;
using System.Collections.Generic;

namespace NDesk.Options
{
    public class OptionSet : Mono.Options.OptionSet
    {
        /// <summary>
        /// Mono.Options throws its own OptionException; callers catch this namespace's.
        /// </summary>
        public new List<string> Parse(IEnumerable<string> arguments)
        {
            try
            {
                return base.Parse(arguments);
            }
            catch (Mono.Options.OptionException e)
            {
                throw new OptionException(e.Message, e.OptionName, e);
            }
        }
    }

    public class OptionException : Exception
    {
        public string OptionName { get; private set; }

        public OptionException(string message, string optionName, Exception innerException)
            : base(message, innerException)
        {
            OptionName = optionName;
        }
    }
}
