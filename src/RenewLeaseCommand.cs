/*
 * Serializable command whose Execute passes the lease to the LeaseManager singleton's Renew and
 * returns the boxed bool result.
 */
using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.LeaseManagement
{
    [Serializable]
    public class RenewLeaseCommand : ICommand
    {
        private Lease _Lease;

        public RenewLeaseCommand(Lease lease)
        {
            _Lease = lease;
        }

        public object Execute()
        {
            return LeaseManager.Instance.Renew(_Lease);
        }
    }
}
