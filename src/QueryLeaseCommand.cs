/*
 * Serializable command that looks up a lease by name in the LeaseManager singleton and returns it,
 * or null if it is absent or expired.
 */
using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.LeaseManagement
{
    [Serializable]
    public class QueryLeaseCommand : ICommand
    {
        private string _LeaseName;

        public QueryLeaseCommand(string leaseName)
        {
            _LeaseName = leaseName;
        }
        
        public object Execute()
        {
            return LeaseManager.Instance.Query(_LeaseName);
        }
    }
}
