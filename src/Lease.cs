/*
 * Immutable record of a named lease for one owner, with its creation time, length and expiry taken
 * from the local clock when it is constructed. Equality uses only Name and Owner, so leases that
 * differ only in timing compare equal.
 */
using System;

namespace Torrimex.Navsuite.LeaseManagement
{
    [Serializable]
    public class Lease
    {
        /// <summary>
        /// Measured in ticks of 100 nanoseconds, so a lease counts as expired once less than 500
        /// nanoseconds remain.
        /// </summary>
        private const int ExpiryThreshold = 5;
        
        public readonly string Name;
        public readonly DateTime CreationTime;
        public readonly DateTime Expiry;
        public readonly TimeSpan LeaseLength;
        public readonly LeaseOwner Owner;
 
        public Lease (string name, TimeSpan leaseLength, LeaseOwner owner)
        {
            Name = name;
            LeaseLength = leaseLength;
            CreationTime = DateTime.Now;
            Expiry = CreationTime + LeaseLength;
            Owner = owner;
        }
        
        public override bool Equals(object obj)
        {
            Lease rhs = obj as Lease;
            return (rhs != null && rhs.Name == Name && rhs.Owner.Equals(Owner));
        }
        
        // We're overriding equals
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.BadPractice", "OverrideGetHashCodeIsNotOverridenRule")]
        public override int GetHashCode()
        {
            // Hashes the fields Equals compares, so equal leases hash alike.
            return HashCode.Combine(Name, Owner);
        }
        
        public bool Expired 
        {
            // Negative spans are below the threshold too, so a lease past its expiry is expired.
            get { return (Expiry - DateTime.Now).Ticks < ExpiryThreshold; }
        }
        
        public TimeSpan TimeBeforeExpiry
        {
            get
            {
                TimeSpan timeLeft = Expiry - DateTime.Now;
                
                // Clamped so callers never see a negative remaining time.
                if (timeLeft.Ticks < 0)
                {
                    return TimeSpan.Zero;
                }
                
                return timeLeft;
            }
        }

        public bool OwnedBy(LeaseOwner owner)
        {
            // An expired lease belongs to nobody here, even when the owner matches.
            return !Expired && owner.Equals(Owner);
        }
        
        public override string ToString()
        {
            return string.Format("Lease({0}:{1}+{2}={3})", Name, CreationTime, 
                LeaseLength, Expiry);
        }
    }
}
