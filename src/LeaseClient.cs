using System;
using System.Collections.Generic;

namespace Torrimex.Navsuite.LeaseManagement
{
    /// <summary>
    /// Holds this process's leases under one owner identity built from the machine name and the
    /// given identifier.
    /// </summary>
    public class LeaseClient
    {
        public readonly LeaseOwner LeaseOwner;
        private Dictionary<string, HeldLease> _HeldLeases;
        
        private Dictionary<string, HeldLease> HeldLeases
        {
            get
            {
                Dictionary<string, HeldLease> result;
                // Returns the live dictionary, so callers must lock it themselves before
                // enumerating.
                lock (_HeldLeases)
                {
                    RemoveReleasedHeldLeases();
                    result = _HeldLeases;
                }

                return result;
            }
        }

        public LeaseClient(string identifier)
        {
            LeaseOwner = new LeaseOwner(Environment.MachineName, identifier);
            _HeldLeases = new Dictionary<string, HeldLease>();
        }

        /// <summary>
        /// Held queries the server for each lease, so this makes one round trip per held lease
        /// while the lock is held.
        /// </summary>
        private void RemoveReleasedHeldLeases()
        {
            List<string> toRemove = new List<string>();

            lock (_HeldLeases)
            {
                foreach (HeldLease l in _HeldLeases.Values)
                {
                    if (!l.Held)
                    {
                        toRemove.Add(l.Lease.Name);
                    }
                }

                foreach (string leaseName in toRemove)
                {
                    _HeldLeases.Remove(leaseName);
                }
            }
        }
        
        /// <summary>
        /// Attempts to retrieve a HeldLease for the specified leaseName.
        /// </summary>
        /// <returns>Returns a live HeldLease if lease is acquired or already
        /// held, otherwise returns <code>null</code>.</returns>
        public HeldLease HoldLease(string leaseName, TimeSpan leaseLength)
        {
            // It's possible that one of our held leases has expired, before 
            // the renewal timer was able to attempt a renewal.
            RemoveReleasedHeldLeases();

            Lease lease = new Lease(leaseName, leaseLength, LeaseOwner);
            
            // A client can only ever acquire one lease of each name.
            // If we have already acquired a lease by this name, return it.
            lock (_HeldLeases)
            {
                // Returns the existing wrapper without contacting the server; the lease length
                // passed in is then ignored.
                if (_HeldLeases.ContainsKey(leaseName))
                {
                    return _HeldLeases[leaseName];
                }
            }
                
            // Otherwise, attempt to acquire the lease.
            if (LeaseManagerFacade.RenewLease(lease))
            {
                // Another thread may have acquired the same name between the checks, so the
                // dictionary is checked again before inserting.
                lock (_HeldLeases)
                {
                    // If we don't have a held lease grab a new one, otherwise reuse the old one.
                    if (!_HeldLeases.ContainsKey(leaseName))
                    {
                        HeldLease newHeldLease = new HeldLease(lease);
                        // Subscribed so a failed background renewal drops the lease from this
                        // client.
                        newHeldLease.RenewalFailed += heldLease_RenewalFailed;
                        _HeldLeases[leaseName] = newHeldLease;
                        return newHeldLease;
                    }
                    return _HeldLeases[leaseName];
                }
            }
            else
            {
                // If we're unable to acquire a lease, fail.
                return null;
            }
        }
        
        /// <summary>
        /// Determines if the specified lease is held by this client.
        /// </summary>
        public bool IsLeaseHeld(string leaseName)
        {
            lock (_HeldLeases)
            {
                if (_HeldLeases.ContainsKey(leaseName))
                {
                    // Being in the local list is not enough; the server must still report this
                    // owner.
                    Lease lease = LeaseManagerFacade.QueryLease(leaseName);
                    return lease != null && lease.Owner.Equals(LeaseOwner);
                }
                return false;
            }
        }


        public bool IsLeaseHeldByOther(string leaseName)
        {
            lock (_HeldLeases)
            {
                if (_HeldLeases.ContainsKey(leaseName))
                {
                    return false;
                }

                Lease lease = LeaseManagerFacade.QueryLease(leaseName);
                if (lease == null)
                {
                    return false;
                }
                return lease.Name == leaseName && !lease.Owner.Equals(LeaseOwner);
            }
        }

        public void RevokeHeldLease(string heldLeaseName)
        {
            lock (_HeldLeases)
            {
                if (_HeldLeases.ContainsKey(heldLeaseName))
                {
                    HeldLease l = _HeldLeases[heldLeaseName];
                    // Unsubscribed before revoking so the handler does not remove the entry a
                    // second time.
                    l.RenewalFailed -= heldLease_RenewalFailed;
                    l.Revoke();

                    _HeldLeases.Remove(heldLeaseName);
                }
            }
        }
        
        private void heldLease_RenewalFailed(object sender, EventArgs e)
        {
            // Runs on a timer thread; the lock keeps it from racing with HoldLease and
            // RevokeHeldLease.
            HeldLease heldLease = sender as HeldLease;
            
            // Remove from the held list.
            lock (_HeldLeases)
            {
                string leaseName = heldLease.Lease.Name;
                
                if (_HeldLeases.ContainsKey(leaseName))
                {
                    _HeldLeases.Remove(leaseName);
                }
            }
        }
    }
}
