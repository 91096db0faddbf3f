// Stand-in for the model server, another program that is not here: it runs each command in this
// process instead of sending it to the server.
using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.ModelServer
{
    /// <summary>
    /// Runs commands in this process in place of the model server.
    /// </summary>
    public static class ModelServerFacade
    {
        /// <summary>
        /// Returns what the command's Execute returns with <code>ex</code> null, or null with the
        /// exception in <code>ex</code> when Execute throws.
        /// </summary>
        public static object TryExecuteCommand(ICommand command, out Exception ex)
        {
            ex = null;
            try
            {
                return command.Execute();
            }
            catch (Exception e)
            {
                ex = e;
                return null;
            }
        }
    }
}
