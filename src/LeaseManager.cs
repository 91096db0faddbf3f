/*
 * Holds the table of leases by name in a single instance built by the static constructor, and
 * reports its lifecycle to the singleton registry. Renew, Query and Revoke each lock the table and
 * purge expired entries first, so a lapsed lease never blocks another owner or shows up in a
 * query. Renew grants a name to a new owner only when no unexpired lease holds it. Revoke removes
 * an entry only for its current owner.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Security.Permissions;
using Torrimex.Navsuite.SingletonManagement;

namespace Torrimex.Navsuite.LeaseManagement
{
    public class LeaseManager : IDisposable
    {
        private Dictionary<string, Lease> _Leases;

        private static LeaseManager _Instance;
        public static LeaseManager Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return LeaseManager._Instance; }
        }

        /// <summary>
        /// The registry sees Instantiating before the instance exists and Instantiated once it has
        /// been assigned.
        /// </summary>
        static LeaseManager()
        {
            SingletonRegistry.SetInstantiationState(
                MethodInfo.GetCurrentMethod().DeclaringType, 
                InstantiationState.Instantiating);
            _Instance = new LeaseManager();
            SingletonRegistry.SetInstantiationState(
                MethodInfo.GetCurrentMethod().DeclaringType, 
                InstantiationState.Instantiated);
        }

        /// <summary>
        /// The constructor demands that its callers carry the strong-name identity with this public
        /// key.
        /// </summary>
        [StrongNameIdentityPermission(SecurityAction.Demand, 
            PublicKey = 
                "00240000048000009400000006020000002400005253413100040000" + 
                "0100010001006f1f6a263bacceba23aa9400dde9354fe7779bf2cb7b" +
                "79813971bcd9a66fb23692aca9bc3786937dbf9fac296e6c407c4eb3" + 
                "b71dfd8703a10311512639ef1a18b557ec1d8e2984eda208e4c0d41b" + 
                "8d779552cb4795b0958edece2f0969a297ca6dcea5d1a3db09fb9ccb" + 
                "0d044bbda1654ccffdebf8ef5a0e0ddb57885f4394c0")]
        private LeaseManager()
        {
            _Leases = new Dictionary<string, Lease>();
        }
        
        /// <summary>
        /// Attempts to renew the specified lease.
        /// </summary>
        /// <param name="lease">The lease to renew.</param>
        /// <returns><code>true</code> if lease was renewed, <code>false</code> if not.</returns>
        public bool Renew(Lease lease)
        {
            lock (_Leases)
            {
                // Purging first lets a name whose holder let it lapse be taken by a new owner in
                // the same call.
                RemoveExpiredLeases();
                
                string leaseName = lease.Name;
                if (_Leases.ContainsKey(leaseName))
                {
                    Lease existingLease = _Leases[leaseName];

                    // If this lease is held by another entity, do not renew
                    // it.
                    if (!existingLease.Owner.Equals(lease.Owner))
                    {
                        return false;
                    }
                }

                // We can safely renew the lease at this point.
                _Leases[leaseName] = new Lease(lease.Name, lease.LeaseLength, 
                    lease.Owner);
                return true;
            }
        }
        
        /// <summary>
        /// Queries the specified lease.
        /// </summary>
        /// <param name="leaseName">Name of lease.</param>
        /// <returns><code>null</code> if no such lease exists, the lease 
        /// object if it does.</returns>
        public Lease Query(string leaseName)
        {
            lock (_Leases)
            {
                RemoveExpiredLeases();
                if (_Leases.ContainsKey(leaseName))
                {
                    // Returns the stored instance itself, whose readonly fields keep it unchanged.
                    return _Leases[leaseName];
                }
                
                return null;
            }
        }
        
        public void Revoke(Lease lease)
        {
            lock (_Leases)
            {
                RemoveExpiredLeases();
                
                string leaseName = lease.Name;
                if (_Leases.ContainsKey(leaseName))
                {
                    Lease existingLease = _Leases[leaseName];

                    // Only revoke the lease if they're the same entity.
                    if (existingLease.Owner.Equals(lease.Owner))
                    {
                        _Leases.Remove(leaseName);
                    }
                }
            }
        }

        private void RemoveExpiredLeases()
        {
            // Names are collected first because removing from the dictionary while enumerating its
            // Values would invalidate the enumerator. Callers already hold the lock on _Leases.
            List<string> toRemove = new List<string>();
           
            foreach (Lease l in _Leases.Values)
            {
                if (l.Expired)
                {
                    toRemove.Add(l.Name);
                }
            }
                    
            foreach (string leaseName in toRemove)
            {
                _Leases.Remove(leaseName);
            }
        }

        public void Dispose()
        {
            // Marks the registry Freed and empties the table, leaving _Leases null for any later
            // call.
            SingletonRegistry.SetInstantiationState(
                MethodInfo.GetCurrentMethod().DeclaringType, 
                InstantiationState.Freed);
            if (_Leases != null)
            {
                _Leases.Clear();
                _Leases = null;
            }
        }
    }
}
