using System;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// The machine that the service runs on.
    /// </summary>
    public class EnvironmentAdapter : IEnvironment
    {
        public string MachineName
        {
            get { return Environment.MachineName; }
        }
    }
}
