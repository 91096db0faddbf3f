/*
 * Keeps a lease alive by renewing it on a timer at half its length, replacing the stored Lease
 * with each accepted copy, until renewal fails or Revoke is called. The timer callback and Revoke
 * share one lock, and a null timer marks the lease as given up. A failed renewal stops the timer
 * and raises RenewalFailed. After that, Held reports false without contacting the manager.
 */
using System;
using System.Timers;

namespace Torrimex.Navsuite.LeaseManagement
{
    public class HeldLease : IDisposable
    {
        private EventHandler _RenewalFailed;
        public event EventHandler RenewalFailed
        {
            
            // Synchronized add and remove lock on the instance, so concurrent subscriptions can't
            // lose each other's delegates.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _RenewalFailed += value; }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _RenewalFailed -= value; }
        }
        
        protected void OnRenewalFailed()
        {
            // Copying into a local means a handler removed on another thread between the check and
            // the call can't leave a null to invoke.
            EventHandler handler = _RenewalFailed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
       
        private Lease _Lease;
        private Timer _RenewalTimer;
        private readonly object _RenewalLock = new object();

        public HeldLease(Lease lease)
        {
            _Lease = lease;
            
            _RenewalTimer = new Timer();
            _RenewalTimer.AutoReset = true;
            _RenewalTimer.Elapsed += _RenewalTimer_Elapsed;
            // Renewing at half the length leaves the other half as slack, so a 30-second lease is
            // renewed every 15 seconds.
            _RenewalTimer.Interval = _Lease.LeaseLength.TotalMilliseconds / 2;
            _RenewalTimer.Start();
        }

        private void _RenewalTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Renewal and revoke share a lock, so a renewal that is running finishes before the
            // revoke is sent, and one that runs after the revoke does nothing.
            lock (_RenewalLock)
            {
                if (_RenewalTimer == null)
                {
                    return;
                }
                // A fresh Lease gets a new CreationTime and Expiry, and it replaces the stored one
                // only once the manager accepts it.
                Lease newLease = new Lease(_Lease.Name, _Lease.LeaseLength,
                    _Lease.Owner);

                // Attempt to update the lease.
                if (LeaseManagerFacade.RenewLease(newLease))
                {
                    _Lease = newLease;
                    return;
                }
                _RenewalTimer.Stop();
            }
            // Raised outside the lock, as the owner's handler takes its own lock.
            OnRenewalFailed();
        }
        
        public void Revoke()
        {
            lock (_RenewalLock)
            {
                if (_RenewalTimer != null)
                {
                    _RenewalTimer.Stop();
                    _RenewalTimer.Dispose();
                    _RenewalTimer = null;
                }
            }
            
            LeaseManagerFacade.RevokeLease(_Lease);
        }

        public bool Held
        {
            get
            {
                // A stopped or disposed timer means renewal already failed or the lease was
                // revoked, so no query is sent.
                if (_RenewalTimer == null || !_RenewalTimer.Enabled)
                {
                    return false;
                }
                Lease lease = LeaseManagerFacade.QueryLease(_Lease.Name);
                // Equality compares only Name and Owner, so the manager's renewed copy with a
                // later expiry still counts as this lease.
                return lease != null && lease.Equals(_Lease);
            }
        }

        public Lease Lease
        {
            get { return _Lease; }
        }
        
        public override string ToString()
        {
            return "Held(" + _Lease + ")";
        }

        public void Dispose()
        {
            Revoke();
        }
    }
}
