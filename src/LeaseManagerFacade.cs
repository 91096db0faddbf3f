/*
 * Wraps each lease operation in a command passed to ModelServerFacade.TryExecuteCommand and turns
 * the outcome into a plain result. Any reported exception is mapped to false or null rather than
 * rethrown.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ModelServer;

namespace Torrimex.Navsuite.LeaseManagement
{
    public static class LeaseManagerFacade
    {
        public static bool RenewLease(Lease lease)
        {
            Exception ex;
            object result = ModelServerFacade.TryExecuteCommand(
                new RenewLeaseCommand(lease), out ex);
            
            // A null result is treated like a failure, so a missing answer never reads as a
            // granted lease.
            if (result == null || ex != null)
            {
                return false;
            }
            
            return (bool) result;
        }
        
        public static bool RevokeLease(Lease lease)
        {
            Exception ex;
            ModelServerFacade.TryExecuteCommand(
                new RevokeLeaseCommand(lease), out ex);
            
            // Success means only that no exception was reported, and the result is ignored.
            if (ex != null)
            {
                return false;
            }
            
            return true;
        }
        
        public static Lease QueryLease(string leaseName)
        {
            Exception ex;
            object result = ModelServerFacade.TryExecuteCommand(
                new QueryLeaseCommand(leaseName), out ex);
            
            if (ex != null)
            {
                return null;
            }
            
            return (Lease) result;
        }
    }
}
