/*
 * Serializable command that revokes the lease in the LeaseManager singleton. Execute always
 * returns null because Revoke reports nothing.
 */
using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.LeaseManagement
{
    [Serializable]
    public class RevokeLeaseCommand : ICommand
    {
        private Lease _Lease;

        public RevokeLeaseCommand(Lease lease)
        {
            _Lease = lease;
        }

        public object Execute()
        {
            LeaseManager.Instance.Revoke(_Lease);
            return null;
        }
    }
}
